using System.Collections.Generic;
using DataTransfer.DTO;
using WebserviceClients.Rest;

namespace WebserviceClients.Services
{
    /// <summary>The sales module's services.</summary>
    public static class Vendas
    {
        /// <summary>The drivers (condutores) the server knows.</summary>
        public static List<CondutorDTO> ListaCondutores(string sessionId)
        {
            return RestClient.Get<List<CondutorDTO>>("Vendas/Condutores", sessionId);
        }
    }
}
