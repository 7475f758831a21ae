/*
 * Describes a packed product's technical sheet: its net weight, the product it yields, and the
 * stock items, with quantities, that go into it.
 */
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class FichaTecnicaPackingDTO
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public decimal PesoLiquido { get; set; }
        /// <summary>
        /// The nested ItemDeEstoqueDTO shadows the top-level one, so Produto uses this lighter
        /// type; like Itens, it starts non-null on a new instance.
        /// </summary>
        public ItemDeEstoqueDTO Produto { get; set; } = new ItemDeEstoqueDTO();
        public List<ItemDTO> Itens { get; set; } = new List<ItemDTO>();

        public class UnidadeDeMedidaDTO
        {
            public int Id { get; set; }
            public string Abreviatura { get; set; }
        }

        public class ItemDeEstoqueDTO
        {
            public int Id { get; set; }
            public string Nome { get; set; }
            public UnidadeDeMedidaDTO UnidadeDeMedida { get; set; }
        }

        public class ItemDTO
        {
            public int Id { get; set; }
            public int IdFichaTecnica { get; set; }
            public int IdItemDeEstoque { get; set; }
            public decimal Quantidade { get; set; }
            public ItemDeEstoqueDTO ItemDeEstoque { get; set; }
        }
    }
}
