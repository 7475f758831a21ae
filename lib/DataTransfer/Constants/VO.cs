/*
 * Typed values for stock kinds, outgoing-invoice kinds, invoice types and NF-e purposes; the two
 * classes expose only their static instances.
 */
namespace Constants.VO
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no member.
    /// </summary>
    public enum TipoDeEstoqueVO
    {
        ProdutoDaFruticultura = 1,
        ProdutoDePackingHouse = 2
    }

    public enum TipoDeNotaFiscalDeSaidaVO
    {
        NotaFiscal = 1
    }

    public class TipoDeNotaFiscalVO
    {
        public static readonly TipoDeNotaFiscalVO Saida = new TipoDeNotaFiscalVO(1);

        public int Id { get; }

        /// <summary>
        /// Being private, the constructor leaves Saida as the only instance that can exist.
        /// </summary>
        private TipoDeNotaFiscalVO(int id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// Purpose of an NF-e (finNFe): 1 = normal.
    /// </summary>
    public class FinalidadeDeNFeVO
    {
        public static readonly FinalidadeDeNFeVO Normal = new FinalidadeDeNFeVO(1);

        public int Codigo { get; }

        private FinalidadeDeNFeVO(int codigo)
        {
            Codigo = codigo;
        }
    }
}
