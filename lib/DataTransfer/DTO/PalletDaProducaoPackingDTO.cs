/*
 * Shapes the pallet workflow of a packing order between client and server. It covers pallets with
 * their scanned boxes, the parameters for creating pallets, and delivery confirmations per pallet.
 * It also covers shipments carrying pallets, the grape shipping note for a shipment, and an
 * order's raw-material entries and discards. Every type is a plain property bag linked by ids, and
 * IdOrdemDeProducao ties all of them but the shipping note to one order.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class PalletDaProducaoPackingDTO
    {
        public int Id { get; set; }
        public int NumeroDoPallet { get; set; }
        public int IdOrdemDeProducao { get; set; }
        public int IdFichaTecnica { get; set; }
        public int IdPackingHouse { get; set; }
        public int? IdExpedicao { get; set; }
        public string DescricaoDaFichaTecnica { get; set; }
        public decimal PesoDaFichaTecnica { get; set; }
        public string Variedade { get; set; }
        public string Cor { get; set; }
        public decimal Volume { get; set; }
        public int Caixas { get; set; }
        public DateTime? DataDaBipagem { get; set; }
        public DateTime? DataDaExpedicao { get; set; }
        /// <summary>
        /// Each box records the packer who packed it and when it was scanned. The list is null
        /// unless set, and nothing here keeps the separate Caixas count equal to its length.
        /// </summary>
        public List<CaixaPackingDTO> CaixasDetalhadas { get; set; }

        public class CaixaPackingDTO
        {
            public int Id { get; set; }
            public int IdEmbaladeira { get; set; }
            public string NomeDaEmbaladeira { get; set; }
            public DateTime DataEHoraDaBipagem { get; set; }
        }
    }

    public class ParametrosDeCriacaoDePalletsDTO
    {
        public int IdOrdemDeProducao { get; set; }
        /// <summary>
        /// NumeroDePallets and IdFichaTecnica are nullable, so a request may leave either unset;
        /// the sheet's description and weight travel along with its id.
        /// </summary>
        public int? NumeroDePallets { get; set; }
        public int? IdFichaTecnica { get; set; }
        public string DescricaoDaFichaTecnica { get; set; }
        public decimal PesoDaFichaTecnica { get; set; }
    }

    public class ConfirmacaoDeEntregaPackingDTO
    {
        public int Id { get; set; }
        public int IdOrdemDeProducao { get; set; }
        public int IdPalletDaProducao { get; set; }
        public int NumeroPalletDaProducao { get; set; }
        public DateTime DataEHora { get; set; }
        public string NomeDoRecebedor { get; set; }
        public string Observacoes { get; set; }
        public bool IsProblema { get; set; }
    }

    public class ExpedicaoPackingDTO
    {
        public int Id { get; set; }
        public int IdOrdemDeProducao { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public int IdMotorista { get; set; }
        public string NomeDoMotorista { get; set; }
        public int IdPackingHouseDeOrigem { get; set; }
        public string NomeDaPackingHouseDeOrigem { get; set; }
        public int IdArmazemDeDestino { get; set; }
        public string NomeDoArmazemDeDestino { get; set; }
        public string PlacaDoVeiculo { get; set; }
        public List<PalletDaProducaoPackingDTO> Pallets { get; set; }
    }

    public class NotaDeRemessaDeUvaDTO
    {
        public int IdExpedicao { get; set; }
        public DateTime DataDeEmissao { get; set; }
        /// <summary>
        /// Reuses the full company record, logo bytes included, for the note's header.
        /// </summary>
        public EmpresaDTO Empresa { get; set; }
        public string NomeDoCliente { get; set; }
        public string NomeDoArmazemDeDestino { get; set; }
        public string EnderecoDoArmazemDeDestino { get; set; }
        public List<ItemDTO> Itens { get; set; }
        /// <summary>
        /// The totals are stored apart from Itens and nothing here computes them from the items, so
        /// whoever builds the note must fill both.
        /// </summary>
        public SumarioDTO Sumario { get; set; }

        public class ItemDTO
        {
            public string DescricaoDoProduto { get; set; }
            public string NomeDaParcelaDeOrigem { get; set; }
            public decimal PesoDaCaixa { get; set; }
            public int NumeroDeCaixas { get; set; }
            public decimal Volume { get; set; }
        }

        public class SumarioDTO
        {
            public int NumeroDeCaixas { get; set; }
            public decimal Volume { get; set; }
        }
    }

    /// <summary>
    /// Shares its name with the nested discard type in OrdemDeProducaoPackingDTO, but also carries
    /// its own id and order id; inside that class the name resolves to the nested one.
    /// </summary>
    public class DescarteDeMateriaPrimaPackingDTO
    {
        public int Id { get; set; }
        public int IdOrdemDeProducao { get; set; }
        public decimal? DescartePreLimpeza { get; set; }
        public decimal? DescarteDeColheita { get; set; }
        public decimal? DescarteDeEmbalamento { get; set; }
    }

    public class EntradaDeMateriaPrimaPackingDTO
    {
        public int IdOrdemDeProducao { get; set; }
        public int? IdOrigem { get; set; }
        public string NomeLavouraDeOrigem { get; set; }
        /// <summary>
        /// Adds the origin id and the product's unit value to what the order's nested
        /// EntradaDeMateriaPrimaDTO shows.
        /// </summary>
        public decimal? ValorUnitarioDoProduto { get; set; }
        public int? NumeroDeContentores { get; set; }
        public decimal? PesoMedioPorContentor { get; set; }
        public int? PesoLiquidoTotal { get; set; }
        public DateTime DataDeLancamento { get; set; }
    }
}
