/*
 * Edits the parameters for creating pallets of a production order. Setting a technical-sheet id
 * fetches that sheet and copies its description and net weight into the parameters. Fichas loads
 * the order's sheets once, sorted by description, and keeps them. Salva only validates: a pallet
 * count must be given and must not be negative, and a sheet with a description must be loaded. It
 * returns whether validation passed and posts nothing.
 */
using DataTransfer.DTO;
using GRBase;
using System;
using WebserviceClients.Rest;
using System.Collections.Generic;
using System.Linq;

namespace MiteZo.ViewModels
{
    public class CriacaoDePalletsViewModel : GRBase.viewModel.VmBase
    {
        private ViewServices viewServices;
        private ParametrosDeCriacaoDePalletsDTO parametros;
        private List<FichaTecnicaPackingDTO> fichas;
        /// <summary>
        /// The sheet from the last id lookup. The description and weight properties read it, and so
        /// does validation.
        /// </summary>
        private FichaTecnicaPackingDTO ficha;

        public int? IdFichaTecnica
        {
            get => parametros.IdFichaTecnica;
            set
            {
                if(IdFichaTecnica == value) return;
                parametros.IdFichaTecnica = value;
                // A null id is looked up as 0. If the lookup returns null, the parameters keep the
                // old description and weight, but ficha becomes null, so the screen shows no
                // description and validation fails.
                ficha = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", value.GetValueOrDefault());
                if(ficha != null)
                {
                    parametros.DescricaoDaFichaTecnica = ficha.Descricao;
                    parametros.PesoDaFichaTecnica = ficha.PesoLiquido;
                }
                Notify("DescricaoDaFichaTecnica");
                Notify("PesoDaFichaTecnica");
                Notify("IdFichaTecnica");
            }
        }

        public int? NumeroDePallets {
            get => parametros.NumeroDePallets;
            set {
                if(NumeroDePallets == value) return;
                parametros.NumeroDePallets = value;
                Notify("NumeroDePallets");
            }
        }

        public int IdOrdemDeProducao => parametros.IdOrdemDeProducao;

        /// <summary>
        /// These read ficha, not parametros, so they always reflect the last lookup.
        /// </summary>
        public string DescricaoDaFichaTecnica => ficha?.Descricao??string.Empty;
        public decimal PesoDaFichaTecnica => ficha?.PesoLiquido??0.0m;

        /// <summary>
        /// The list is fetched on the first read only, and later reads return the cached list.
        /// </summary>
        public List<FichaTecnicaPackingDTO> Fichas => fichas ?? (fichas = RestClient
            .Get<List<FichaTecnicaPackingDTO>>("PackingAPI/FichasTecnicas/FichasDaOrdem", IdOrdemDeProducao)
            .OrderBy(ficha => ficha.Descricao)
            .ToList());
            
        public CriacaoDePalletsViewModel(ViewServices view, ParametrosDeCriacaoDePalletsDTO parametros)
        {
            viewServices = view;
            this.parametros = parametros;
        }

        public bool Salva()
        {
            try
            {
                viewServices.ShowWaitCursor();
                validaFormulario();
                // HasErrors includes the errors that validaFormulario has just added, so a true
                // result means both checks passed.
                if (HasErrors) {
                    return false;
                }                
                return true;
            }
            catch(Exception e)
            {
                viewServices.ShowError(e);
                return false;
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        private void validaFormulario()
        {
            validaNumeroDePallets();
            validaFichasTecnicas();
        }

        private void validaNumeroDePallets()
        {
            RemoveErrors("NumeroDePallets");
            // An empty count is refused; zero passes and creates no pallet.
            if (NumeroDePallets == null)
            {
                AddError("NumeroDePallets", "Informação obrigatória");
                RaiseErrorsChanged("NumeroDePallets");
            }
            else if (NumeroDePallets < 0)
            {
                AddError("NumeroDePallets", "O número de pallets não pode ser negativo");
                RaiseErrorsChanged("NumeroDePallets");
            }
        }

        private void validaFichasTecnicas()
        {
            RemoveErrors("DescricaoDaFichaTecnica");
            // The check uses the loaded sheet, not IdFichaTecnica, so an id whose lookup failed
            // counts as no sheet.
            if (string.IsNullOrWhiteSpace(ficha?.Descricao))
            {
                AddError("DescricaoDaFichaTecnica", "É necessário informar uma ficha técnica.");
                RaiseErrorsChanged("DescricaoDaFichaTecnica");
            }
        }
    }
}
