// Stand-in for the program's server: an ASP.NET Core minimal API serving every URL the module's
// screens call (PackingAPI/..., PlanejamentoAgricolaAPI/..., the master data, the session and the
// invoices), with its data in memory (Dados.cs). JSON goes both ways through Newtonsoft's default
// settings, as the client sends and reads it. Start: dotnet PackingApi.dll --urls http://127.0.0.1:5080
using DataTransfer.DTO;
using Newtonsoft.Json;
using PackingApi;

var app = WebApplication.Create(args);
if (app.Configuration["urls"] == null)
{
    app.Urls.Add("http://127.0.0.1:5080");
}
var dados = Dados.Carrega(Path.Combine(AppContext.BaseDirectory, "seed.json"));

// One request at a time over the shared data; a refusal (any exception) answers 400 with its message.
var trava = new SemaphoreSlim(1);
app.Use(async (contexto, proximo) =>
{
    await trava.WaitAsync();
    try
    {
        await proximo();
    }
    catch (Exception e)
    {
        contexto.Response.StatusCode = 400;
        await contexto.Response.WriteAsync(e.Message);
    }
    finally
    {
        trava.Release();
    }
});

// null answers 404, which the client reads as "none".
IResult json(object valor) => valor == null ? Results.NotFound() : Results.Content(JsonConvert.SerializeObject(valor), "application/json");

void post<T>(IEndpointRouteBuilder rotas, string rota, Func<T, object> acao) => rotas.MapPost(rota, async (HttpRequest requisicao) =>
{
    var resposta = acao(JsonConvert.DeserializeObject<T>(await new StreamReader(requisicao.Body).ReadToEndAsync()));
    return resposta == null ? Results.Ok() : json(resposta);
});

void executa<T>(IEndpointRouteBuilder rotas, string rota, Action<T> acao) => post<T>(rotas, rota, corpo =>
{
    acao(corpo);
    return null;
});

// Master data, session and sales
foreach (var propriedade in typeof(Cadastros).GetProperties())
{
    app.MapGet("Cadastros/" + propriedade.Name, () => json(propriedade.GetValue(dados.Cadastros)));
}
app.MapGet("PackingHouses/ListaPackingHouses", () => json(dados.PackingHouses));
app.MapGet("Login/Sessao", () => json(new SessaoDTO { SessionId = dados.SessionId, Permissoes = dados.Permissoes, Preferencias = dados.Preferencias }));
executa<PreferenciaDTO>(app, "Login/Preferencia", p => dados.Preferencias[p.Chave] = p.Valor);
app.MapGet("Vendas/Condutores/{sessionId}", (string sessionId) => sessionId == dados.SessionId ? json(dados.Condutores) : throw new Exception("Sessão inválida!"));
post<NotaFiscalDeSaidaDTO>(app, "NotasFiscaisDeSaida/SalvaNotaFiscalDeSaida", dados.SalvaNotaFiscal);
app.MapGet("PlanejamentoAgricolaAPI/LavourasAColherDaCultura/{idCultura}", (int idCultura) => json(dados.LavourasAColher(idCultura)));

var api = app.MapGroup("PackingAPI");

// Packing houses
api.MapGet("PackingHouses", () => json(dados.PackingHouses));
api.MapGet("PackingHouse/{id}", (int id) => json(dados.PackingHouses.FirstOrDefault(p => p.Id == id)));

// Orders
api.MapGet("OrdensDeProducao/ListaArvore", () => json(dados.Arvore()));
api.MapGet("OrdensDeProducao/Lista/{idPacking}/{ano:int?}/{mes:int?}", (int idPacking, int? ano, int? mes) => json(dados.Lista(idPacking, ano, mes)));
api.MapGet("OrdemDeProducao/{id}", (int id) => json(dados.Ordem(id)));
post<OrdemDeProducaoPackingDTO>(api, "OrdensDeProducao/SalvaOrdemDeProducao", dados.SalvaOrdem);
executa<int?[]>(api, "ExcluiOrdensDeProducao", dados.ExcluiOrdens);

// Raw material and discards
executa<EntradaDeMateriaPrimaPackingDTO>(api, "EntradaDeMateriaPrima/SalvaEntrada", dados.SalvaEntrada);
executa<int>(api, "EntradaDeMateriaPrima/ExcluiEntrada", dados.ExcluiEntrada);
api.MapGet("Descartes/{idOrdem}", (int idOrdem) => json(dados.Descarte(idOrdem)));
executa<DescarteDeMateriaPrimaPackingDTO>(api, "Descartes/SalvaDescartes", dados.SalvaDescarte);

// Pallets and boxes
api.MapGet("RegistroDaProducao/{idOrdem}", (int idOrdem) => json(dados.Pallets(idOrdem)));
post<List<PalletDaProducaoPackingDTO>>(api, "RegistroDaProducao/SalvaPalletsDaProducao", dados.SalvaPallets);
post<PalletDaProducaoPackingDTO>(api, "RegistroDaProducao/SalvaPalletDaProducao", dados.SalvaPallet);
api.MapGet("RegistroDaProducao/ConsultaPalletDaProducao/{id}", (int id) => json(dados.Pallet(id)));
executa<List<int>>(api, "RegistroDaProducao/RemoveCaixas", dados.RemoveCaixas);
executa<List<PalletDaProducaoPackingDTO>>(api, "RegistroDaProducao/DeletaPalletsDaProducao", lista => dados.DeletaPallets(lista.Select(p => p.Id)));
api.MapGet("RegistroDaProducao/GeraIdsDeNovasCaixas/{quantidade}", (int quantidade) => json(dados.GeraIdsDeNovasCaixas(quantidade)));

// Technical sheets
api.MapGet("FichasTecnicas", () => json(dados.Fichas()));
api.MapGet("FichasTecnicas/ListaFichasTecnicas", () => json(dados.Fichas()));
api.MapGet("FichasTecnicas/Ficha/{id}", (int id) => json(dados.Ficha(id)));
api.MapGet("FichaTecnica/{id}", (int id) => json(dados.Ficha(id)));
api.MapGet("FichasTecnicas/FichaPelaDescricao/{descricao}", (string descricao) => json(dados.FichaPelaDescricao(Uri.UnescapeDataString(descricao))));
api.MapGet("FichasTecnicas/FichasDaOrdem/{idOrdem}", (int idOrdem) => json(dados.FichasDaOrdem(idOrdem)));
foreach (var rota in new[] { "FichasTecnicas/SalvaFicha", "FichaTecnica/SalvaFichaTecnica" })
{
    post<FichaTecnicaPackingDTO>(api, rota, dados.SalvaFicha);
}
executa<int[]>(api, "FichasTecnicas/ExcluiFichas", dados.ExcluiFichas);
executa<int[]>(api, "ExcluiFichasTecnicas", dados.ExcluiFichas);

// Packers
api.MapGet("Embaladeiras/ListaEmbaladeiras", () => json(dados.Embaladeiras()));
api.MapGet("Embaladeira/{id}", (int id) => json(dados.Embaladeira(id)));
executa<EmbaladeiraDTO>(api, "Embaladeiras/SalvaEmbaladeira", dados.SalvaEmbaladeira);
executa<int[]>(api, "ExcluiEmbaladeiras", dados.ExcluiEmbaladeiras);
api.MapGet("RankingDasEmbaladeiras/{data}/{idPacking}", (DateTime data, int idPacking) => json(dados.Ranking(data, idPacking)));

// Shipments, confirmations and invoices
post<ExpedicaoPackingDTO>(api, "Expedicoes/SalvaExpedicao", dados.SalvaExpedicao);
api.MapGet("Expedicoes/NotaDeRemessa/{idExpedicao}", (int idExpedicao) => json(dados.NotaDeRemessa(idExpedicao)));
executa<List<ConfirmacaoDeEntregaPackingDTO>>(api, "Confirmacoes/SalvaConfirmacoesDeEntrega", dados.SalvaConfirmacoes);
api.MapGet("Confirmacoes/{idOrdem}", (int idOrdem) => json(dados.Confirmacoes(idOrdem)));
post<OrdemDeProducaoPackingDTO>(api, "NotasFiscaisDeSaida/SalvaNota", dados.SalvaNota);

app.Run();
