using DataTransfer.DTO;
using WebserviceClients.Rest;

namespace Facilities.classes
{
    /// <summary>
    /// The signed-in session: its permissions and the user's preferences, read from the server on
    /// first use. Signing in is a stand-in: the server hands out the session, with no password.
    /// </summary>
    public static class Login
    {
        private static SessaoDTO sessao;

        private static SessaoDTO Sessao => sessao ??= RestClient.Get<SessaoDTO>("Login/Sessao");

        public static string SessionId => Sessao.SessionId;

        public static bool PodeAcessar(int codigo)
        {
            return Sessao.Permissoes.Contains(codigo);
        }

        /// <summary>The saved value, or padrao when the key has none.</summary>
        public static string GetPreferencia(string chave, string padrao = null)
        {
            return Sessao.Preferencias.TryGetValue(chave, out var valor) ? valor : padrao;
        }

        /// <summary>The saved value as a number; null when missing or not a number.</summary>
        public static int? GetPreferenciaAsInt(string chave)
        {
            return int.TryParse(GetPreferencia(chave), out var valor) ? valor : null;
        }

        /// <summary>Saves the value on the server, then in the session's copy.</summary>
        public static void SetPreferencia(string chave, string valor)
        {
            RestClient.Post("Login/Preferencia", new PreferenciaDTO { Chave = chave, Valor = valor });
            Sessao.Preferencias[chave] = valor;
        }
    }
}
