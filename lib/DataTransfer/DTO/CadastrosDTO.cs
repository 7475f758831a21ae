/*
 * Carries registry records between layers as plain property bags with no behaviour: parties,
 * companies, packing houses, stock items and other registry entries. A related record appears as
 * an id, as a small nested type with just the fields needed, or as both. Nothing here keeps an id
 * and its nested object in step, so whoever fills one should fill the other.
 */
using Constants.VO;

namespace DataTransfer.DTO
{
    public class ClienteFornecedorDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public bool IsCliente { get; set; }
        public bool IsFuncionario { get; set; }
        public bool IsAtivo { get; set; }
        /// <summary>
        /// Null until set, and it carries only the country's ISO code.
        /// </summary>
        public PaisDTO Pais { get; set; }

        public class PaisDTO
        {
            public string CodigoIso { get; set; }
        }
    }

    public class EmpresaDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string RazaoSocial { get; set; }
        public int Ativa { get; set; }
        public string NumeroGGN { get; set; }
        public byte[] Logotipo { get; set; }
    }

    public class PackingHouseDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Sigla { get; set; }
        public int IdEmpresa { get; set; }
        public int IdUnidadeDeNegocio { get; set; }
        public int IdInscricaoEstadual { get; set; }
        public string InscricaoEstadual { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public int Ativa { get; set; }
    }

    public class ItemDeEstoqueDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// Kind of stock from TipoDeEstoqueVO; an unset value of 0 is not one of its members.
        /// </summary>
        public TipoDeEstoqueVO Tipo { get; set; }
        public bool Ativo { get; set; }
        /// <summary>
        /// Nullable, so a stock item can exist with no crop linked.
        /// </summary>
        public int? IdCultura { get; set; }
        public int IdUnidade { get; set; }
        /// <summary>
        /// Holds only the unit's abbreviation; the unit's id travels separately in IdUnidade.
        /// </summary>
        public UnidadeDeMedidaDTO Unidade { get; set; }
        public int IdGrupo { get; set; }
        public GrupoDTO Grupo { get; set; }

        public class UnidadeDeMedidaDTO
        {
            public string Abreviatura { get; set; }
        }

        public class GrupoDTO
        {
            public int Id { get; set; }
            /// <summary>
            /// Null when the group has no ledger account linked.
            /// </summary>
            public int? IdContaContabil { get; set; }
        }
    }

    public class LocalDeArmazenagemDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Endereco { get; set; }
        public bool ArmazenaGraos { get; set; }
        public bool ArmazenaEmbalagens { get; set; }
    }

    public class VariedadeDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Cor { get; set; }
    }

    public class OperacaoAgricolaDTO
    {
        public string Nome { get; set; }
        public string AbreviaturaDaUnidadeDeMedida { get; set; }
    }

    public class CondutorDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
    }
}
