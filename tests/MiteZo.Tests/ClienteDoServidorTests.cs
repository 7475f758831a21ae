/*
 * Runs the REST client, the caches and the login session against the live server. A 404 gives null
 * and a refusal throws with the server's text. Dates and free text travel as path segments. The
 * caches resolve seeded clients, employees and parameters. A preference set through Login can be
 * read back from the server session.
 */
using System;
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.classes;
using WebserviceClients.Rest;
using Xunit;

namespace MiteZo.Tests
{
    [Collection("Servidor")]
    public class ClienteDoServidorTests
    {
        [Fact]
        public void RestClientDevolveNuloNo404ELancaAMensagemDaRecusa()
        {
            // No sheet 987654 exists, so the GET answers 404 and Get returns null instead of
            // throwing.
            Assert.Null(RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha/", 987654));
            // Saving an unknown pallet is refused, and Post raises a plain Exception that carries
            // the server's message.
            var erro = Assert.Throws<Exception>(() => RestClient.Post<IdentificadorDTO>("PackingAPI/RegistroDaProducao/SalvaPalletDaProducao", new PalletDaProducaoPackingDTO { Id = 987654 }));
            Assert.False(string.IsNullOrWhiteSpace(erro.Message));
        }

        [Fact]
        public void RestClientPassaDataETextoComoSegmentosDoCaminho()
        {
            // The slash and spaces must survive as one path segment. The Guid keeps the
            // description unique, so the lookup below finds only this sheet.
            var descricao = "Ficha / teste " + Guid.NewGuid().ToString("N");
            RestClient.Post<IdentificadorDTO>("PackingAPI/FichaTecnica/SalvaFichaTecnica", new FichaTecnicaPackingDTO
            {
                Descricao = descricao,
                PesoLiquido = 5,
                Produto = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO { Id = 2 }
            });
            Assert.Equal(descricao, RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/FichaPelaDescricao", descricao).Descricao);
            // A DateTime and an int given after the path become two further segments.
            Assert.NotNull(RestClient.Get<RankingDasEmbaladeirasDTO>("PackingAPI/RankingDasEmbaladeiras/", new DateTime(2026, 1, 31), 1));
        }

        [Fact]
        public void CachesCarregamDoServidorENaoAchamIdDesconhecido()
        {
            Assert.Equal("Fresh Fruit Imports B.V.", Cache.ClienteFornecedorCache.Consulta(3).Nome);
            Assert.Null(Cache.ClienteFornecedorCache.Consulta(999));
            // Id 11 is an employee, so it is listed among Funcionarios but not among Clientes.
            Assert.Contains(Cache.ClienteFornecedorCache.Funcionarios, f => f.Id == 11);
            Assert.DoesNotContain(Cache.ClienteFornecedorCache.Clientes, c => c.Id == 11);
            Assert.Equal(2, Cache.ParametroDeSistemaCache.ValorDeParametroAsInt("ID_GRUPO_EMBALAGENS_PACKING"));
            // An unknown parameter reads as 0 rather than failing.
            Assert.Equal(0, Cache.ParametroDeSistemaCache.ValorDeParametroAsInt("PARAMETRO_INEXISTENTE"));
            Assert.Null(CacheLocal.Lavouras.Find(l => l.Id == 999));
        }

        [Fact]
        public void LoginLePermissoesEGuardaPreferencias()
        {
            Assert.True(Login.PodeAcessar(Constants.Funcionalidades.IncluirOrdemDeProducaopacking));
            Assert.False(Login.PodeAcessar(-1));
            Assert.Equal("padrao", Login.GetPreferencia("CHAVE_DE_TESTE", "padrao"));
            Login.SetPreferencia("CHAVE_DE_TESTE", "42");
            Assert.Equal(42, Login.GetPreferenciaAsInt("CHAVE_DE_TESTE"));
            // The session fetched from the server already holds the value, so SetPreferencia
            // reaches the server.
            Assert.Equal("42", RestClient.Get<SessaoDTO>("Login/Sessao").Preferencias["CHAVE_DE_TESTE"]);
            Assert.NotEmpty(WebserviceClients.Services.Vendas.ListaCondutores(Login.SessionId));
        }
    }
}
