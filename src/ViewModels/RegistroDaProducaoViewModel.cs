/*
 * Manages the pallets of one production order: it wraps each pallet DTO in a PalletVM, tracks
 * which pallets are selected, and sends saves, clears and deletions to the packing REST API. The
 * constructor stores the shared pallets list, fetches the last pallet number for the packing house
 * and builds PalletsVM. Each PalletVM shares its DTO object with that list, so edits made through
 * either are visible in both. Selection flows from PalletVM.IsSelecionado through the
 * OnSelecionadoChanged event into PalletsSelecionados, which the label, scan, clear and delete
 * actions read. Prompts, errors and cursor changes go through viewServices and the view.
 */
using DataTransfer.DTO;
using Facilities.classes;
using Facilities.Caches;
using GRBase;
using GRBase.Interfaces;
using GRBase.viewModel;
using MiteZo.Builders;
using MiteZo.Interfaces;
using MiteZo.Views;
using PdfUtility;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels
{
    public class RegistroDaProducaoViewModel : VmBase
    {
        private readonly IRegistroDaProducaoView view;

        /// <summary>
        /// Bindable wrapper around one pallet DTO. The read-only properties pass through to Pallet,
        /// and IsSelecionado raises OnSelecionadoChanged only when the value actually changes.
        /// </summary>
        public class PalletVM : VmBase
        {
            public PalletDaProducaoPackingDTO Pallet { get; }

            public virtual int Id { get { return Pallet.Id; } }
            public virtual int NumeroDoPallet { get { return Pallet.NumeroDoPallet; } }
            public virtual decimal Volume { get { return Pallet.Volume; } }
            public virtual int Caixas { get { return Pallet.Caixas; } }
            public virtual string DescricaoDaFichaTecnica { get { return Pallet.DescricaoDaFichaTecnica; } }

            private bool isSelecionado;

            public bool IsSelecionado
            {
                get { return isSelecionado; }
                set
                {
                    if (isSelecionado == value) return;
                    isSelecionado = value;
                    Notify("IsSelecionado");
                    OnSelecionadoChanged?.Invoke(this, isSelecionado);
                }
            }

            public event Action<PalletVM, bool> OnSelecionadoChanged;

            public PalletVM()
            {
            }

            public PalletVM(PalletDaProducaoPackingDTO pallet)
            {
                this.Pallet = pallet;
            }

            /// <summary>
            /// Copies the fields of a freshly fetched pallet into the existing DTO instead of
            /// replacing it, so the object held in the view model's pallets list is updated too. It
            /// then refreshes every binding.
            /// </summary>
            public void Atualiza(PalletDaProducaoPackingDTO pallet)
            {
                Pallet.Id = pallet.Id;
                Pallet.NumeroDoPallet = pallet.NumeroDoPallet;
                Pallet.Volume = pallet.Volume;
                Pallet.Caixas = pallet.Caixas;
                Pallet.DescricaoDaFichaTecnica = pallet.DescricaoDaFichaTecnica;
                NotifyAll();
            }

            /// <summary>
            /// Zeroes boxes and volume locally once the server has cleared them; it leaves
            /// CaixasDetalhadas as it is.
            /// </summary>
            public void RemoveCodigosDasCaixas()
            {
                Pallet.Caixas = 0;
                Pallet.Volume = 0;
                Notify("Caixas");
                Notify("Volume");
            }

            /// <summary>
            /// Accepts numbers from 1 to 999999999. For example, 0 or 1000000000 record an error on
            /// NumeroDoPallet, while 42 leaves it clear because earlier errors are removed first.
            /// </summary>
            public void ValidaNumero()
            {
                RemoveErrors("NumeroDoPallet");
                if (NumeroDoPallet <= 0 || NumeroDoPallet > 999999999)
                {
                    AddError("NumeroDoPallet", "Número do pallet inválido");
                    RaiseErrorsChanged("NumeroDoPallet");
                }
            }
        }

        private List<PalletDaProducaoPackingDTO> pallets;

        public List<PalletDaProducaoPackingDTO> Pallets { get { return pallets; } }

        public ExtendedObservableCollection<PalletVM> PalletsVM { get; } = new ExtendedObservableCollection<PalletVM>();

        public List<PalletVM> PalletsSelecionados { get; } = new List<PalletVM>();

        /// <summary>
        /// Highest pallet number known for the packing house; new pallets are numbered from it, and
        /// each new pallet advances it.
        /// </summary>
        private int ultimoNumeroDePallet;
        private readonly IViewServices viewServices = new ViewServices();
        private int idOrdemDeProducao;
        private int idPackingHouse;
        private int? idCliente;
        private int? idVariedade;
        private string nomeImportador;
        private PackingHouseDTO packingHouse;
        private VariedadeDTO variedade;

        /// <summary>
        /// Fetched from the REST API on first access and cached; a null result is fetched again on
        /// the next access.
        /// </summary>
        public PackingHouseDTO PackingHouse
        {
            get
            {
                if (packingHouse == null)
                {
                    packingHouse = RestClient.Get<PackingHouseDTO>("PackingAPI/PackingHouse", this.idPackingHouse);
                }
                return packingHouse;
            }
        }

        /// <summary>
        /// Looked up in the local variety cache by idVariedade. When no entry matches, it stays
        /// null and is searched again on the next access.
        /// </summary>
        public VariedadeDTO Variedade
        {
            get
            {
                if (variedade == null)
                {
                    variedade = CacheLocal.Variedades.FirstOrDefault(v => v.Id == this.idVariedade);
                }
                return variedade;
            }
        }

        public RegistroDaProducaoViewModel(IRegistroDaProducaoView view, List<PalletDaProducaoPackingDTO> pallets, int idOrdemDeProducao, int idPackingHouse, int idCliente, int idVariedade, string nomeImportador)
        {
            this.view = view;
            this.pallets = pallets;
            this.idOrdemDeProducao = idOrdemDeProducao;
            this.idPackingHouse = idPackingHouse;
            this.idCliente = idCliente;
            this.idVariedade = idVariedade;
            this.nomeImportador = nomeImportador;

            // Must run before any pallet is added, since IncluiPallets numbers new pallets from
            // this value.
            ultimoNumeroDePallet = RestClient.Get<int>("PackingAPI/RegistroDaProducao/NumeroDoPallet", idPackingHouse);

            carregaPallets();
        }

        /// <summary>
        /// Posts the whole pallets list, including pallets added or removed locally. If the call
        /// throws, it shows the error and returns false.
        /// </summary>
        public bool SalvaPallets()
        {
            try
            {
                viewServices.ShowWaitCursor();
                RestClient.Post("PackingAPI/RegistroDaProducao/SalvaPalletsDaProducao", pallets);
                return true;
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
                return false;
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public void IncluiPallets()
        {
            ParametrosDeCriacaoDePalletsDTO parametros = new ParametrosDeCriacaoDePalletsDTO
            {
                NumeroDePallets = 0,
                IdOrdemDeProducao = idOrdemDeProducao,
            };

            // The view fills parametros in place; if it leaves NumeroDePallets at 0, no pallet is
            // created.
            view.CriaPallets(parametros);

            // Example: with ultimoNumeroDePallet at 120 and 3 pallets requested, pallets 121, 122
            // and 123 are created and the counter ends at 123.
            for (int i = 0; i < parametros.NumeroDePallets.Value; i++)
            {
                // New pallets get no Id, so it stays 0 until they are saved; DeletaPallets relies
                // on that to skip the server call for them.
                PalletDaProducaoPackingDTO pallet = new PalletDaProducaoPackingDTO
                {
                    NumeroDoPallet = ultimoNumeroDePallet + 1,
                    Volume = 0.1M,
                    IdOrdemDeProducao = this.idOrdemDeProducao,
                    IdFichaTecnica = parametros.IdFichaTecnica.Value,
                    IdPackingHouse = this.idPackingHouse,
                    DescricaoDaFichaTecnica = parametros.DescricaoDaFichaTecnica,
                    PesoDaFichaTecnica = parametros.PesoDaFichaTecnica,
                    Variedade = Variedade.Nome,
                    Cor = Variedade.Cor,
                    CaixasDetalhadas = new List<PalletDaProducaoPackingDTO.CaixaPackingDTO>()
                };

                Pallets.Add(pallet);
                PalletVM novoItem = new PalletVM(pallet);
                // Subscribing keeps PalletsSelecionados in step with the selection flag, matching
                // what carregaPallets does for loaded pallets.
                novoItem.OnSelecionadoChanged += (item, selecionado) => AdicionarOuRemoverSelecao(item);
                PalletsVM.AddItem(novoItem);
                ultimoNumeroDePallet++;
            }
        }

        public void ImprimeEtiqueta()
        {
            try
            {
                if (PalletsSelecionados.Count == 0)
                {
                    viewServices.ShowInfo("Selecione ao menos um pallet.");
                    return;
                }

                // A missing company aborts with an error that the catch block shows.
                var empresa = Cache.EmpresaCache.Consulta(PackingHouse.IdEmpresa) ?? throw new Exception($"Cadastro da empresa {PackingHouse.IdEmpresa} não encontrado!");
                var cliente = Cache.ClienteFornecedorCache.Consulta(idCliente);
                // Maps each selected wrapper back to its DTO in pallets by pallet number.
                // Unmatched wrappers are dropped, and if two pallets share a number the first one
                // wins.
                var lista = PalletsSelecionados
                    .Select(vm => pallets.FirstOrDefault(p => p.NumeroDoPallet == vm.NumeroDoPallet))
                    .Where(p => p != null)
                    .ToList();

                if (lista.Count == 0)
                {
                    viewServices.ShowInfo("Não foi possível localizar os pallets selecionados.");
                    return;
                }

                PdfViewer.View(FileWriter.Write(EtiquetaDePalletPdfBuilder.GeraPdfLote(cliente, lista, PackingHouse, empresa, nomeImportador, "")));
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public void CapturaCodigosDasCaixas()
        {
            try
            {
                // Validation failures are thrown so the catch block shows them as errors; exactly
                // one selected pallet is required.
                if (!PalletsSelecionados.Any())
                {
                    throw new Exception("Selecione um pallet para realizar a bipagem!");
                }

                if (PalletsSelecionados.Count > 1)
                {
                    throw new Exception("Para essa operação, selecione apenas um pallet!");
                }

                var vm = PalletsSelecionados.First();

                viewServices.ShowWaitCursor();
                // Fetches a fresh copy by Id so the scan starts from the boxes the server
                // currently holds.
                PalletDaProducaoPackingDTO pallet = RestClient.Get<PalletDaProducaoPackingDTO>("PackingAPI/RegistroDaProducao/ConsultaPalletDaProducao", vm.Id);
                // Restored before the scan dialog so the dialog does not run under the wait
                // cursor.
                viewServices.ShowDefaultCursor();

                if (pallet == null)
                {
                    throw new Exception("Não foi possível localizar o pallet selecionado!");
                }

                // A false result means the scan was not confirmed, so the wrapper keeps its old
                // values.
                if (!view.Bipagem(pallet))
                {
                    return;
                }

                vm.Atualiza(pallet);
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public void RemoveCodigosDasCaixas()
        {
            try
            {
                if (PalletsSelecionados.Count == 0)
                {
                    return;
                }

                if (!viewServices.Confirm("Confirma a limpeza dos pallets selecionados?"))
                {
                    return;
                }

                // Sends the DTOs of the selected pallets. Local counters are zeroed only after the
                // post succeeds, because an exception skips the loop below.
                IEnumerable<PalletDaProducaoPackingDTO> palletsDTO = PalletsSelecionados.Select(p => p.Pallet);

                viewServices.ShowWaitCursor();
                RestClient.Post("PackingAPI/RegistroDaProducao/LimpaPalletsDaProducao", palletsDTO);
                viewServices.ShowDefaultCursor();

                foreach (PalletVM p in PalletsSelecionados)
                {
                    p.RemoveCodigosDasCaixas();
                }
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public void DeletaPallets()
        {
            try
            {
                if (PalletsSelecionados.Count == 0)
                {
                    viewServices.ShowInfo("Selecione ao menos um pallet.");
                    return;
                }

                if (!viewServices.Confirm("Confirma a exclusão dos pallets selecionados?"))
                {
                    return;
                }

                // Copied because the loop below removes items from PalletsSelecionados, and
                // changing a list while enumerating it throws.
                var paraDeletar = PalletsSelecionados.ToList();
                // Only pallets with a non-zero Id exist on the server; unsaved pallets are only
                // removed locally.
                var palletsDTO = paraDeletar.Where(p => p.Id != 0).Select(p => p.Pallet).ToList();
                if (palletsDTO.Count > 0)
                {
                    viewServices.ShowWaitCursor();
                    RestClient.Post("PackingAPI/RegistroDaProducao/DeletaPalletsDaProducao", palletsDTO);
                    viewServices.ShowDefaultCursor();
                }

                // Each pallet leaves the DTO list, the grid and the selection together, so the
                // three stay consistent.
                foreach (var item in paraDeletar)
                {
                    pallets.Remove(item.Pallet);
                    PalletsVM.Remove(item);
                    PalletsSelecionados.Remove(item);
                }
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Toggles membership. It is called from OnSelecionadoChanged, which fires only on real
        /// changes, so selecting a pallet adds its wrapper once and unselecting removes it.
        /// </summary>
        public void AdicionarOuRemoverSelecao(PalletVM item)
        {
            if (PalletsSelecionados.Contains(item))
                PalletsSelecionados.Remove(item);
            else
                PalletsSelecionados.Add(item);
        }

        /// <summary>
        /// Builds one wrapper per DTO over the same objects and hooks each one to the selection
        /// handler.
        /// </summary>
        private void carregaPallets()
        {
            PalletsVM.Clear();
            foreach (var pallet in Pallets)
            {
                var item = new PalletVM(pallet);
                item.OnSelecionadoChanged += (p, selecionado) => AdicionarOuRemoverSelecao(p);
                PalletsVM.AddItem(item);
            }
        }
    }
}
