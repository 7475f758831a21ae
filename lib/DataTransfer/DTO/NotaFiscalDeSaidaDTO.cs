/*
 * Carries an outgoing invoice from header to installments, along with the operation, state
 * registration and agricultural year it draws on. NotaFiscalDeSaidaBR fills the derived values in
 * place. It takes NaturezaDeOperacao's rates and sums the items into ValorTotalDosProdutos. From
 * that total it derives IBS, CBS and each withholding, subtracts the withholdings to get
 * ValorTotalParaRecebimento, and splits that amount over Duplicatas.
 */
using System;
using System.Collections.Generic;
using Constants.VO;

namespace DataTransfer.DTO
{
    public class NotaFiscalDeSaidaDTO
    {
        public int Id { get; set; }
        public TipoDeNotaFiscalDeSaidaVO Tipo { get; set; }
        public int TipoDeNotaFiscal { get; set; }
        public int Finalidade { get; set; }
        public int IsConsumidorFinal { get; set; }
        public string NumeroNotaFiscal { get; set; }
        public string SerieNotaFiscal { get; set; }
        public string SituacaoNFe { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime DataDeSaida { get; set; }
        public int IdEmpresa { get; set; }
        public string NomeDaEmpresa { get; set; }
        public int? IdInscricaoEstadual { get; set; }
        public string NumeroDaInscricaoEstadual { get; set; }
        public string DescricaoDaInscricaoEstadual { get; set; }
        public int? IdAnoAgricola { get; set; }
        public string NomeDoAnoAgricola { get; set; }
        public int IdNaturezaDeOperacao { get; set; }
        /// <summary>
        /// Must be set before the tax rules run, since CalculaIbsCbs and GeraRetencoes read it
        /// without a null check; CarregaParametrizacaoTributaria keeps the current object when the
        /// cache has no match for IdNaturezaDeOperacao.
        /// </summary>
        public NaturezaDeOperacaoDTO NaturezaDeOperacao { get; set; }
        public string NomeDaTransportadora { get; set; }
        public string PlacaDoVeiculo { get; set; }
        public decimal ValorTotalDosProdutos { get; set; }
        /// <summary>
        /// Rounded to two places with Math.Round's default banker's rounding: 1000.00 at a rate of
        /// 0.125 gives 1.25, while 1.00 at 12.5 gives 0.125, which rounds to 0.12.
        /// </summary>
        public decimal ValorIbs { get; set; }
        public decimal ValorCbs { get; set; }
        /// <summary>
        /// Products total less all withholdings: 1000.00 with one 1.5% withholding of 15.00 leaves
        /// 985.00.
        /// </summary>
        public decimal ValorTotalParaRecebimento { get; set; }
        public string TextoDasRetencoes { get; set; }
        public List<ItemDTO> Itens { get; set; } = new List<ItemDTO>();
        /// <summary>
        /// Unlike the other lists, this one is null on a new note until GeraRetencoes builds it;
        /// CalculaRetencoes, GeraTextoRetencoes and CalculaValorTotalParaRecebimento enumerate it,
        /// so they must run after GeraRetencoes.
        /// </summary>
        public List<RetencaoDTO> Retencoes { get; set; }
        public List<VolumeDTO> Volumes { get; set; } = new List<VolumeDTO>();
        /// <summary>
        /// RecalculaDuplicatas gives each installment the rounded even share and puts the rounding
        /// on the last: 985.00 over three gives 328.33, 328.33 and 328.34.
        /// </summary>
        public List<DuplicataDTO> Duplicatas { get; set; } = new List<DuplicataDTO>();

        public class ItemDeEstoqueDTO
        {
            public int Id { get; set; }
            public string Nome { get; set; }
            public int IdGrupo { get; set; }
            public int? IdCultura { get; set; }
            public int IdUnidadeDeMedida { get; set; }
            public int? IdContaDeEstoque { get; set; }
        }

        public class ItemDTO
        {
            public ItemDeEstoqueDTO ItemDeEstoque { get; set; }
            public string Especificacoes { get; set; }
            public int IdUnidadeDeMedida { get; set; }
            public string AbreviaturaDaUnidadeDeMedida { get; set; }
            public decimal Quantidade { get; set; }
            public decimal ValorUnitario { get; set; }
            /// <summary>
            /// ItemDeNotaFiscalDeSaidaBR.Calcula sets it to quantity times unit price rounded to
            /// two places, e.g. 3 × 1.333 = 3.999, which becomes 4.00.
            /// </summary>
            public decimal ValorTotal { get; set; }
            /// <summary>
            /// Copied from ItemDeEstoque.IdContaDeEstoque by AplicaRegraDeContabilizacao, and null
            /// when the item has no stock item.
            /// </summary>
            public int? IdContaContabil { get; set; }
            public int IdLocalDeArmazenagem { get; set; }
            public string NomeDoLocalDeArmazenagem { get; set; }
        }

        public class RetencaoDTO
        {
            public string Descricao { get; set; }
            public decimal Aliquota { get; set; }
            public decimal Valor { get; set; }
        }

        public class DuplicataDTO
        {
            public string Numero { get; set; }
            public DateTime DataDeVencimento { get; set; }
            public decimal Valor { get; set; }
        }

        public class VolumeDTO
        {
            public string Especie { get; set; }
            public int Quantidade { get; set; }
            public decimal PesoBruto { get; set; }
            public decimal PesoLiquido { get; set; }
        }
    }

    /// <summary>
    /// Nature of operation with its tax setup: IBS/CBS rates (%) and the withholdings it applies.
    /// </summary>
    public class NaturezaDeOperacaoDTO
    {
        public int Id { get; set; }
        public bool IsContabilizavel { get; set; }
        public decimal AliquotaIbs { get; set; }
        public decimal AliquotaCbs { get; set; }
        /// <summary>
        /// Starts empty, so GeraRetencoes gives an operation with no withholdings an empty list
        /// instead of failing.
        /// </summary>
        public List<RetencaoDTO> Retencoes { get; set; } = new List<RetencaoDTO>();

        public class RetencaoDTO
        {
            public string Descricao { get; set; }
            public decimal Aliquota { get; set; }
        }
    }

    public class InscricaoEstadualDTO
    {
        public int Id { get; set; }
        public string Numero { get; set; }
        public string Descricao { get; set; }
        public string SerieNF { get; set; }
        public bool Ativa { get; set; }
    }

    public class AnoAgricolaDTO
    {
        public int Id { get; set; }
        public string AnoFormatado { get; set; }
    }

    /// <summary>
    /// The user's saved choices for new invoices (stored as a JSON preference).
    /// </summary>
    public class PreferenciasNotaFiscalDeSaidaDTO
    {
        public int IdEmpresa { get; set; }
        public int IdInscricaoEstadual { get; set; }
    }
}
