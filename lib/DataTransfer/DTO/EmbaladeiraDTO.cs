/*
 * Shapes packers and their production: the packer record, a one-day ranking with its filter, and a
 * per-packer production report over a period with its filter. Each filter clones itself through
 * Clona, which creates an empty instance and fills it with the static Copia. Because of this, both
 * methods share one list of copied fields, and a new filter property must be added to Copia to
 * survive cloning. BasicPeriodoDTO gives the report period and its printable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataTransfer.DTO
{
    public class EmbaladeiraDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public bool IsAtivo { get; set; }
        public int? IdFuncionario { get; set; }
        public string NomeDoFuncionario { get; set; }
        public int? IdPackingHouse { get; set; }
        public string NomeDaPackingHouse { get; set; }
    }

    public class RankingDasEmbaladeirasDTO
    {
        public List<EmbaladeiraDTO> Embaladeiras { get; set; }

        /// <summary>
        /// This nested type shadows the top-level EmbaladeiraDTO, so within
        /// RankingDasEmbaladeirasDTO, including the Embaladeiras list above, the name means this
        /// lighter record with box and kilogram totals.
        /// </summary>
        public class EmbaladeiraDTO
        {
            public int Id { get; set; }
            public string Nome { get; set; }
            public int ProducaoCaixas { get; set; }
            public decimal ProducaoKg { get; set; }
        }
    }

    public class FiltroDoRankingDasEmbaladeirasDTO
    {
        public DateTime DataDaProducao { get; set; }
        public int IdPackingHouse { get; set; }

        public FiltroDoRankingDasEmbaladeirasDTO Clona()
        {
            var clone = new FiltroDoRankingDasEmbaladeirasDTO();
            Copia(this, clone);
            return clone;
        }

        /// <summary>
        /// Both fields are value types, so after the copy the two filters change independently.
        /// </summary>
        public static void Copia(FiltroDoRankingDasEmbaladeirasDTO origem, FiltroDoRankingDasEmbaladeirasDTO destino)
        {
            destino.DataDaProducao = origem.DataDaProducao;
            destino.IdPackingHouse = origem.IdPackingHouse;
        }
    }

    /// <summary>
    /// Two shapes: Grupos (one group per packer with its daily items) and the flat Itens list.
    /// </summary>
    public class ProducaoPorEmbaladeiraDTO
    {
        public List<GrupoDTO> Grupos { get; set; }
        public List<Item> Itens { get; set; }

        public class GrupoDTO
        {
            public int? IdEmbaladeira { get; set; }
            public string NomeDaEmbaladeira { get; set; }
            public decimal ProducaoKg { get; set; }
            public decimal ProducaoAcimaDaMetaKg { get; set; }
            public decimal ValorPremioTotal { get; set; }
            public List<ItemDTO> Itens { get; set; }
        }

        public class ItemDTO
        {
            public DateTime? DataDeReferencia { get; set; }
            public decimal ProducaoKg { get; set; }
            /// <summary>
            /// Nullable, unlike MetaKg in the flat Item, so a day with no target stays distinct
            /// from a target of zero.
            /// </summary>
            public decimal? MetaProducaoKg { get; set; }
            public decimal ProducaoAcimaDaMetaKg { get; set; }
            public decimal? ValorPremioPorKg { get; set; }
            public decimal ValorPremioTotal { get; set; }
        }

        public class Item
        {
            public DateTime? DataDeReferencia { get; set; }
            public int? IdEmbaladeira { get; set; }
            public string NomeDaEmbaladeira { get; set; }
            public decimal ProducaoKg { get; set; }
            public decimal MetaKg { get; set; }
        }
    }

    public class FiltroDaProducaoPorEmbaladeiraDTO
    {
        public BasicPeriodoDTO Periodo { get; set; }
        public IEnumerable<int> IdsPackingHouses { get; set; }
        public bool IsIncluirQualquerPackingHouse { get; set; }
        public string NomesDasPackingHouses { get; set; }

        public FiltroDaProducaoPorEmbaladeiraDTO Clona()
        {
            var clone = new FiltroDaProducaoPorEmbaladeiraDTO();
            Copia(this, clone);
            return clone;
        }

        public static void Copia(FiltroDaProducaoPorEmbaladeiraDTO origem, FiltroDaProducaoPorEmbaladeiraDTO destino)
        {
            // Builds a new period from the source's dates rather than sharing the object, so
            // editing the clone's period leaves the original alone; a null period stays null.
            destino.Periodo = origem.Periodo == null ? null : new BasicPeriodoDTO(origem.Periodo.DataInicial, origem.Periodo.DataFinal);
            // ToList materialises the ids into a new list, so a lazy query runs once here and
            // later changes to either filter's list do not reach the other; null stays null.
            destino.IdsPackingHouses = origem.IdsPackingHouses?.ToList();
            destino.IsIncluirQualquerPackingHouse = origem.IsIncluirQualquerPackingHouse;
            destino.NomesDasPackingHouses = origem.NomesDasPackingHouses;
        }
    }

    public class BasicPeriodoDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        /// <summary>
        /// In a custom .NET date format each / becomes the current culture's date separator, so the
        /// text reads day/month/year a day/month/year with slashes only where that separator is a
        /// slash.
        /// </summary>
        public string Descricao => $"{DataInicial:dd/MM/yyyy} a {DataFinal:dd/MM/yyyy}";

        public BasicPeriodoDTO(DateTime dataInicial, DateTime dataFinal)
        {
            DataInicial = dataInicial;
            DataFinal = dataFinal;
        }
    }
}
