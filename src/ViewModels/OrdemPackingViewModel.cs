/*
 * Edits a packing production order held in an OrdemDeProducaoPackingDTO, keeping each id field and
 * the display name derived from it in step and raising change notices for the bound view. Setting
 * a client, importer, product or farm id drops the cached lookup before re-reading it from the
 * caches, while packing houses and technical sheets are fetched over REST. Each of the three sheet
 * slots, when set, is fetched, copied into the order's own nested types and turned into a list of
 * ItemVM rows. Saving validates the form first and posts only when no errors remain, then writes
 * the returned id and timestamp back into the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DataTransfer.DTO;
using Facilities.Caches;
using GRBase.Interfaces;
using GRBase.viewModel;
using MiteZo.Views;
using Presentation.Infra.Collections;
using WebserviceClients.Rest;
using Xceed.Wpf.Toolkit;

namespace MiteZo.ViewModels
{
    using Constants.VO;

    public class OrdemPackingViewModel : VmBase
    {
        #region Atributos

        private readonly IViewServices viewServices;

        /// <summary>
        /// The order passed in by the caller; the properties read and write this same object, so
        /// edits land in the caller's instance rather than in a copy.
        /// </summary>
        private readonly OrdemDeProducaoPackingDTO ordem;

        private ClienteFornecedorDTO cliente;
        private ClienteFornecedorDTO importador;
        private ItemDeEstoqueDTO produto;

        /// <summary>
        /// Sheets as last fetched from the server for each slot; the order keeps its own converted
        /// copies in FichaTecnica1 to FichaTecnica3, and the item rows are built from those copies.
        /// </summary>
        private FichaTecnicaPackingDTO fichaTecnica1;
        private FichaTecnicaPackingDTO fichaTecnica2;
        private FichaTecnicaPackingDTO fichaTecnica3;

        /// <summary>
        /// Lazy list caches: null means the list is fetched again on its next read.
        /// </summary>
        private List<FichaTecnicaPackingDTO> fichas;
        private List<PackingHouseDTO> packinghouses;
        private PackingHouseDTO packinghouse;

        private bool isModoConsulta;
        public bool IsModoConsulta
        {
            get => isModoConsulta;
            set
            {
                if (isModoConsulta == value) return;

                isModoConsulta = value;
                Notify(nameof(IsModoConsulta));
            }
        }

        #endregion

        #region Propriedades
        public DateTime Data
        {
            get => ordem.DataDeLancamento;
            set
            {
                if (DateTime.Equals(Data, value)) return;

                ordem.DataDeLancamento = value;
                Notify(nameof(Data));
            }
        }

        public string NomeDaPackingHouse => ordem.NomeDaPackingHouse;
        public int? IdPackingHouse
        {
            get => ordem.IdPackingHouse;
            set
            {
                if (Nullable.Equals(IdPackingHouse, value)) return;

                ordem.IdPackingHouse = value;
                // The packing house is looked up over REST on every change and its name taken from
                // the result; if the lookup yields no house, the shown name is cleared and
                // validaPackingHouse flags the field on save.
                packinghouse = RestClient.Get<PackingHouseDTO>("PackingAPI/PackingHouse", value);
                ordem.NomeDaPackingHouse = packinghouse?.Nome;
                Notify(nameof(NomeDaPackingHouse));

                Notify(nameof(IdPackingHouse));
            }
        }

        public string Origem => ordem.Origem;
        public int? IdLavouraDeOrigem
        {
            get => ordem.IdLavouraDeOrigem;
            set
            {
                if (Nullable.Equals(IdLavouraDeOrigem, value)) return;

                ordem.IdLavouraDeOrigem = value;
                // The cached farm must be dropped first, otherwise Lavoura would return the
                // previous farm and its description would be stored as the origin. Lavoura
                // searches CacheLocal.Lavouras by the new id, so a null or unknown id leaves
                // Origem null.
                lavoura = null;
                ordem.Origem = Lavoura?.Descricao;
                Notify(nameof(Origem));

                Notify(nameof(IdLavouraDeOrigem));
            }
        }

        public string NomeDoCliente => ordem.NomeDoCliente;
        public int? IdCliente
        {
            get => ordem.IdCliente;
            set
            {
                if (Nullable.Equals(IdCliente, value)) return;

                ordem.IdCliente = value;
                // Reset before reading Cliente so the cache lookup uses the new id instead of
                // returning the previous client.
                cliente = null;
                ordem.NomeDoCliente = Cliente?.Nome;
                Notify(nameof(NomeDoCliente));

                Notify(nameof(IdCliente));
            }
        }

        public string NomeImportador
        {
            get => ordem.NomeImportador;
            set
            {
                if (string.Equals(NomeImportador, value, StringComparison.Ordinal)) return;

                ordem.NomeImportador = value;
                
                // A typed name no longer matches a registered importer, so an existing link is
                // cut: the id and cached importer are cleared and the id change is announced. A
                // name typed while no id is set changes only the name.
                if (ordem.IdImportador != null)
                {
                    ordem.IdImportador = null;
                    importador = null;
                    Notify(nameof(IdImportador));
                }

                Notify(nameof(NomeImportador));
            }
        }
        public int? IdImportador
        {
            get => ordem.IdImportador;
            set
            {
                if (Nullable.Equals(IdImportador, value)) return;

                ordem.IdImportador = value;
                importador = null;
                
                // Only a real id overwrites the name, and it writes the field directly because the
                // NomeImportador setter would clear the id again. Setting the id to null keeps
                // whatever name was there, so a typed name survives.
                if (value != null)
                {
                    ordem.NomeImportador = Importador?.Nome;
                    Notify(nameof(NomeImportador));
                }

                Notify(nameof(IdImportador));
            }
        }

        public string NomeDoProduto => ordem.NomeDoProduto;
        public int? IdProduto
        {
            get => ordem.IdProduto;
            set
            {
                if (Nullable.Equals(IdProduto, value)) return;

                ordem.IdProduto = value;
                // Reset before reading Produto, for the same reason as the client.
                produto = null;
                ordem.NomeDoProduto = Produto?.Nome;
                // Clearing the sheet list makes Fichas fetch again on its next read. The three
                // sheets are cleared through their setters so that sheets chosen for the previous
                // product, their items and descriptions are not kept against the new one.
                fichas = null;
                IdFichaTecnica1 = null;
                IdFichaTecnica2 = null;
                IdFichaTecnica3 = null;
                Notify(nameof(NomeDoProduto));

                Notify(nameof(IdProduto));
            }
        }

        public string DescricaoDaFichaTecnica1 => ordem.FichaTecnica1?.Descricao;
        public string DescricaoDaFichaTecnica2 => ordem.FichaTecnica2?.Descricao;
        public string DescricaoDaFichaTecnica3 => ordem.FichaTecnica3?.Descricao;
        public int? IdFichaTecnica1
        {
            get => ordem.IdFichaTecnica1;
            set
            {
                if (Nullable.Equals(IdFichaTecnica1, value)) return;

                ordem.IdFichaTecnica1 = value;
                // A null id is requested as 0; whatever comes back, null included, is copied into
                // slot 1 and its rows rebuilt, so the description and rows follow the fetched
                // result.
                fichaTecnica1 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", value.GetValueOrDefault());
                // The copy must be on the order before carregaItensDaFicha1 runs, since the rows
                // are built from ordem.FichaTecnica1, not from the fetched sheet.
                AtribuiFichaTecnicaNaOrdem(FichaTecnica1, ordem, 1);
                carregaItensDaFicha1();
                this.Notify(nameof(DescricaoDaFichaTecnica1));

                Notify(nameof(IdFichaTecnica1));
            }
        }
        public int? IdFichaTecnica2
        {
            get => ordem.IdFichaTecnica2;
            set
            {
                if (Nullable.Equals(IdFichaTecnica2, value)) return;

                ordem.IdFichaTecnica2 = value;
                // Same steps as slot 1, for slot 2.
                fichaTecnica2 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", value.GetValueOrDefault());
                AtribuiFichaTecnicaNaOrdem(FichaTecnica2, ordem, 2);
                carregaItensDaFicha2();
                this.Notify(nameof(DescricaoDaFichaTecnica2));

                Notify(nameof(IdFichaTecnica2));
            }
        }
        public int? IdFichaTecnica3
        {
            get => ordem.IdFichaTecnica3;
            set
            {
                if (Nullable.Equals(IdFichaTecnica3, value)) return;

                ordem.IdFichaTecnica3 = value;
                // Same steps as slot 1, for slot 3.
                fichaTecnica3 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", value.GetValueOrDefault());
                AtribuiFichaTecnicaNaOrdem(FichaTecnica3, ordem, 3);
                carregaItensDaFicha3();
                this.Notify(nameof(DescricaoDaFichaTecnica3));

                Notify(nameof(IdFichaTecnica3));
            }
        }

        /// <summary>
        /// Lazy lookups: a found value is kept in the field, but a null result is not remembered,
        /// so an unmatched id is looked up again on each read.
        /// </summary>
        public ClienteFornecedorDTO Cliente => cliente ?? (cliente = Cache.ClienteFornecedorCache.Consulta(ordem.IdCliente));
        public ClienteFornecedorDTO Importador => importador ?? (importador = Cache.ClienteFornecedorCache.Consulta(ordem.IdImportador));
        public ItemDeEstoqueDTO Produto => produto ?? (produto = Cache.ItemDeEstoqueCache.Consulta(ordem.IdProduto));
        public Domain.entity.Lavoura Lavoura => lavoura ?? (lavoura = CacheLocal.Lavouras.FirstOrDefault(l => l.Id == ordem.IdLavouraDeOrigem));

        private Domain.entity.Lavoura lavoura;

        public FichaTecnicaPackingDTO FichaTecnica1 => fichaTecnica1;
        public FichaTecnicaPackingDTO FichaTecnica2 => fichaTecnica2;
        public FichaTecnicaPackingDTO FichaTecnica3 => fichaTecnica3;

        /// <summary>
        /// Fetched once and sorted by description; IncluiNovaFicha resets the field after its
        /// editor accepts a new sheet.
        /// </summary>
        public List<FichaTecnicaPackingDTO> Fichas => fichas ?? (fichas = RestClient.Get<List<FichaTecnicaPackingDTO>>("PackingAPI/FichasTecnicas").OrderBy(ficha => ficha.Descricao).ToList());
        public List<PackingHouseDTO> PackingHouses => packinghouses ?? (packinghouses = RestClient.Get<List<PackingHouseDTO>>("PackingAPI/PackingHouses/ListaPackingHouses"));
        public List<ClienteFornecedorDTO> Clientes => Cache.ClienteFornecedorCache.Clientes;
        /// <summary>
        /// Built anew on every read, keeping only stock items whose Tipo is
        /// TipoDeEstoqueVO.ProdutoDaFruticultura.
        /// </summary>
        public List<ItemDeEstoqueDTO> Produtos => Cache.ItemDeEstoqueCache.Itens.Where(p => p.Tipo == TipoDeEstoqueVO.ProdutoDaFruticultura).ToList();
        public List<Domain.entity.Lavoura> Lavouras => CacheLocal.Lavouras.ToList();

        /// <summary>
        /// Row collections for the three sheet slots; each is cleared and refilled by its
        /// carregaItensDaFicha method whenever that slot changes.
        /// </summary>
        public ExtendedObservableCollection<ItemVM> Itens1VM { get; } = new ExtendedObservableCollection<ItemVM>();
        public ExtendedObservableCollection<ItemVM> Itens2VM { get; } = new ExtendedObservableCollection<ItemVM>();
        public ExtendedObservableCollection<ItemVM> Itens3VM { get; } = new ExtendedObservableCollection<ItemVM>();
        #endregion

        #region Construtores

        /// <summary>
        /// Takes the order to edit and the view services used for errors and cursors; loads any
        /// sheets the order already names, then restores the default cursor.
        /// </summary>
        public OrdemPackingViewModel(IViewServices viewServices, OrdemDeProducaoPackingDTO ordem)
        {
            this.ordem = ordem;
            this.viewServices = viewServices;
            inicializaFichas();
            viewServices.ShowDefaultCursor();
        }

        #endregion

        #region Metodos

        /// <summary>
        /// Hands a blank sheet (product id 0, empty item list) to the caller's editor, passing
        /// false as its second argument. Only when the editor returns true is the cached sheet list
        /// dropped and Fichas announced, so the bound list fetches again. Errors are shown through
        /// viewServices and the cursor is restored in every case.
        /// </summary>
        public void IncluiNovaFicha(Func<FichaTecnicaPackingDTO, bool, bool> editaFicha)
        {
            try
            {
                var novaFicha = new FichaTecnicaPackingDTO
                {
                    Produto = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO { Id = 0 },
                    Itens = new List<FichaTecnicaPackingDTO.ItemDTO>()
                };

                if (!editaFicha(novaFicha, false)) return;
                fichas = null;
                this.Notify(nameof(Fichas));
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
        /// Copies a fetched sheet into the order's own nested types, including each item's stock
        /// item and unit. A slot number outside 1 to 3 throws. A null sheet clears the slot; a null
        /// order returns without change.
        /// </summary>
        public void AtribuiFichaTecnicaNaOrdem(FichaTecnicaPackingDTO fichaOrigem, OrdemDeProducaoPackingDTO ordemDestino, int numeroFicha)
        {
            if (ordemDestino == null)
                return;

            // A sheet with no item list gives a copy whose Itens is null; the product, its unit,
            // and each item's stock item and unit are read without null checks, so they must be
            // present.
            var fichaDTO = fichaOrigem == null ? null : new OrdemDeProducaoPackingDTO.FichaTecnicaDTO
            {
                Id = fichaOrigem.Id,
                Descricao = fichaOrigem.Descricao,
                Produto = new OrdemDeProducaoPackingDTO.ItemDeEstoqueDTO
                {
                    Id = fichaOrigem.Produto.Id,
                    Nome = fichaOrigem.Produto.Nome,
                    UnidadeDeMedida = new OrdemDeProducaoPackingDTO.UnidadeDeMedidaDTO
                    {
                        Id = fichaOrigem.Produto.UnidadeDeMedida.Id,
                        Abreviatura = fichaOrigem.Produto.UnidadeDeMedida.Abreviatura
                    }
                },
                Itens = fichaOrigem.Itens?.Select(item => new OrdemDeProducaoPackingDTO.ItemDTO
                {
                    Id = item.Id,
                    Quantidade = item.Quantidade,
                    ItemDeEstoque = new OrdemDeProducaoPackingDTO.ItemDeEstoqueDTO
                    {
                        Id = item.ItemDeEstoque.Id,
                        Nome = item.ItemDeEstoque.Nome,
                        UnidadeDeMedida = new OrdemDeProducaoPackingDTO.UnidadeDeMedidaDTO
                        {
                            Id = item.ItemDeEstoque.UnidadeDeMedida.Id,
                            Abreviatura = item.ItemDeEstoque.UnidadeDeMedida.Abreviatura
                        }
                    }
                }).ToList()
            };

            // Example: numeroFicha 2 with a null sheet sets FichaTecnica2 to null; numeroFicha 4
            // throws ArgumentException after the copy has been built.
            switch (numeroFicha)
            {
                case 1:
                    ordemDestino.FichaTecnica1 = fichaDTO;
                    break;
                case 2:
                    ordemDestino.FichaTecnica2 = fichaDTO;
                    break;
                case 3:
                    ordemDestino.FichaTecnica3 = fichaDTO;
                    break;
                default:
                    throw new ArgumentException("Número da ficha inválido. Deve ser 1, 2 ou 3.", nameof(numeroFicha));
            }
        }

        /// <summary>
        /// Offers the full client-and-supplier list, not only Clientes, to the caller's picker and
        /// routes its answer through the IdImportador setter so the name is refreshed; a null
        /// answer clears any link but keeps the current name.
        /// </summary>
        public void SelecionaImportador(Func<List<ClienteFornecedorDTO>, int?> selecionaImportador)
        {
            try
            {
                var clientesFornecedores = Cache.ClienteFornecedorCache.ClientesFornecedores;
                IdImportador = selecionaImportador(clientesFornecedores);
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
        /// Returns false without posting when validation leaves errors, and also when the post
        /// throws, after showing the error. The wait cursor covers only the post; the finally block
        /// restores the default cursor on every path. The returned Id and TimeStamp go into the
        /// same order, so a later save posts them along.
        /// </summary>
        public bool SalvaOrdem()
        {
            try
            {
                validaFormulario();
                if (HasErrors) return false;

                viewServices.ShowWaitCursor();
                var identificadorDTO = RestClient.Post<IdentificadorDTO>("PackingAPI/OrdensDeProducao/SalvaOrdemDeProducao", ordem);
                ordem.Id = identificadorDTO.Id;
                ordem.TimeStamp = identificadorDTO.TimeStamp;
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

        /// <summary>
        /// Rebuilds slot 1's rows from the order's copied sheet; clearing first means a slot with
        /// no sheet ends with no rows.
        /// </summary>
        private void carregaItensDaFicha1()
        {
            Itens1VM.ClearAll();
            if (ordem.FichaTecnica1 == null) return;

            foreach (var item in ordem.FichaTecnica1.Itens)
            {
                Itens1VM.AddItem(new ItemVM(item));
            }
        }

        private void carregaItensDaFicha2()
        {
            Itens2VM.ClearAll();
            if (ordem.FichaTecnica2 == null) return;

            foreach (var item in ordem.FichaTecnica2.Itens)
            {
                Itens2VM.AddItem(new ItemVM(item));
            }
        }
        private void carregaItensDaFicha3()
        {
            Itens3VM.ClearAll();
            if (ordem.FichaTecnica3 == null) return;

            foreach (var item in ordem.FichaTecnica3.Itens)
            {
                Itens3VM.AddItem(new ItemVM(item));
            }
        }

        /// <summary>
        /// Loads sheets for ids already on the order. It calls the REST client directly because the
        /// id setters return early on an unchanged id and would load nothing. Slots without an id
        /// are skipped, so their rows stay empty.
        /// </summary>
        private void inicializaFichas()
        {
            if (ordem.IdFichaTecnica1 != null)
            {
                fichaTecnica1 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", ordem.IdFichaTecnica1.Value);
                AtribuiFichaTecnicaNaOrdem(fichaTecnica1, this.ordem, 1);
                carregaItensDaFicha1();
            }
            if (ordem.IdFichaTecnica2 != null)
            {
                fichaTecnica2 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", ordem.IdFichaTecnica2.Value);
                AtribuiFichaTecnicaNaOrdem(fichaTecnica2, this.ordem, 2);
                carregaItensDaFicha2();
            }
            if (ordem.IdFichaTecnica3 != null)
            {
                fichaTecnica3 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", ordem.IdFichaTecnica3.Value);
                AtribuiFichaTecnicaNaOrdem(fichaTecnica3, this.ordem, 3);
                carregaItensDaFicha3();
            }
        }

        /// <summary>
        /// Clears every stored error, then runs the sheet, packing-house and product checks;
        /// SalvaOrdem reads HasErrors right after this returns.
        /// </summary>
        private void validaFormulario()
        {
            errors.Clear();
            validaFichasTecnicas();
            validaPackingHouse();
            validaProduto();
        }

        private void validaFichasTecnicas()
        {
            RemoveErrors(nameof(DescricaoDaFichaTecnica1));
            RemoveErrors(nameof(DescricaoDaFichaTecnica2));
            RemoveErrors(nameof(DescricaoDaFichaTecnica3));

            var ficha1 = ordem.FichaTecnica1?.Descricao;
            var ficha2 = ordem.FichaTecnica2?.Descricao;
            var ficha3 = ordem.FichaTecnica3?.Descricao;

            // Two ways to fail with the same message, both reported on DescricaoDaFichaTecnica1:
            // no slot has a non-blank description, or no slot has an id. The early return keeps
            // the message from being added twice. Example: only slot 2 set, with an id and a
            // non-blank description, passes both checks.
            if (string.IsNullOrWhiteSpace(ficha1) && string.IsNullOrWhiteSpace(ficha2) && string.IsNullOrWhiteSpace(ficha3))
            {
                AddError(nameof(DescricaoDaFichaTecnica1), "É necessário informar ao menos 1 ficha técnica.");
                RaiseErrorsChanged(nameof(DescricaoDaFichaTecnica1));
                return;
            }
            // Reached only when some description is present; flags descriptions that exist while
            // all three ids are null.
            if (IdFichaTecnica1 == null && IdFichaTecnica2 == null && IdFichaTecnica3 == null)
            {
                AddError(nameof(DescricaoDaFichaTecnica1), "É necessário informar ao menos 1 ficha técnica.");
                RaiseErrorsChanged(nameof(DescricaoDaFichaTecnica1));
            }
        }
        private void validaPackingHouse()
        {
            RemoveErrors(nameof(NomeDaPackingHouse));
            // Checks the stored name rather than the id, so a packing house whose lookup gave no
            // name counts as missing.
            if (string.IsNullOrWhiteSpace(ordem.NomeDaPackingHouse))
            {
                AddError(nameof(NomeDaPackingHouse), "Informação obrigatória");
                RaiseErrorsChanged(nameof(NomeDaPackingHouse));
            }
        }
        private void validaProduto()
        {
            RemoveErrors(nameof(NomeDoProduto));
            // Checks the stored name, so a product id with no cache match counts as missing.
            if (string.IsNullOrWhiteSpace(ordem.NomeDoProduto))
            {
                AddError(nameof(NomeDoProduto), "Informação obrigatória");
                RaiseErrorsChanged(nameof(NomeDoProduto));
            }
        }
        private void validaCliente()
        {
            RemoveErrors(nameof(NomeDoCliente));
            if (string.IsNullOrWhiteSpace(ordem.NomeDoCliente))
            {
                AddError(nameof(NomeDoCliente), "Informação obrigatória");
                RaiseErrorsChanged(nameof(NomeDoCliente));
            }
        }
        #endregion

        /// <summary>
        /// Read-only row over one copied sheet item; Produto reads the item's stock item name, so
        /// that stock item must be set.
        /// </summary>
        public class ItemVM : VmBase
        {
            public OrdemDeProducaoPackingDTO.ItemDTO Item { get; }

            public int Id => Item.Id;
            public string Produto => Item.ItemDeEstoque.Nome;
            public decimal Quantidade => Item.Quantidade;

            public ItemVM(OrdemDeProducaoPackingDTO.ItemDTO item)
            {
                Item = item;
            }
        }
    }
}
