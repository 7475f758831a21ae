/*
 * Adds a read-only mode flag and product selection to the technical-sheet editor's view model,
 * looking the product record up lazily from a cache by the sheet's product Id.
 */
using DataTransfer.DTO;
using static Facilities.Caches.Cache;

namespace MiteZo.ViewModels
{
    public partial class FichaTecnicaViewModel
    {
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

        private ItemDeEstoqueDTO produto;

        /// <summary>
        /// Memoized: the cache is queried once per product Id, until the IdProduto setter clears
        /// the field.
        /// </summary>
        public ItemDeEstoqueDTO Produto => produto ?? (produto = ItemDeEstoqueCache.Consulta(Ficha.Produto.Id));

        public int IdProduto
        {
            get => Ficha.Produto.Id;
            set
            {
                if (IdProduto == value)
                    return;

                Ficha.Produto.Id = value;
                // Clearing the memo makes the next read of Produto look up the new Id; the copied
                // name is null if the cache returns nothing.
                produto = null;
                Ficha.Produto.Nome = Produto?.Nome;
                Notify(nameof(NomeDoProduto));
                Notify(nameof(IdProduto));
            }
        }

        public string NomeDoProduto => Ficha.Produto.Nome;
    }
}
