/*
 * Gathers one packing production order with everything recorded against it. It also holds a flat
 * order list and a packing house, year and month tree for browsing orders. Related records are
 * nested types built only for this view. Several nested types share names with top-level DTOs
 * (ItemDeEstoqueDTO, ProducaoPorEmbaladeiraDTO, NotaFiscalDeSaidaDTO,
 * DescarteDeMateriaPrimaPackingDTO). Inside OrdemDeProducaoPackingDTO those names resolve to the
 * nested types, so its properties hold the reduced shapes, not the full records.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class OrdemDeProducaoPackingDTO
    {
        public int Id { get; set; }
        public long? TimeStamp { get; set; }
        public DateTime DataDeLancamento { get; set; }
        public int? IdPackingHouse { get; set; }
        public string NomeDaPackingHouse { get; set; }
        public int? IdCliente { get; set; }
        public string NomeDoCliente { get; set; }
        public int? IdImportador { get; set; }
        public string NomeImportador { get; set; }
        public int? IdProduto { get; set; }
        public string NomeDoProduto { get; set; }
        public decimal? CustoUnitarioDoProduto { get; set; }
        public int? IdLavouraDeOrigem { get; set; }
        public string Origem { get; set; }
        /// <summary>
        /// Unlike the order's other ids, this one is not nullable, so a new instance carries 0
        /// until it is set.
        /// </summary>
        public int IdLocalDeArmazenagemEmbalagens { get; set; }
        public string NomeDoLocalDeArmazenagemEmbalagens { get; set; }
        /// <summary>
        /// Up to three technical sheets in fixed slots, each id paired with the matching
        /// FichaTecnica object below; any slot may be null.
        /// </summary>
        public int? IdFichaTecnica1 { get; set; }
        public int? IdFichaTecnica2 { get; set; }
        public int? IdFichaTecnica3 { get; set; }
        public FichaTecnicaDTO FichaTecnica1 { get; set; }
        public FichaTecnicaDTO FichaTecnica2 { get; set; }
        public FichaTecnicaDTO FichaTecnica3 { get; set; }
        /// <summary>
        /// None of the lists is initialised, so each one is null until set.
        /// </summary>
        public List<EntradaDeMateriaPrimaDTO> EntradasDeMateriaPrima { get; set; }
        public DescarteDeMateriaPrimaPackingDTO Descartes { get; set; }
        public List<PalletDaProducaoDTO> RegistroDaProducao { get; set; }
        public List<ProducaoPorEmbaladeiraDTO> ProducaoDasEmbaladeiras { get; set; }
        public List<MovimentoDeEmbalagemDTO> MovimentosDeEmbalagens { get; set; }
        public List<ExpedicaoDTO> Expedicoes { get; set; }
        public List<PalletDaProducaoDTO> PalletsConfirmados { get; set; }
        /// <summary>
        /// Resolves to the nested summary NotaFiscalDeSaidaDTO below, not the full invoice DTO, so
        /// only number, series, NF-e status, driver and plate are carried.
        /// </summary>
        public List<NotaFiscalDeSaidaDTO> NotasFiscaisDeSaida { get; set; }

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
            public decimal Quantidade { get; set; }
            public ItemDeEstoqueDTO ItemDeEstoque { get; set; }
        }

        public class FichaTecnicaDTO
        {
            public int Id { get; set; }
            public string Descricao { get; set; }
            public ItemDeEstoqueDTO Produto { get; set; }
            public List<ItemDTO> Itens { get; set; }
        }

        public class EntradaDeMateriaPrimaDTO
        {
            public int Id { get; set; }
            public string NomeLavouraDeOrigem { get; set; }
            /// <summary>
            /// The container count and average weight are nullable, and the total net weight is a
            /// nullable whole number; nothing here derives one from the others.
            /// </summary>
            public int? NumeroDeContentores { get; set; }
            public decimal? PesoMedioPorContentor { get; set; }
            public int? PesoLiquidoTotal { get; set; }
            public DateTime DataDeLancamento { get; set; }
        }

        public class DescarteDeMateriaPrimaPackingDTO
        {
            /// <summary>
            /// Each discard amount is nullable, so an amount not entered stays distinct from zero.
            /// </summary>
            public decimal? DescartePreLimpeza { get; set; }
            public decimal? DescarteDeColheita { get; set; }
            public decimal? DescarteDeEmbalamento { get; set; }
        }

        public class NotaFiscalDeRemessaDTO
        {
            public int Id { get; set; }
            public string Numero { get; set; }
            public DateTime DataDeEmissao { get; set; }
        }

        public class PalletDaProducaoDTO
        {
            public int Id { get; set; }
            public int NumeroDoPallet { get; set; }
            public int IdOrdemDeProducao { get; set; }
            public int IdFichaTecnica { get; set; }
            public int IdPackingHouse { get; set; }
            public string DescricaoDaFichaTecnica { get; set; }
            public decimal Volume { get; set; }
            public int Caixas { get; set; }
            public bool IsProblemaNaConfirmacao { get; set; }
            public NotaFiscalDeRemessaDTO NotaFiscalDeRemessa { get; set; }
        }

        public class ProducaoPorEmbaladeiraDTO
        {
            /// <summary>
            /// A plain int, unlike the nullable packer ids in the production report, so no row here
            /// can carry a null packer id.
            /// </summary>
            public int IdEmbaladeira { get; set; }
            public string NomeDoFuncionario { get; set; }
            public decimal Producao { get; set; }
        }

        public class MovimentoDeEmbalagemDTO
        {
            public int IdEmbalagem { get; set; }
            public string NomeDaEmbalagem { get; set; }
            public string AbreviaturaDaUnidadeDeMedida { get; set; }
            /// <summary>
            /// Nullable balances and quantities, so a missing amount stays distinct from zero.
            /// </summary>
            public decimal? SaldoAnterior { get; set; }
            public decimal? QuantidadeEntrada { get; set; }
            public decimal? QuantidadeSaida { get; set; }
        }

        public class ExpedicaoDTO
        {
            public int Id { get; set; }
            public string NomeDaPackingHouseDeOrigem { get; set; }
            public string NomeDoMotorista { get; set; }
            public string NomeDoArmazemDeDestino { get; set; }
            public string PlacaDoVeiculo { get; set; }
            /// <summary>
            /// Holds the nested pallet type of this class, the same one used by RegistroDaProducao
            /// and PalletsConfirmados.
            /// </summary>
            public List<PalletDaProducaoDTO> Pallets { get; set; }
        }

        public class NotaFiscalDeSaidaDTO
        {
            public int IdNotaFiscalDeSaida { get; set; }
            public string NumeroNotaFiscal { get; set; }
            public string SerieNotaFiscal { get; set; }
            public string SituacaoNFe { get; set; }
            public string Motorista { get; set; }
            public string PlacaDoVeiculo { get; set; }
        }
    }

    /// <summary>
    /// Order list of one tree node (packing house, year or month).
    /// </summary>
    public class OrdensDeProducaoPackingDTO
    {
        public List<OrdemDTO> Ordens { get; set; }

        /// <summary>
        /// One line of a node's list, with only the date and client needed to show the order.
        /// </summary>
        public class OrdemDTO
        {
            public int Id { get; set; }
            public DateTime Data { get; set; }
            public int IdPackingHouse { get; set; }
            public int IdCliente { get; set; }
            public string NomeDoCliente { get; set; }
        }
    }

    /// <summary>
    /// Packing house / year / month tree of the existing orders.
    /// </summary>
    public class ArvoreDeOrdensDeProducaoPackingDTO
    {
        /// <summary>
        /// The nested PackingHouseDTO shadows the top-level registry type, so this list holds only
        /// id, name and years.
        /// </summary>
        public List<PackingHouseDTO> PackingHouses { get; set; }

        public class PackingHouseDTO
        {
            public int IdPackingHouse { get; set; }
            public string NomeDaPackingHouse { get; set; }
            /// <summary>
            /// Each level nests the next: a packing house holds years, a year holds months, and a
            /// month carries only its number.
            /// </summary>
            public List<AnoDTO> Anos { get; set; }
        }

        public class AnoDTO
        {
            public int Ano { get; set; }
            public List<MesDTO> Meses { get; set; }
        }

        public class MesDTO
        {
            public int Mes { get; set; }
        }
    }
}
