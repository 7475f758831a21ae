using System;
using System.Collections.Generic;
using DataTransfer.DTO;
using Facilities.Caches.Cache;
using Facilities.ValidationRules;
using IxsaVan.Interfaces;
using IxsaVan.validation;
using IxsaVan.viewModel;
using Presentation.Infra.Collections;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels
{
    /// <summary>
    /// Editor state for one technical sheet; every change writes straight into the DTO it was
    /// given, so the caller's object is changed even if saving never happens.
    /// </summary>
    public class FichaTecnicaViewModel : VmBase
    {
        private readonly IViewServices viewServices;
        private readonly FichaTecnicaPackingDTO ficha;

        private bool isModoConsulta;

        public bool IsModoConsulta
        {
            get => isModoConsulta;
            set
            {
                if (isModoConsulta == value)
                    return;

                isModoConsulta = value;
                Notify(nameof(IsModoConsulta));
            }
        }

        public ExtendedObservableCollection<ItemVM> ItensVM { get; } = new ExtendedObservableCollection<ItemVM>();

        public class ItemVM : VmBase
        {
            public FichaTecnicaPackingDTO.ItemDTO Item { get; }
            public int Id => Item.ItemDeEstoque.Id;
            public string Produto => Item.ItemDeEstoque.Nome;
            public decimal Quantidade => Item.Quantidade;

            public ItemVM(FichaTecnicaPackingDTO.ItemDTO item)
            {
                Item = item;
            }
        }

        public FichaTecnicaViewModel(IViewServices viewServices, FichaTecnicaPackingDTO ficha, bool isModoConsulta)
        {
            this.viewServices = viewServices;
            this.ficha = ficha;
            // The setter notifies, but no view is bound yet at this point.
            IsModoConsulta = isModoConsulta;
            viewServices.ShowDefaultCursor();
        }

        private ItemDeEstoqueDTO produto;

        public List<ItemDeEstoqueDTO> Produtos => ItemDeEstoqueCache.Itens;

        /// <summary>
        /// Looked up once from the cache and memoised; IdProduto resets the memo when the product
        /// changes.
        /// </summary>
        public ItemDeEstoqueDTO Produto => produto ?? (produto = ItemDeEstoqueCache.Consulta(ficha.Produto.Id));

        public int IdProduto
        {
            get => ficha.Produto.Id;
            set
            {
                if (IdProduto == value)
                    return;

                ficha.Produto.Id = value;
                // Clearing the memo first makes Produto below look up the new Id instead of
                // returning the old item.
                produto = null;
                // Null when the Id is not in the cache, which leaves the name empty.
                ficha.Produto.Nome = Produto?.Nome;
                Notify(nameof(NomeDoProduto));
                Notify(nameof(IdProduto));
            }
        }

        public string NomeDoProduto => ficha.Produto.Nome;

        public string Descricao
        {
            get => ficha.Descricao;
            set
            {
                if (string.Equals(Descricao, value, StringComparison.Ordinal))
                    return;

                ficha.Descricao = value;
                Notify(nameof(Descricao));
            }
        }

        /// <summary>
        /// The callback picks from all cached stock items; null means cancel. Each pick is added
        /// with quantity 1, and a duplicate pick adds a second line.
        /// </summary>
        public void AdicionaItens(Func<List<ItemDeEstoqueDTO>, List<ItemDeEstoqueDTO>> adicionaItens)
        {
            var itensSelecionados = adicionaItens(Produtos);

            if (itensSelecionados == null)
                return;

            foreach (var itemSelecionado in itensSelecionados)
            {
                var item = new FichaTecnicaPackingDTO.ItemDTO
                {
                    Id = 0,
                    Quantidade = 1,
                    ItemDeEstoque = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO
                        {
                        Id = itemSelecionado.Id,
                        Nome = itemSelecionado.Nome,
                        UnidadeDeMedida = new FichaTecnicaPackingDTO.UnidadeDeMedidaDTO
                                          {
                            Id = itemSelecionado.IdUnidade,
                            Abreviatura = itemSelecionado.Unidade.Abreviatura
                        }
                    }
                };

                ficha.Itens.Add(item);
            }

            CarregaItensDaFicha();
        }

        public bool Salva()
        {
            try
            {
                validaFormulario();

                // validaFormulario only clears errors, so this is currently always false.
                if (HasErrors)
                    return false;

                viewServices.ShowWaitCursor();

                RestClient.Post("PackingAPI/FichasTecnicas/SalvaFichaTecnica", ficha);

                // True only after the post returns without throwing; the caller uses this to close
                // the dialog.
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
        /// Rebuilds the item grid from ficha.Itens, which is the only copy of the items.
        /// </summary>
        public void CarregaItensDaFicha()
        {
            ItensVM.ClearAll();

            if (ficha == null)
                return;

            foreach (var item in ficha.Itens)
            {
                ItensVM.AddItem(new ItemVM(item));
            }
        }

        private void validaFormulario()
        {
            errors.Clear();
        }
    }
}
