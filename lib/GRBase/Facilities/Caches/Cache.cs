/*
 * Keeps server master data in static fields, each loaded through Carga the first time one of its
 * members is read and then kept for the process. Lookups scan the loaded list with FirstOrDefault.
 * ClienteFornecedorCache and EmpresaCache hand out new filtered lists, while ItemDeEstoqueCache
 * and LocalDeArmazenagemCache hand out the cached list itself, so a caller's change to those is
 * seen by every later reader.
 */
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using WebserviceClients.Rest;

namespace Facilities.Caches
{
    /// <summary>
    /// The program's master data, each read from the server once, on first use. Consulta gives
    /// null for an unknown id.
    /// </summary>
    public static class Cache
    {
        public static class ClienteFornecedorCache
        {
            private static List<ClienteFornecedorDTO> todos;

            private static List<ClienteFornecedorDTO> Todos => todos ??= Carga.Lista<ClienteFornecedorDTO>("Cadastros/ClientesFornecedores");

            /// <summary>
            /// ToList returns a copy, so callers can add or remove without touching the cached
            /// list.
            /// </summary>
            public static List<ClienteFornecedorDTO> ClientesFornecedores => Todos.ToList();

            public static List<ClienteFornecedorDTO> Clientes => Todos.Where(c => c.IsCliente).ToList();

            public static List<ClienteFornecedorDTO> ClientesAtivos => Todos.Where(c => c.IsCliente && c.IsAtivo).ToList();

            public static List<ClienteFornecedorDTO> Funcionarios => Todos.Where(c => c.IsFuncionario).ToList();

            public static ClienteFornecedorDTO Consulta(int? id)
            {
                return Todos.FirstOrDefault(c => c.Id == id);
            }
        }

        public static class ItemDeEstoqueCache
        {
            private static List<ItemDeEstoqueDTO> itens;

            public static List<ItemDeEstoqueDTO> Itens => itens ??= Carga.Lista<ItemDeEstoqueDTO>("Cadastros/ItensDeEstoque");

            public static ItemDeEstoqueDTO Consulta(int? id)
            {
                return Itens.FirstOrDefault(i => i.Id == id);
            }
        }

        public static class LocalDeArmazenagemCache
        {
            private static List<LocalDeArmazenagemDTO> locais;

            public static List<LocalDeArmazenagemDTO> Locais => locais ??= Carga.Lista<LocalDeArmazenagemDTO>("Cadastros/LocaisDeArmazenagem");

            public static LocalDeArmazenagemDTO Consulta(int? id)
            {
                return Locais.FirstOrDefault(l => l.Id == id);
            }
        }

        public static class EmpresaCache
        {
            private static List<EmpresaDTO> empresas;

            private static List<EmpresaDTO> Empresas => empresas ??= Carga.Lista<EmpresaDTO>("Cadastros/Empresas");

            /// <summary>
            /// Any nonzero Ativa counts as active, for example 1 or -1; only 0 is left out.
            /// </summary>
            public static List<EmpresaDTO> EmpresasAtivas => Empresas.Where(e => e.Ativa != 0).ToList();

            public static EmpresaDTO Consulta(int? id)
            {
                return Empresas.FirstOrDefault(e => e.Id == id);
            }
        }

        public static class AnoAgricolaCache
        {
            private static List<AnoAgricolaDTO> anos;

            public static AnoAgricolaDTO Consulta(int? id)
            {
                // This cache has no list property, so the first Consulta does the load.
                anos ??= Carga.Lista<AnoAgricolaDTO>("Cadastros/AnosAgricolas");
                return anos.FirstOrDefault(a => a.Id == id);
            }
        }

        public static class ParametroDeSistemaCache
        {
            private static Dictionary<string, string> parametros;

            /// <summary>The parameter's value as a number; 0 when it is missing or not a number.</summary>
            public static int ValorDeParametroAsInt(string nome)
            {
                // A null answer becomes an empty dictionary, which is stored, so the server is not
                // asked again. Example: "15" gives 15, while "abc" or a missing name gives 0.
                parametros ??= RestClient.Get<Dictionary<string, string>>("Cadastros/ParametrosDeSistema") ?? new Dictionary<string, string>();
                return parametros.TryGetValue(nome, out var valor) && int.TryParse(valor, out var numero) ? numero : 0;
            }
        }
    }

    /// <summary>
    /// Turns a null server answer into an empty list. Because the caches store whatever comes back,
    /// an empty answer is kept and never fetched again.
    /// </summary>
    internal static class Carga
    {
        /// <summary>A list from the server; empty when the server has none.</summary>
        public static List<T> Lista<T>(string url)
        {
            return RestClient.Get<List<T>>(url) ?? new List<T>();
        }
    }
}
