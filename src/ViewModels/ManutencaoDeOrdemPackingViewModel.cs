/*
 * Backs the window that edits one packing production order. It holds the caller's order object and
 * reads and writes its fields directly. Client and product names are copied onto the order
 * whenever their ids change, and validation checks those names. Up to three technical sheets are
 * chosen by id. Each one is fetched from the server, converted into the order's own nested type
 * and stored in a numbered slot, and then its read-only item rows are rebuilt. The client, the
 * product and the list of sheets are looked up lazily and cached until something invalidates them.
 * Saving validates first, then posts the order and writes the returned id and timestamp back onto
 * it.
 */
#region Includes

using DataTransfer.DTO;
using GRBase;
using GRBase.Interfaces;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using WebserviceClients.Rest;
using static Facilities.Caches.Cache;

#endregion

namespace MiteZo.ViewModels
{
    public class ManutencaoDeOrdemPackingViewModel : GRBase.viewModel.VmBase
    {
        private readonly IViewServices viewServices;
        /// <summary>
        /// Backing flag for the query-mode property, which only stores the value and raises Notify
        /// when it changes.
        /// </summary>
        private bool _isModoConsulta;
        public bool IsModoConsulta
        {
            get => _isModoConsulta;
            set
            {
                if (_isModoConsulta == value) return;

                _isModoConsulta = value;

                Notify(() => IsModoConsulta);
            }
        }
        /// <summary>
        /// The order passed to the constructor. It is edited in place, so the caller's object
        /// carries every change, saved or not.
        /// </summary>
        private DataTransfer.DTO.OrdemDeProducaoPackingDTO ordem;

        // Variáveis para armazenar os valores
        private ClienteFornecedorDTO cliente;
        /// <summary>
        /// Lazy caches for Cliente and Produto. Null means the next read looks the value up again
        /// with the order's current id.
        /// </summary>
        private ItemDeEstoqueDTO produto;
        /// <summary>
        /// Null until Fichas is first read. IncluiNovaFicha sets it back to null so that the next
        /// read fetches the list again.
        /// </summary>
        private List<FichaTecnicaPackingDTO> fichas;
        /// <summary>
        /// The sheets as fetched in their own DTO type. The order holds converted copies made by
        /// AtribuiFichaTecnicaNaOrdem.
        /// </summary>
        private FichaTecnicaPackingDTO fichaTecnica1;
        private FichaTecnicaPackingDTO fichaTecnica2;
        private FichaTecnicaPackingDTO fichaTecnica3;

        public DateTime Data
        {
            get => ordem.DataDeLancamento;
            set
            {
                if (DateTime.Equals(Data,value)) return;
                ordem.DataDeLancamento = value;
                Notify(() => Data);
            }
        }

        public string NomeDaPackingHouse
        {
            get => ordem.NomeDaPackingHouse;
           
        }

        public int? IdPackingHouse
        {
            get => ordem.IdPackingHouse;
            set
            {
                if (Nullable.Equals(IdPackingHouse, value)) return;
                ordem.IdPackingHouse = value;
                // The name is set to the single packing house offered in PackingHouses, whatever
                // id was chosen, and cleared with the id; validation checks this name, not the id.
                ordem.NomeDaPackingHouse = value == null ? null : "MATRIZ";
                Notify(() => NomeDaPackingHouse);
                Notify(() => IdPackingHouse);
            }
        }

        public string NomeDoCliente
        {
            get => ordem.NomeDoCliente;
          
        }

        public int? IdCliente
        {
            get => ordem.IdCliente;
            set
            {
                if (Nullable.Equals(IdCliente, value)) return;
                ordem.IdCliente = value;
                cliente = null;
                // The cache is cleared first, so that reading Cliente runs the lookup with the new
                // id. If that lookup gives no client, the name becomes null and validaCliente
                // reports it.
                ordem.NomeDoCliente = Cliente?.Nome;
                Notify(() => NomeDoCliente);
                Notify(() => IdCliente);
            }
        }

        public string NomeDoProduto
        {
            get => ordem.NomeDoProduto;
               
        }

        public int? IdProduto
        {
            get => ordem.IdProduto;
            set
            {
                if (Nullable.Equals(IdProduto, value)) return;
                ordem.IdProduto = value;
                produto = null;
                // Works like IdCliente: clearing the cache makes Produto look up the new id, and
                // the name copied here is what validaProduto checks.
                ordem.NomeDoProduto = Produto?.Nome;
                Notify(() => NomeDoProduto);
                Notify(() => IdProduto);
            }
        }

        /// <summary>
        /// These getters read the converted sheet on the order; an empty slot gives null.
        /// </summary>
        public string DescricaoDaFichaTecnica1
        {
            get => ordem.FichaTecnica1?.Descricao;
        }

        public string DescricaoDaFichaTecnica2
        {
            get => ordem.FichaTecnica2?.Descricao;
        }

        public string DescricaoDaFichaTecnica3
        {
            get => ordem.FichaTecnica3?.Descricao;
        }

        /// <summary>
        /// The steps run in a set order. The id is stored, the sheet is fetched, it is converted
        /// into slot 1 on the order, and the rows are rebuilt. The conversion must come before
        /// carregaItensDaFicha1, because that method reads ordem.FichaTecnica1 and not the fetched
        /// sheet.
        /// </summary>
        public int? IdFichaTecnica1
        {
            get => ordem.IdFichaTecnica1;
            set
            {
                if (IdFichaTecnica1 == value) return;
                ordem.IdFichaTecnica1 = value;
                fichaTecnica1 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichaTecnica", value);
                AtribuiFichaTecnicaNaOrdem(FichaTecnica1, ordem, 1);
                carregaItensDaFicha1();
                Notify(() => DescricaoDaFichaTecnica1);
                Notify(() => IdFichaTecnica1);
            }
        }

        public int? IdFichaTecnica2
        {
            get => ordem.IdFichaTecnica2;
            set
            {
                if (IdFichaTecnica2 == value) return;
                ordem.IdFichaTecnica2 = value;
                fichaTecnica2 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichaTecnica", value);
                AtribuiFichaTecnicaNaOrdem(FichaTecnica2, ordem, 2);

                carregaItensDaFicha2();

                Notify(() => DescricaoDaFichaTecnica2);
                Notify(() => IdFichaTecnica2);
            }
        }

        public int? IdFichaTecnica3
        {
            get => ordem.IdFichaTecnica3;
            set
            {
                if (IdFichaTecnica3 == value) return;
                ordem.IdFichaTecnica3 = value;
                fichaTecnica3 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichaTecnica", value);
                AtribuiFichaTecnicaNaOrdem(FichaTecnica3, ordem, 3);
                carregaItensDaFicha3();

                Notify(() => DescricaoDaFichaTecnica3);
                Notify(() => IdFichaTecnica3);
            }
        }

        /// <summary>
        /// Looks the client up once and keeps it until IdCliente changes.
        /// </summary>
        public ClienteFornecedorDTO Cliente => cliente ?? (cliente = ClienteFornecedorCache.Consulta(ordem.IdCliente));

        public ItemDeEstoqueDTO Produto => produto ?? (produto = ItemDeEstoqueCache.Consulta(ordem.IdProduto));

        public FichaTecnicaPackingDTO FichaTecnica1 => fichaTecnica1;

        public FichaTecnicaPackingDTO FichaTecnica2 => fichaTecnica2;

        public FichaTecnicaPackingDTO FichaTecnica3 => fichaTecnica3;

        /// <summary>
        /// Fetches the full list of sheets from the server on first read and keeps it until
        /// IncluiNovaFicha clears it.
        /// </summary>
        public List<FichaTecnicaPackingDTO> Fichas
        {
            get {
                if (fichas == null)
                {
                    fichas = RestClient.Get<List<FichaTecnicaPackingDTO>>("PackingAPI/FichasTecnicas/ListaFichasTecnicas");
                }
                return fichas;
            }
        }

        /// <summary>
        /// Builds a new one-entry list on every read. Its name matches the one IdPackingHouse
        /// writes onto the order.
        /// </summary>
        public List<PackingHouseDTO> PackingHouses => new List<PackingHouseDTO>
        {
            new PackingHouseDTO
            {
                Id = 1,
                IdEmpresa = 1,
                Nome = "MATRIZ",
                IdUnidadeDeNegocio = 1,
                InscricaoEstadual = "3b84",
                IdInscricaoEstadual = 123,
                Ativa = 1
           
            }
        };

        public List<ClienteFornecedorDTO> Clientes => ClienteFornecedorCache.Clientes;

        public List<ItemDeEstoqueDTO> Produtos => ItemDeEstoqueCache.Itens;

        /// <summary>
        /// Rows for slot 1, built from the converted copy on the order. Itens2VM and Itens3VM do
        /// the same for slots 2 and 3.
        /// </summary>
        public ExtendedObservableCollection<ItemVM> Itens1VM { get; } = new ExtendedObservableCollection<ItemVM>();

        public ExtendedObservableCollection<ItemVM> Itens2VM { get; } = new ExtendedObservableCollection<ItemVM>();

        public ExtendedObservableCollection<ItemVM> Itens3VM { get; } = new ExtendedObservableCollection<ItemVM>();

        /// <summary>
        /// The order must be stored before inicializaFichas runs, because that method reads the
        /// order's sheet ids and slots.
        /// </summary>
        public ManutencaoDeOrdemPackingViewModel(IViewServices viewServices, DataTransfer.DTO.OrdemDeProducaoPackingDTO ordem)
        {
            this.ordem = ordem; // Mantém a referência do objeto recebido
            this.viewServices = viewServices;

            inicializaFichas();

            viewServices.ShowDefaultCursor();
        }
        /// <summary>
        /// Gives the editor a blank sheet with product id 0 and an empty item list, so items can be
        /// appended to it right away. The false argument opens the editor for editing, not for
        /// query. If the editor reports no save, nothing changes. Otherwise the cached list is
        /// dropped, and the notification makes the view read Fichas again and fetch the list with
        /// the new sheet. The new sheet is not put into any slot.
        /// </summary>
        public void IncluiNovaFicha(Func<DataTransfer.DTO.FichaTecnicaPackingDTO,bool, bool> editaFicha)
        {
            try
            {
                var ficha = new FichaTecnicaPackingDTO
                {
                    Produto = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO { Id = 0 },
                    Itens = new List<FichaTecnicaPackingDTO.ItemDTO>()
                };

                if (!editaFicha(ficha,false)) return;
                fichas = null;

                Notify(()=>Fichas);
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
        /// Converts a sheet from the sheet DTO type to the nested type the order carries, copying
        /// product, unit and items field by field. A null sheet clears the slot and a null order is
        /// left unchanged; only slot numbers 1 to 3 are accepted.
        /// </summary>
        public void AtribuiFichaTecnicaNaOrdem(FichaTecnicaPackingDTO fichaOrigem, DataTransfer.DTO.OrdemDeProducaoPackingDTO ordemDestino, int numeroFicha)
        {
            // A null order returns before the slot number is checked, so an invalid number goes
            // unreported in that case.
            if (ordemDestino == null)
                return;

            // Every nested level is built as a new object, so the order never shares instances
            // with the fetched sheet. The source sheet must have its product and unit of measure
            // set, and each of its items must have a stock item and unit. A null item list stays
            // null.
            var fichaConvertida = fichaOrigem == null ? null : new DataTransfer.DTO.OrdemDeProducaoPackingDTO.FichaTecnicaDTO
            {
                Id = fichaOrigem.Id,
                Descricao = fichaOrigem.Descricao,
                Produto = new DataTransfer.DTO.OrdemDeProducaoPackingDTO.ItemDeEstoqueDTO
                {
                    Id = fichaOrigem.Produto.Id,
                    Nome = fichaOrigem.Produto.Nome,
                    UnidadeDeMedida = new DataTransfer.DTO.OrdemDeProducaoPackingDTO.UnidadeDeMedidaDTO
                    {
                        Id = fichaOrigem.Produto.UnidadeDeMedida.Id,
                        Abreviatura = fichaOrigem.Produto.UnidadeDeMedida.Abreviatura
                    }

                },
                Itens = fichaOrigem.Itens?.Select(item => new DataTransfer.DTO.OrdemDeProducaoPackingDTO.ItemDTO
                {
                    Id = item.Id,
                    Quantidade = item.Quantidade,
                    ItemDeEstoque = new DataTransfer.DTO.OrdemDeProducaoPackingDTO.ItemDeEstoqueDTO
                    {
                        Id = item.ItemDeEstoque.Id,
                        Nome = item.ItemDeEstoque.Nome,
                        UnidadeDeMedida = new DataTransfer.DTO.OrdemDeProducaoPackingDTO.UnidadeDeMedidaDTO
                        {
                            Id = item.ItemDeEstoque.UnidadeDeMedida.Id,
                            Abreviatura = item.ItemDeEstoque.UnidadeDeMedida.Abreviatura
                        }
                    }
                }).ToList()
            };

            switch (numeroFicha)
            {
                case 1:
                    ordemDestino.FichaTecnica1 = fichaConvertida;
                    break;
                case 2:
                    ordemDestino.FichaTecnica2 = fichaConvertida;
                    break;
                case 3:
                    ordemDestino.FichaTecnica3 = fichaConvertida;
                    break;
                // The conversion is already built when this throws, but no slot has been changed.
                default:
                    throw new ArgumentException("Número da ficha inválido. Deve ser 1, 2 ou 3.", nameof(numeroFicha));
            }
        }

        /// <summary>
        /// Follows the same pattern as the sheet save: validation errors return false before any
        /// request, exceptions are shown and give false, and the cursor is always reset.
        /// </summary>
        public bool SalvaOrdem()
        {
            try
            {
                validaFormulario();

                if (base.HasErrors) return false;

                viewServices.ShowWaitCursor();

                var identificador = RestClient.Post<IdentificadorDTO>("PackingAPI/OrdensDeProducao/SalvaOrdemDeProducao", ordem);

                // The id and timestamp returned by the server are written onto the caller's order
                // object.
                ordem.Id = identificador.Id;
                ordem.TimeStamp = identificador.TimeStamp;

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

        private void carregaItensDaFicha1()
        {
            // ClearAll runs before the null check, so removing a sheet also empties its rows. Rows
            // are added one at a time from the converted item list.
            Itens1VM.ClearAll();

            if (ordem.FichaTecnica1 == null) return;

            foreach (var item in ordem.FichaTecnica1.Itens) Itens1VM.AddItem(new ItemVM(item));
        }

        private void carregaItensDaFicha2()
        {
            Itens2VM.ClearAll();
            if (ordem.FichaTecnica2 == null) return;
            foreach (var item in ordem.FichaTecnica2.Itens) Itens2VM.AddItem(new ItemVM(item));
        }

        private void carregaItensDaFicha3()
        {
            Itens3VM.ClearAll();
            if (ordem.FichaTecnica3 == null) return;
            foreach (var item in ordem.FichaTecnica3.Itens) Itens3VM.AddItem(new ItemVM(item));
        }

        /// <summary>
        /// Each slot that already has an id on the order is fetched, converted and loaded on its
        /// own. Empty slots are skipped. No Notify is raised here, because this runs inside the
        /// constructor.
        /// </summary>
        private void inicializaFichas()
        {
            if (ordem.IdFichaTecnica1 != null)
            {
                fichaTecnica1 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichaTecnica", ordem.IdFichaTecnica1.Value);
                AtribuiFichaTecnicaNaOrdem(fichaTecnica1, ordem, 1);
                carregaItensDaFicha1();
            }

            if (ordem.IdFichaTecnica2 != null)
            {
                fichaTecnica2 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichaTecnica", ordem.IdFichaTecnica2.Value);
                AtribuiFichaTecnicaNaOrdem(fichaTecnica2, ordem, 2);
                carregaItensDaFicha2();
            }

            if (ordem.IdFichaTecnica3 != null)
            {
                fichaTecnica3 = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichaTecnica", ordem.IdFichaTecnica3.Value);
                AtribuiFichaTecnicaNaOrdem(fichaTecnica3, ordem, 3);
                carregaItensDaFicha3();
            }
        }


        /// <summary>
        /// Clears every error first, then runs all four checks. Each check records its message
        /// under the matching name property, so the bound fields can show it.
        /// </summary>
        private void validaFormulario()
        {
            errors.Clear();
            validaFichasTecnicas();
            validaPackingHouse();
            validaProduto();
            validaCliente();

        }
        /// <summary>
        /// Only one error is produced, and it is always attached to slot 1's description, whichever
        /// slots are empty. A sheet with a blank or whitespace-only description counts as absent.
        /// For example, one sheet in slot 3 with a text description passes.
        /// </summary>
        private void validaFichasTecnicas()
        {
            base.RemoveErrors(nameof(DescricaoDaFichaTecnica1));
            base.RemoveErrors(nameof(DescricaoDaFichaTecnica2));
            base.RemoveErrors(nameof(DescricaoDaFichaTecnica3));

            var descricaoF1 = ordem.FichaTecnica1?.Descricao;
            var descricaoF2 = ordem.FichaTecnica2?.Descricao;
            var descricaoF3 = ordem.FichaTecnica3?.Descricao;

            if (string.IsNullOrWhiteSpace(descricaoF1) &&
                string.IsNullOrWhiteSpace(descricaoF2) &&
                string.IsNullOrWhiteSpace(descricaoF3))
            {
                base.AddError(nameof(DescricaoDaFichaTecnica1), "É necessário informar ao menos 1 ficha técnica.");
                base.RaiseErrorsChanged(nameof(DescricaoDaFichaTecnica1));
            }
        }
        private void validaPackingHouse()
        {
            base.RemoveErrors(nameof(NomeDaPackingHouse));

            // The name is tested, not the id. IdPackingHouse sets the name whenever an id is
            // chosen and clears it when the id is cleared.
            if (string.IsNullOrWhiteSpace(ordem.NomeDaPackingHouse))
            {
                base.AddError(nameof(NomeDaPackingHouse), "Informação obrigatória");
                base.RaiseErrorsChanged(nameof(NomeDaPackingHouse));
            }
        }

        private void validaProduto()
        {
            base.RemoveErrors(nameof(NomeDoProduto));

            if (string.IsNullOrWhiteSpace(ordem.NomeDoProduto))
            {
                base.AddError(nameof(NomeDoProduto), "Informação obrigatória");
                base.RaiseErrorsChanged(nameof(NomeDoProduto));
            }
        }

        private void validaCliente()
        {
            base.RemoveErrors(nameof(NomeDoCliente));

            if (string.IsNullOrWhiteSpace(ordem.NomeDoCliente))
            {
                base.AddError(nameof(NomeDoCliente), "Informação obrigatória");
                base.RaiseErrorsChanged(nameof(NomeDoCliente));
            }
        }




        /// <summary>
        /// A read-only row over one converted order item. Quantity cannot be edited here.
        /// </summary>
        public class ItemVM : GRBase.viewModel.VmBase
        {
            public DataTransfer.DTO.OrdemDeProducaoPackingDTO.ItemDTO Item { get; }

            public int Id => Item.Id;

            public string Produto => Item.ItemDeEstoque.Nome;

            public decimal Quantidade => Item.Quantidade;

            public ItemVM(DataTransfer.DTO.OrdemDeProducaoPackingDTO.ItemDTO item)
            {
                Item = item;
            }
        }
    }
}
