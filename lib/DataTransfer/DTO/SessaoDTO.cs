using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Signed-in session: its permission codes and the user's preferences.
    /// </summary>
    public class SessaoDTO
    {
        public string SessionId { get; set; }
        public List<int> Permissoes { get; set; }
        public Dictionary<string, string> Preferencias { get; set; }
    }

    public class PreferenciaDTO
    {
        public string Chave { get; set; }
        public string Valor { get; set; }
    }

    /// <summary>
    /// What the server returns on a save: the record's id and timestamp, and in Dados any extra
    /// result as text (e.g. the new pallet number, or the ids of rejected boxes separated by commas).
    /// </summary>
    public class IdentificadorDTO
    {
        public int Id { get; set; }
        public long? TimeStamp { get; set; }
        public string Dados { get; set; }
    }
}
