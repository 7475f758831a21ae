/*
 * Drives the window that edits one technical sheet: every field reads and writes the sheet object
 * passed in, and the view sees the changes through Notify. Itens is a row list rebuilt from the
 * sheet's item list, and each row wraps the same item object. Adding works through a callback from
 * the view: it receives the stock products not yet on the sheet and returns the chosen ones, or
 * null to cancel. Salva validates first and only then posts the sheet, writing the returned id
 * back onto it. The caller's object therefore ends up holding that id.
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
    public partial class FichaTecnicaViewModel : GRBase.viewModel.VmBase
    {
        private readonly IViewServices viewServices;

        #region Construtor

        /// <summary>
        /// Produtos is the shared stock item cache list itself, and AdicionaItens filters its
        /// candidates from it.
        /// </summary>
        public FichaTecnicaViewModel(IViewServices viewServices, DataTransfer.DTO.FichaTecnicaPackingDTO ficha,bool isModoConsulta)
        {
            Ficha = ficha;
            this.viewServices = viewServices;
            IsModoConsulta = isModoConsulta;
            Produtos = ItemDeEstoqueCache.Itens;
            viewServices.ShowDefaultCursor();
        }

        #endregion

        #region Propriedades
        public DataTransfer.DTO.FichaTecnicaPackingDTO Ficha { get; }

        public ExtendedObservableCollection<ItemVM> Itens { get; } = new ExtendedObservableCollection<ItemVM>();

        public List<ItemDeEstoqueDTO> Produtos { get; }

        public int Id
        {
            get => Ficha.Id;
            set
            {
                // Each setter returns early when the value is unchanged, so Notify only fires on a
                // real change.
                if (Ficha.Id == value) return;
                Ficha.Id = value;
                Notify(() => Id);
            }
        }
          

        public string Descricao
        {
            get => Ficha.Descricao;
            set
            {
                if (Ficha.Descricao == value) return;
                Ficha.Descricao = value;
                Notify(() => Descricao);
            }
        }

        public decimal PesoLiquido
        {
            get => Ficha.PesoLiquido;
            set
            {
                if (Ficha.PesoLiquido == value) return;
                Ficha.PesoLiquido = value;
                Notify(() => PesoLiquido);
            }
        }
        
        public int IdProdutoFicha
        {
            get => Ficha.Produto.Id;
            // The id is written into the sheet's existing product object rather than replacing
            // that object.
            set
            {
                if (Ficha.Produto?.Id == value) return;
                Ficha.Produto.Id = value;
                Notify(() => IdProdutoFicha);
            }
        }

        #endregion

        #region Publicos

        /// <summary>
        /// Validation runs before any request, so an invalid sheet returns false without calling
        /// the server. Any exception from validation or the post is shown and turned into false.
        /// The finally block resets the cursor on every path, including the early return.
        /// </summary>
        public bool Salva()
        {
            try
            {
                validaFormulario();

                if (base.HasErrors) return false;

                viewServices.ShowWaitCursor();

                // The server's id is stored on the same object the caller passed to the
                // constructor, so the caller sees it after a successful save.
                Ficha.Id = RestClient.Post<IdentificadorDTO>("PackingAPI/FichaTecnica/SalvaFichaTecnica", Ficha).Id;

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
        /// Clear runs first so that calling this again, as AdicionaItens does, never duplicates
        /// rows. A null item list leaves the grid empty. Rows wrap the DTO items themselves, so
        /// quantity edits in the grid land directly on the sheet.
        /// </summary>
        public void CarregaItensDaFicha()
        {
            Itens.Clear();

            if (Ficha.Itens == null) return;

            foreach (var item in Ficha.Itens)
            {
                Itens.Add(new ItemVM(item));
            }
        }

        /// <summary>
        /// The sheet's item list must already exist, because it is read and appended to here. Any
        /// exception is shown instead of being thrown.
        /// </summary>
        public void AdicionaItens(Func<List<ItemDeEstoqueDTO>, List<ItemDeEstoqueDTO>> adicionaItens)
        {
            try
            {
                var itensParaAdicionar = new List<ItemDeEstoqueDTO>();

                var itensFicha = Ficha.Itens.Select(i => i.ItemDeEstoque);

                // Products already on the sheet are matched by id and left out. For example, with
                // cached products 1, 2 and 3 and a sheet that holds 2, the callback is offered 1
                // and 3.
                foreach (var item in Produtos)
                {
                    if (itensFicha.Any(i => i.Id == item.Id)) continue;
                    itensParaAdicionar.Add(item);
                }
                var adicionados = adicionaItens(itensParaAdicionar);

                // A null result means the selection was cancelled, and the sheet is left
                // unchanged.
                if (adicionados == null) return;

                // Each chosen product becomes a new item with quantity 1, tied to the current
                // sheet id, which is still 0 on a sheet that has never been saved.
                Ficha.Itens.AddRange(adicionados.Select(item => new FichaTecnicaPackingDTO.ItemDTO
                {
                    IdFichaTecnica = Ficha.Id, // <-- Referência correta à ficha pai
                    IdItemDeEstoque = item.Id,
                    ItemDeEstoque = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO
                    {
                        Id = item.Id,
                        Nome = item.Nome,
                        UnidadeDeMedida = new FichaTecnicaPackingDTO.UnidadeDeMedidaDTO
                        {
                            Id = item.IdUnidade,
                            Abreviatura = item.Unidade.Abreviatura
                        }
                    },
                    Quantidade = 1,
                }));
                CarregaItensDaFicha();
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
        /// The item is removed from both the DTO list and the row collection so the two stay
        /// aligned. Removing it from only the rows would leave it in the data that gets saved.
        /// </summary>
        public void RemoveItem(ItemVM itemVM)
        {
            try
            {
                Ficha.Itens.Remove(itemVM.Item);
                Itens.RemoveItem(itemVM);
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
        }

        #endregion

        #region Privados

        /// <summary>
        /// All existing errors are cleared before the single rule runs, so stale messages from an
        /// earlier attempt disappear.
        /// </summary>
        private void validaFormulario()
        {
            errors.Clear();

            validaItens();
        }

        private void validaItens()
        {
            base.RemoveErrors(() => Itens);
            // The rule counts the DTO list, not the rows: a sheet with no items fails with a
            // required-field error on Itens.
            if (Ficha.Itens.Count == 0)
                base.AddError(() => Itens, "Informação obrigatória");
            base.RaiseErrorsChanged(() => Itens);
        }

        #endregion

        #region Subs

        /// <summary>
        /// A grid row that wraps one sheet item and reads and writes through to it.
        /// </summary>
        public class ItemVM : GRBase.viewModel.VmBase
        {
            public FichaTecnicaPackingDTO.ItemDTO Item { get; }

            public int Id => Item.ItemDeEstoque.Id;

            /// <summary>
            /// Falls back to a fixed text when the item or its stock product is missing.
            /// </summary>
            public string Produto => Item?.ItemDeEstoque?.Nome ?? "DICT";

            public decimal? Quantidade
            {
                get => Item?.Quantidade;
                // Clearing the cell stores 0, because a null value is converted with
                // GetValueOrDefault.
                set => Item.Quantidade = value.GetValueOrDefault();
            }

            public ItemVM(FichaTecnicaPackingDTO.ItemDTO item)
            {
                Item = item;
            }
        }

        #endregion
    }
}
