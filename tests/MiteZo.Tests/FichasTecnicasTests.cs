/*
 * Exercises the technical-sheet editors and both sheet lists, FichasTecnicasPackingViewModel and
 * CadastroDeFichasTecnicasViewModel, against the packing API. Sheets come either from gravaFicha,
 * which posts one directly, or from an editor callback built by editorPacking or editorFicha. The
 * list invokes that callback on IncluiFicha or AlteraFicha with the sheet to edit, and the
 * callback's bool result is the editor's Salva. After each action the tests re-read the list or
 * fetch the sheet over RestClient to see what was stored. Descriptions from nova are unique, so no
 * test collides with sheets already on the server.
 */
using System;
using System.Linq;
using DataTransfer.DTO;
using MiteZo.ViewModels;
using WebserviceClients.Rest;
using Xunit;

namespace MiteZo.Tests
{
    [Collection("Servidor")]
    public class FichasTecnicasTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test starts with an empty Tela and
        /// Assert.Empty(tela.Mensagens) checks only its own messages.
        /// </summary>
        private readonly Tela tela = new Tela();

        /// <summary>
        /// The "N" Guid format is 32 hex digits with no hyphens, so the text is unique, plain ASCII
        /// and passes the editors' special-character check.
        /// </summary>
        private static string nova() => "Ficha " + Guid.NewGuid().ToString("N");

        /// <summary>
        /// ExcluiFichasPorCadaLista expects null here for a deleted sheet.
        /// </summary>
        private static FichaTecnicaPackingDTO ficha(int id) => RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/Ficha", id);

        /// <summary>
        /// Posts a sheet without any editor: product 2, net weight 5, stock item 4 once and item 5
        /// twice; tests that change or delete sheets start from this.
        /// </summary>
        private static int gravaFicha(string descricao) => RestClient.Post<IdentificadorDTO>("PackingAPI/FichaTecnica/SalvaFichaTecnica", new FichaTecnicaPackingDTO
        {
            Descricao = descricao,
            PesoLiquido = 5,
            Produto = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO { Id = 2 },
            Itens = { new FichaTecnicaPackingDTO.ItemDTO { IdItemDeEstoque = 4, Quantidade = 1 }, new FichaTecnicaPackingDTO.ItemDTO { IdItemDeEstoque = 5, Quantidade = 2 } }
        }).Id;

        // As FichaTecnicaPackingView does: its view model over the sheet, the items loaded, the fields filled, Salvar.
        private Func<FichaTecnicaPackingDTO, bool> editorPacking(Action<FichaTecnicaPackingViewModel> preenche, bool isModoConsulta = false) => f =>
        {
            // The sheet's items are loaded before preenche runs, so a callback can change or
            // remove existing item lines.
            var editor = new FichaTecnicaPackingViewModel(tela, f, isModoConsulta);
            editor.CarregaItensDaFicha();
            preenche(editor);
            return editor.Salva();
        };

        // As FichaTecnicaView does.
        private Func<FichaTecnicaPackingDTO, bool> editorFicha(Action<FichaTecnicaViewModel> preenche) => f =>
        {
            // The general editor works on the same DTO type but exposes its item lines as Itens
            // rather than ItensVM.
            var editor = new FichaTecnicaViewModel(tela, f, false);
            editor.CarregaItensDaFicha();
            preenche(editor);
            return editor.Salva();
        };

        /// <summary>
        /// Builds the sheet the creation tests expect: product 2, 4.5 kg, items 4 and 5 picked from
        /// those offered, item 5 raised to 12 while item 4 keeps the quantity it was added with (1,
        /// per the later check).
        /// </summary>
        private static void preenche(FichaTecnicaPackingViewModel editor, string descricao)
        {
            editor.IdProduto = 2;
            editor.Descricao = descricao;
            editor.PesoLiquido = 4.5m;
            editor.AdicionaItens(oferecidos => oferecidos.Where(i => i.Id == 4 || i.Id == 5).ToList());
            editor.ItensVM.Single(i => i.Id == 5).Quantidade = 12;
        }

        [Fact]
        public void FichaCriadaNoEditorPackingApareceNasDuasListas()
        {
            var descricao = nova();
            var lista = new FichasTecnicasPackingViewModel(tela);
            lista.IncluiFicha(editorPacking(e => preenche(e, descricao)));

            // The new sheet is expected in the list right after IncluiFicha, without calling
            // Atualiza.
            var linha = Assert.Single(lista.FichasVM, f => f.Descricao == descricao);
            // The list shows the product's name for IdProduto 2, not its id.
            Assert.Equal("Uva Vitória embalada", linha.Produto);
            Assert.Equal(4.5m, linha.PesoLiquido);
            // Stored items sorted by stock id: item 4 at its added quantity 1 and item 5 at 12.
            Assert.Equal(new[] { (4, 1m), (5, 12m) }, ficha(linha.Id).Itens.Select(i => (i.IdItemDeEstoque, i.Quantidade)).OrderBy(i => i.Item1));
            var cadastro = new CadastroDeFichasTecnicasViewModel(tela);
            cadastro.Atualiza();
            // The other list, once refreshed, shows the same sheet with the same product name.
            Assert.Contains(cadastro.FichasVM, f => f.Id == linha.Id && f.Descricao == descricao && f.Produto == linha.Produto);
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void FichaCriadaNoEditorFichaTecnicaApareceNoCadastro()
        {
            var descricao = nova();
            var cadastro = new CadastroDeFichasTecnicasViewModel(tela);
            cadastro.IncluiFicha(editorFicha(e =>
            {
                e.IdProduto = 3;
                e.Descricao = descricao;
                e.PesoLiquido = 9;
                e.AdicionaItens(oferecidos => oferecidos.Where(i => i.Id == 6).ToList());
                // Exactly one item was picked, so Single reaches it.
                e.Itens.Single().Quantidade = 2;
            }));

            var linha = Assert.Single(cadastro.FichasVM, f => f.Descricao == descricao);
            // Product 3 is listed as "Uva Arra 15 embalada".
            Assert.Equal("Uva Arra 15 embalada", linha.Produto);
            Assert.Equal(9, ficha(linha.Id).PesoLiquido);
            Assert.Equal((6, 2m), ficha(linha.Id).Itens.Select(i => (i.IdItemDeEstoque, i.Quantidade)).Single());
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void AlteraFichaPorCadaLista()
        {
            var id = gravaFicha(nova());
            var descricao = nova();
            var lista = new FichasTecnicasPackingViewModel(tela);
            lista.Atualiza();
            lista.FichasSelecionadas = lista.FichasVM.Where(f => f.Id == id).ToList();
            // The callback edits the selected sheet: a new description, 9 kg, and item 4 from 1 to
            // 3.
            lista.AlteraFicha(editorPacking(e =>
            {
                e.Descricao = descricao;
                e.PesoLiquido = 9;
                e.ItensVM.Single(i => i.Id == 4).Quantidade = 3;
            }));
            var linha = lista.FichasVM.Single(f => f.Id == id);
            Assert.Equal(descricao, linha.Descricao);
            Assert.Equal(9m, linha.PesoLiquido);

            var cadastro = new CadastroDeFichasTecnicasViewModel(tela);
            cadastro.Atualiza();
            cadastro.FichasSelecionadas = cadastro.FichasVM.Where(f => f.Id == id).ToList();
            // The general editor then changes only the product and item 5 (2 to 7), working on the
            // sheet as the first edit left it.
            cadastro.AlteraFicha(editorFicha(e =>
            {
                e.IdProduto = 3;
                e.Itens.Single(i => i.Id == 5).Quantidade = 7;
            }));
            Assert.Equal("Uva Arra 15 embalada", cadastro.FichasVM.Single(f => f.Id == id).Produto);
            var gravada = ficha(id);
            // Items sorted by stock id give 3 and 7 and the weight is still 9, so the second save
            // kept the first edit.
            Assert.Equal(new[] { 3m, 7m }, gravada.Itens.OrderBy(i => i.IdItemDeEstoque).Select(i => i.Quantidade));
            Assert.Equal(9m, gravada.PesoLiquido);
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void RemoveLinhaDeItemDaFicha()
        {
            var id = gravaFicha(nova());
            var lista = new FichasTecnicasPackingViewModel(tela);
            lista.Atualiza();
            lista.FichasSelecionadas = lista.FichasVM.Where(f => f.Id == id).ToList();
            // Removes item 4's line; gravaFicha stored items 4 and 5, so only 5 should remain.
            lista.AlteraFicha(editorPacking(e => e.RemoveItem(e.ItensVM.Single(i => i.Id == 4))));

            Assert.Equal(new[] { 5 }, ficha(id).Itens.Select(i => i.IdItemDeEstoque));

            // FichaTecnicaView's Excluir Produto, on the selected line.
            var outra = gravaFicha(nova());
            var cadastro = new CadastroDeFichasTecnicasViewModel(tela);
            cadastro.Atualiza();
            cadastro.FichasSelecionadas = cadastro.FichasVM.Where(f => f.Id == outra).ToList();
            cadastro.AlteraFicha(editorFicha(e =>
            {
                e.RemoveItem(e.Itens.Single(i => i.Id == 5));
                // The removal is visible in the editor before Salva runs.
                Assert.Equal(new[] { 4 }, e.Itens.Select(i => i.Id));
            }));
            Assert.Equal(new[] { 4 }, ficha(outra).Itens.Select(i => i.IdItemDeEstoque));
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void ExcluiFichasPorCadaLista()
        {
            var ids = new[] { gravaFicha(nova()), gravaFicha(nova()), gravaFicha(nova()) };
            var lista = new FichasTecnicasPackingViewModel(tela);
            lista.Atualiza();
            // Two of the three new sheets are deleted in one call from the packing list.
            lista.FichasSelecionadas = lista.FichasVM.Where(f => f.Id == ids[0] || f.Id == ids[1]).ToList();
            lista.ExcluiFichas();
            Assert.DoesNotContain(lista.FichasVM, f => f.Id == ids[0] || f.Id == ids[1]);
            // Gone from the server too, not just from the grid.
            Assert.Null(ficha(ids[1]));

            var cadastro = new CadastroDeFichasTecnicasViewModel(tela);
            cadastro.Atualiza();
            cadastro.FichasSelecionadas = cadastro.FichasVM.Where(f => f.Id == ids[2]).ToList();
            cadastro.ExcluiFichas();
            Assert.DoesNotContain(cadastro.FichasVM, f => f.Id == ids[2]);
            // Three sheets deleted in two calls give two prompts, so confirmation is asked once
            // per ExcluiFichas call, not once per sheet.
            Assert.Equal(new[] { "Confirma a exclusão?", "Confirma a exclusão?" }, tela.Mensagens);
        }

        [Fact]
        public void CriaFichaPelaFichaTecnicaDaOrdem()
        {
            var descricao = nova();
            var vm = new FichaTecnicaDaOrdemViewModel(tela);
            // IncluiNovaFicha passes the sheet and a query-mode flag; the lambda forwards both
            // into the packing editor.
            vm.IncluiNovaFicha((f, isModoConsulta) => editorPacking(e => preenche(e, descricao), isModoConsulta)(f));

            // The order's sheet view takes over the new sheet and its item lines for stock items 4
            // and 5.
            Assert.Equal(descricao, vm.Ficha.Descricao);
            Assert.Equal(new[] { 4, 5 }, vm.ItensVM.Select(i => i.Item.ItemDeEstoque.Id).OrderBy(i => i));

            // Looked up by description, since the test never learns the new id.
            var gravada = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/FichaPelaDescricao", descricao);
            Assert.Equal(2, gravada.Produto.Id);
            Assert.Equal(2, gravada.Itens.Count);
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void EditoresRecusamDescricaoUsadaTextoNaoAsciiPesoEQuantidadeInvalidos()
        {
            var usada = nova();
            gravaFicha(usada);
            // An editor on an empty DTO, filled with a description gravaFicha just stored.
            var editor = new FichaTecnicaPackingViewModel(tela, new FichaTecnicaPackingDTO(), false);
            preenche(editor, usada);
            // Each refusal must fail Salva and leave the given text among the errors of that
            // property.
            void recusa(string propriedade, string erro)
            {
                Assert.False(editor.Salva());
                Assert.Contains(erro, editor.GetErrors(propriedade).Cast<string>());
            }
            recusa(nameof(editor.Descricao), "Descrição já utilizada");
            // Unused but containing "ó", so only the special-character rule refuses it.
            editor.Descricao = "Uva Vitória " + Guid.NewGuid();
            recusa(nameof(editor.Descricao), "Caracteres especiais não são permitidos");
            var descricao = nova();
            editor.Descricao = descricao;
            // Zero net weight is refused; 5 makes it valid again for the next step.
            editor.PesoLiquido = 0;
            recusa(nameof(editor.PesoLiquido), "Deve ser maior que zero");
            editor.PesoLiquido = 5;
            editor.ItensVM[0].Quantidade = 0;
            // Item errors are keyed by the item's property name, "Quantidade", not by an editor
            // property.
            recusa(nameof(FichaTecnicaPackingViewModel.ItemVM.Quantidade), "Quantidade inválida");
            // None of the refused attempts stored a sheet under this valid description.
            Assert.Null(RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/FichaPelaDescricao", descricao));
            editor.ItensVM[0].Quantidade = 1;
            Assert.True(editor.Salva());

            // The general editor refuses the same used description but reports it as a message in
            // tela, not through GetErrors.
            Assert.False(editorFicha(e =>
            {
                e.Descricao = usada;
                e.AdicionaItens(oferecidos => oferecidos.Take(1).ToList());
            })(new FichaTecnicaPackingDTO()));
            Assert.Contains(tela.Mensagens, m => m.Contains("Descrição já utilizada"));
        }

        [Fact]
        public void FichaUsadaPorOrdemNaoEExcluida()
        {
            var id = gravaFicha(nova());
            // An order pointing at the sheet through IdFichaTecnica1 should block its deletion.
            RestClient.Post<IdentificadorDTO>("PackingAPI/OrdensDeProducao/SalvaOrdemDeProducao", new OrdemDeProducaoPackingDTO { IdPackingHouse = 2, DataDeLancamento = new DateTime(2001, 1, 15), IdFichaTecnica1 = id });
            var lista = new FichasTecnicasPackingViewModel(tela);
            lista.Atualiza();
            lista.FichasSelecionadas = lista.FichasVM.Where(f => f.Id == id).ToList();
            lista.ExcluiFichas();

            // The refusal names the order, and the sheet stays both in the grid and on the server.
            Assert.Contains(tela.Mensagens, m => m.Contains("usada pela ordem"));
            Assert.Contains(lista.FichasVM, f => f.Id == id);
            Assert.NotNull(ficha(id));
        }
    }
}
