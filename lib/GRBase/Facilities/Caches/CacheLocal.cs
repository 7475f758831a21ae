/*
 * Holds six lists of local-module master data in static fields, each loaded through Carga the
 * first time its property is read and then kept for the process. Every property returns the cached
 * list itself, so a change made by one caller is seen by all later readers. A null answer from the
 * server is stored as an empty list and is not fetched again.
 */
using System.Collections.Generic;
using DataTransfer.DTO;
using Domain.entity;

namespace Facilities.Caches
{
    /// <summary>Master data of the local modules (packing, farming, invoicing), each read from the server once, on first use.</summary>
    public static class CacheLocal
    {
        private static List<PackingHouseDTO> packingHouses;
        private static List<Lavoura> lavouras;
        private static List<VariedadeDTO> variedades;
        private static List<InscricaoEstadualDTO> inscricoesEstaduais;
        private static List<NaturezaDeOperacaoDTO> naturezasDeOperacoes;
        private static List<OperacaoAgricolaDTO> operacoesAgricolas;

        public static List<PackingHouseDTO> PackingHouses => packingHouses ??= Carga.Lista<PackingHouseDTO>("PackingHouses/ListaPackingHouses");

        public static List<Lavoura> Lavouras => lavouras ??= Carga.Lista<Lavoura>("Cadastros/Lavouras");

        public static List<VariedadeDTO> Variedades => variedades ??= Carga.Lista<VariedadeDTO>("Cadastros/Variedades");

        public static List<InscricaoEstadualDTO> InscricoesEstaduais => inscricoesEstaduais ??= Carga.Lista<InscricaoEstadualDTO>("Cadastros/InscricoesEstaduais");

        public static List<NaturezaDeOperacaoDTO> NaturezasDeOperacoes => naturezasDeOperacoes ??= Carga.Lista<NaturezaDeOperacaoDTO>("Cadastros/NaturezasDeOperacoes");

        public static List<OperacaoAgricolaDTO> OperacoesAgricolas => operacoesAgricolas ??= Carga.Lista<OperacaoAgricolaDTO>("Cadastros/OperacoesAgricolas");
    }
}
