/*
 * Keeps the box list of one pallet while boxes are scanned. The constructor fills a set of scanned
 * label ids and the list of box rows from the pallet's detailed boxes. After that, AdicionaCaixa
 * and ExcluiCaixa change the set, the rows and the pallet's detail list, box count and volume
 * together, so the four stay in step. Salva posts the whole pallet: an empty data field in the
 * reply means success and stores the returned id, and any other text is read as box ids to flag
 * with an error. GeraPdf passes the same pallet object to a PDF builder.
 */
using DataTransfer.DTO;
using GRBase;
using GRBase.viewModel;
using MiteZo.Builders;
using Infra.TypeExtension;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using WebserviceClients.Rest;
using PalletPackingDtoCaixa = DataTransfer.DTO.PalletDaProducaoPackingDTO.CaixaPackingDTO;

namespace MiteZo.ViewModels
{
    public class BipagemDeCaixasViewModel : GRBase.viewModel.VmBase
    {
        private readonly PalletDaProducaoPackingDTO pallet;
        public int NumeroDoPallet => pallet.NumeroDoPallet;

        private readonly ViewServices viewServices = new ViewServices();

        /// <summary>
        /// Label ids already on the pallet. AdicionaCaixa checks this set before any server call,
        /// so a repeated scan is ignored without a lookup.
        /// </summary>
        private readonly HashSet<int> caixasBipadas = new HashSet<int>();

        /// <summary>
        /// One displayed box. TemErro is set only by marcaCaixasComErro after a save is refused.
        /// </summary>
        public class CaixaVM : VmBase
        {
            public PalletPackingDtoCaixa Caixa {get;}

            public int IdCaixa => Caixa.Id;
            /// <summary>
            /// For a packer named "X" with id 7, this shows "X (7)".
            /// </summary>
            public string Embaladeira => $"{Caixa.NomeDaEmbaladeira} ({Caixa.IdEmbaladeira})";
            public DateTime DataEHoraDaBipagem => Caixa.DataEHoraDaBipagem;

            private bool temErro;
            public bool TemErro
            {
                get => temErro;
                set
                {
                    if (temErro == value) return;
                    temErro = value;
                    Notify("TemErro");
                }
            }

            public CaixaVM() {}
            public CaixaVM(PalletPackingDtoCaixa caixa)
            {
                Caixa = caixa;
            }
        }

        public ExtendedObservableCollection<CaixaVM> CaixasVM { get; }
            = new ExtendedObservableCollection<CaixaVM>();

        public BipagemDeCaixasViewModel(PalletDaProducaoPackingDTO pallet)
        {
            this.pallet = pallet;
            carregaCaixas();
        }

        public bool Salva()
        {
            try
            {
                viewServices.ShowWaitCursor();
                var resultado = RestClient.Post<IdentificadorDTO>("PackingAPI/RegistroDaProducao/SalvaPalletDaProducao", pallet);
                // An empty or whitespace Dados means the save went through. Any other text is
                // passed on as the list of conflicting box ids.
                if(string.IsNullOrWhiteSpace(resultado.Dados))
                {
                    pallet.Id = resultado.Id;
                    return true;
                }
                marcaCaixasComErro(resultado.Dados);
                viewServices.ShowError("Há caixas de outros pallets");
                return false;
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

        public void AdicionaCaixa(int idEmbaladeira, int idEtiqueta)
        {
            try
            {
                if(caixasBipadas.Contains(idEtiqueta))
                    return;

                var embaladeira = RestClient.Get<EmbaladeiraDTO>("PackingAPI/Embaladeira", idEmbaladeira);
                // When the packer lookup returns null, the scan is dropped with no message and
                // nothing is added.
                if(embaladeira == null)
                    return;
                var caixa = new PalletPackingDtoCaixa
                {
                    Id = idEtiqueta,
                    IdEmbaladeira = idEmbaladeira,
                    NomeDaEmbaladeira = embaladeira.Nome,
                    DataEHoraDaBipagem = DateTime.Now,
                };
                // These steps are the exact reverse of ExcluiCaixa's, and both must change the
                // set, the rows, the details, the count and the volume together.
                caixasBipadas.Add(idEtiqueta);
                CaixasVM.Add(new CaixaVM(caixa));
                pallet.CaixasDetalhadas.Add(caixa);
                pallet.Caixas++;
                // Each box adds one technical-sheet weight. With a weight of 12.5, three scans
                // raise Volume by 37.5.
                pallet.Volume += pallet.PesoDaFichaTecnica;
                pallet.DataDaBipagem = DateTime.Now;
            }
            catch(Exception e)
            {
                viewServices.ShowError(e);
            }
        }

        public System.IO.MemoryStream GeraPdf()
        {
            return BipagemDeCaixasPdfBuilder.GeraPdf(pallet);
        }

        public void ExcluiCaixa(CaixaVM caixaVM)
        {
            try
            {
                CaixasVM.Remove(caixaVM);
                pallet.CaixasDetalhadas.Remove(caixaVM.Caixa);
                pallet.Caixas--;
                pallet.Volume -= pallet.PesoDaFichaTecnica;
                // Taking the id out of the set lets the same label be scanned again.
                caixasBipadas.Remove(caixaVM.Caixa.Id);
            }
            catch(Exception e)
            {
                viewServices.ShowError(e);
            }
        }

        private void marcaCaixasComErro(string dados)
        {
            if (string.IsNullOrWhiteSpace(dados)) return;
            // The dictionary is only used for key lookups. Each key maps to itself.
            var caixasComErro = dados.ToIntList().ToDictionary(i => i, i => i);
            foreach (var c in CaixasVM)
            {
                // Every row is assigned, so a box that is no longer listed has an earlier error
                // flag cleared.
                c.TemErro = caixasComErro.ContainsKey(c.IdCaixa);
            }
        }

        private void carregaCaixas()
        {
            caixasBipadas.Clear();
            foreach(var c in pallet.CaixasDetalhadas)
            {
                // HashSet.Add returns false for an id it already holds, so repeated ids in the
                // pallet's details get only one row.
                if(!caixasBipadas.Add(c.Id))
                    continue;
                CaixasVM.Add(new CaixaVM(c));
            }
        }
    }
}
