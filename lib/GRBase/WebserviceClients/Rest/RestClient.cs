using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace WebserviceClients.Rest
{
    /// <summary>
    /// Calls the program's REST server with JSON. The server's address comes from the setting
    /// "EnderecoDoServidor" in appSettings and may be changed through EnderecoDoServidor.
    /// </summary>
    public static class RestClient
    {
        private static readonly HttpClient http = new HttpClient();

        public static string EnderecoDoServidor { get; set; } = ConfigurationManager.AppSettings["EnderecoDoServidor"];

        /// <summary>GETs url with each argument appended as a path segment; default(T) on 404 or an empty reply.</summary>
        public static T Get<T>(string url, params object[] args)
        {
            var caminho = url.TrimEnd('/') + string.Concat(args.Select(a => "/" + segmento(a)));
            return converte<T>(le(http.GetAsync(endereco(caminho)).GetAwaiter().GetResult()));
        }

        public static void Post(string url, object body)
        {
            envia(url, body);
        }

        public static T Post<T>(string url, object body)
        {
            return converte<T>(envia(url, body));
        }

        private static string envia(string url, object body)
        {
            var conteudo = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return le(http.PostAsync(endereco(url), conteudo).GetAwaiter().GetResult());
        }

        private static Uri endereco(string caminho)
        {
            return new Uri(EnderecoDoServidor.TrimEnd('/') + "/" + caminho.TrimStart('/'));
        }

        private static string segmento(object valor)
        {
            var texto = valor is DateTime data
                ? data.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : Convert.ToString(valor, CultureInfo.InvariantCulture);
            return Uri.EscapeDataString(texto ?? "");
        }

        // The reply's body, null on 404; any other failure throws with the server's message.
        private static string le(HttpResponseMessage resposta)
        {
            using (resposta)
            {
                var texto = resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (resposta.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }
                if (!resposta.IsSuccessStatusCode)
                {
                    // A message sent as a JSON string arrives quoted.
                    throw new Exception(string.IsNullOrWhiteSpace(texto)
                        ? resposta.ReasonPhrase
                        : texto.StartsWith("\"") ? JsonConvert.DeserializeObject<string>(texto) : texto);
                }
                return texto;
            }
        }

        private static T converte<T>(string texto)
        {
            return string.IsNullOrWhiteSpace(texto) ? default : JsonConvert.DeserializeObject<T>(texto);
        }
    }
}
