/*
 * Drives the production-orders screen's view model end to end against the server, the way its
 * window would. Each test builds orders, pallets and box scans through the view model's own calls.
 * It answers each dialog through the TelaDeOrdens callbacks that the matching call opens, then
 * checks both the view model and what the server stored through RestClient. Dialogos.Responde runs
 * an action and returns the messages it showed, so confirmations and refusals are asserted as
 * lists of texts. Each test dates its orders in months no other test uses, so a month node holds
 * only that test's orders even though all tests share one server and its data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using GRBase;
using MiteZo.ViewModels;
using WebserviceClients.Rest;
using Xunit;
using VM = MiteZo.ViewModels.OrdensDeProducaoPackingViewModel;

namespace MiteZo.Tests
{
    /// <summary>
    /// Joins the Servidor collection, so xUnit runs these tests one at a time and hands them the
    /// single Servidor fixture. The box-id arithmetic in the label tests depends on no other test
    /// reserving ids in between.
    /// </summary>
    [Collection("Servidor")]
    public class OrdensDeProducaoTests
    {
        /// <summary>
        /// Created once per run, on first use. It saves a technical sheet with a unique description
        /// (net weight 4.5, two items), then reads it back by that description to learn its id.
        /// Every order and pallet dialog here uses this sheet, so its 4.5 per box and 9 of item 5
        /// per box drive the expected volumes and package counts.
        /// </summary>
        private static readonly Lazy<FichaTecnicaPackingDTO> ficha = new Lazy<FichaTecnicaPackingDTO>(() =>
        {
            var descricao = "Vitória 4,5 kg " + Guid.NewGuid().ToString("N");
            RestClient.Post<IdentificadorDTO>("PackingAPI/FichaTecnica/SalvaFichaTecnica", new FichaTecnicaPackingDTO
            {
                Descricao = descricao,
                PesoLiquido = 4.5m,
                Produto = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO { Id = 2 },
                Itens = new List<FichaTecnicaPackingDTO.ItemDTO>
                {
                    new FichaTecnicaPackingDTO.ItemDTO { IdItemDeEstoque = 4, Quantidade = 1 },
                    new FichaTecnicaPackingDTO.ItemDTO { IdItemDeEstoque = 5, Quantidade = 9 }
                }
            });
            return RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/FichaPelaDescricao", descricao);
        });

        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with a fresh TelaDeOrdens and
        /// view model. Tests set the screen's callback before the call that opens the matching
        /// dialog.
        /// </summary>
        private readonly TelaDeOrdens tela = new TelaDeOrdens();
        private VM vm;

        public OrdensDeProducaoTests()
        {
            // Built inside Responde, so messages the view model shows while loading are captured
            // and answered.
            Dialogos.Responde(() => vm = new VM(tela));
        }

        // IncluiOrdem with the order editor answered as its window does: fields chosen, then Salvar.
        private int novaOrdem(DateTime data, int idPacking = 1)
        {
            // The editor view model starts from the order the screen passes in and gets the chosen
            // fields. SalvaOrdem's result tells IncluiOrdem whether the dialog saved. Packing
            // house 1 is the default.
            tela.AoEditarOrdem = o => new OrdemDeProducaoPackingViewModel(null, o)
            {
                Data = data, IdPackingHouse = idPacking, IdCliente = 1, IdProduto = 2, IdLavouraDeOrigem = 1,
                IdFichaTecnica1 = ficha.Value.Id, IdLocalDeArmazenagemEmbalagens = 1
            }.SalvaOrdem();
            // No message may appear. Afterwards vm.Ordem is the newly included order, whose id is
            // returned.
            Assert.Empty(Dialogos.Responde(vm.IncluiOrdem));
            return vm.Ordem.Id;
        }

        /// <summary>
        /// Saves an active packing machine in packing house 1 under a random 8-hex-digit name, then
        /// finds it by that name in the full list. Single fails unless the name appears exactly
        /// once.
        /// </summary>
        private static EmbaladeiraDTO novaEmbaladeira()
        {
            var nome = "Emb " + Guid.NewGuid().ToString("N").Substring(0, 8);
            RestClient.Post("PackingAPI/Embaladeiras/SalvaEmbaladeira", new EmbaladeiraDTO { Nome = nome, IsAtivo = true, IdPackingHouse = 1 });
            return RestClient.Get<List<EmbaladeiraDTO>>("PackingAPI/Embaladeiras/ListaEmbaladeiras").Single(e => e.Nome == nome);
        }

        /// <summary>
        /// Every pallet row of every group except the TOTAL rows, each of which is its group's last
        /// row.
        /// </summary>
        private IEnumerable<VM.PalletProduzidoVM> pallets() => vm.GruposDePalletsProduzidosVM.SelectMany(g => g.Pallets).Where(p => !p.IsTotal);

        // CriaPallets with the pallets dialog answered as its window does.
        private List<VM.PalletProduzidoVM> criaPallets(int numero, bool salva = true)
        {
            // Salva runs before the && in either case, and only the returned flag changes. With
            // salva false, the test can check that the screen adds nothing when the dialog answers
            // no.
            tela.AoCriarPallets = p => new CriacaoDePalletsViewModel(new ViewServices(), p) { IdFichaTecnica = ficha.Value.Id, NumeroDePallets = numero }.Salva() && salva;
            var antes = pallets().ToList();
            Assert.Empty(Dialogos.Responde(vm.CriaPallets));
            // New rows are those absent from the snapshot taken before, compared by the rows'
            // default equality.
            return pallets().Except(antes).ToList();
        }

        // CapturaCodigosDasCaixas with the scanning window reading the labels of new box ids.
        private void bipa(VM.PalletProduzidoVM pallet, int idEmbaladeira, int caixas)
        {
            // Capturing needs exactly one selected pallet, so this one is selected for the call
            // and deselected after it. Callers that need it selected again must set that
            // themselves.
            pallet.IsSelecionado = true;
            tela.AoCapturarCaixas = p =>
            {
                var bipagem = new BipagemDeCaixasViewModel(p);
                // The server reserves caixas new box ids, and each is added as a box from the
                // given packing machine. For example, caixas 3 adds three boxes, which at 4.5 per
                // box gives the pallet a volume of 13.5.
                RestClient.Get<List<int>>("PackingAPI/RegistroDaProducao/GeraIdsDeNovasCaixas", caixas).ForEach(id => bipagem.AdicionaCaixa(idEmbaladeira, id));
                return bipagem.Salva();
            };
            Assert.Empty(Dialogos.Responde(vm.CapturaCodigosDasCaixas));
            pallet.IsSelecionado = false;
        }

        // Whether the pallet group's TOTAL row tells the screen of a change while the action runs.
        private static bool totalAvisado(VM.PalletProduzidoVM pallet, Action acao)
        {
            var avisado = false;
            // Watches the group's last row, its TOTAL row; any PropertyChanged it raises during
            // the action counts.
            pallet.Grupo.Pallets.Last().PropertyChanged += (s, e) => avisado = true;
            acao();
            return avisado;
        }

        /// <summary>
        /// Yields null for a deleted order, as ExcluiOrdemConfirmada checks.
        /// </summary>
        private static OrdemDeProducaoPackingDTO ordemNoServidor(int id) => RestClient.Get<OrdemDeProducaoPackingDTO>("PackingAPI/OrdemDeProducao", id);

        [Fact]
        public void NavegaPelasOrdensPorPackingHouseAnoEMes()
        {
            // Packing house 2 keeps these orders apart from the other tests' orders, which all use
            // house 1.
            var marco = novaOrdem(new DateTime(2031, 3, 10), 2);
            var abril = novaOrdem(new DateTime(2031, 4, 10), 2);
            // The view model is rebuilt, so its tree is loaded from the server with both orders.
            Dialogos.Responde(() => vm = new VM(tela));
            // Root nodes carry the packing house id in Dados, year nodes carry the year, and month
            // nodes show MM/yyyy text.
            var packing = vm.Nodes.Single(n => (int)n.Dados == 2);
            var ano = packing.Nodes.Single(n => (int)n.Dados == 2031);
            var mes = ano.Nodes.Single(n => n.Texto == "03/2031");
            // Selects a node and returns the ids of the orders the list then shows.
            List<int> lista(Presentation.Infra.Tree.TreeItem node)
            {
                Assert.Empty(Dialogos.Responde(() => vm.NodeSelecionado = node));
                return vm.Ordens.Select(o => o.Id.Value).ToList();
            }

            // A packing or year node lists the orders of all its months, while a month node lists
            // only its own. Selecting null empties the list and collapses it.
            Assert.Contains(marco, lista(packing));
            Assert.Contains(abril, lista(ano));
            Assert.Equal(nameof(System.Windows.Visibility.Visible), vm.VisibilidadeListaDeOrdens);
            Assert.Contains(marco, lista(mes));
            Assert.DoesNotContain(abril, vm.Ordens.Select(o => o.Id.Value));
            Assert.Empty(lista(null));
            Assert.Equal(nameof(System.Windows.Visibility.Collapsed), vm.VisibilidadeListaDeOrdens);
        }

        [Fact]
        public void IncluiOrdemEAbreONoDoMesComEla()
        {
            var id = novaOrdem(new DateTime(2032, 5, 20));

            // Including an order opens its month node, expands the year and packing ancestors,
            // selects the new order and loads its header.
            Assert.Equal("05/2032", vm.NodeSelecionado.Texto);
            Assert.True(vm.NodeSelecionado.Parent.IsExpanded && vm.NodeSelecionado.Parent.Parent.IsExpanded);
            Assert.Equal(id, vm.OrdemSelecionada.Id);
            Assert.Equal("Frutas do Vale Comércio Ltda", vm.CabecalhoVM.Cliente);
            var gravada = ordemNoServidor(id);
            Assert.Equal(new DateTime(2032, 5, 20), gravada.DataDeLancamento);
            Assert.Equal(ficha.Value.Id, gravada.IdFichaTecnica1);
        }

        [Fact]
        public void AbreOsDetalhesDaOrdemSelecionada()
        {
            var embaladeira = novaEmbaladeira();
            var id = novaOrdem(new DateTime(2032, 6, 1));
            // Raw-material entry posted straight to the server; 4 containers of 250 make the 1000
            // checked below.
            RestClient.Post("PackingAPI/EntradaDeMateriaPrima/SalvaEntrada", new EntradaDeMateriaPrimaPackingDTO { IdOrdemDeProducao = id, NumeroDeContentores = 4, PesoMedioPorContentor = 250, PesoLiquidoTotal = 1000 });
            bipa(criaPallets(1).Single(), embaladeira.Id, 4);

            // A second screen and view model load everything from the server, so the asserts check
            // stored data rather than the first view model's state.
            var outraTela = new TelaDeOrdens();
            VM outra = null;
            Assert.Empty(Dialogos.Responde(() =>
            {
                outra = new VM(outraTela);
                // Packing 1, year 2032, then the month node whose Dados is 6. Selecting the one
                // order opens its details.
                outra.NodeSelecionado = outra.Nodes.Single(n => (int)n.Dados == 1).Nodes.Single(n => (int)n.Dados == 2032).Nodes.Single(n => (int)n.Dados == 6);
                outra.OrdensSelecionadas = outra.Ordens.Where(o => o.Id == id).ToList();
            }));

            Assert.Equal(nameof(System.Windows.Visibility.Visible), outra.VisibilidadeDetalhes);
            Assert.Equal(id, outra.CabecalhoVM.Id);
            Assert.Equal(new[] { 4, 5 }, outra.FichaTecnica1VM.Select(i => i.Id));
            Assert.True(outra.IsFichaTecnica1Visivel && !outra.IsFichaTecnica2Visivel);
            Assert.Equal(1000, outra.EntradasDeMateriaPrimaVM.Single().PesoLiquidoTotal);
            Assert.Equal(1000m, outra.TotalizacoesDeMateriaPrimaVM.Single().Totalizacao);
            var grupo = outra.GruposDePalletsProduzidosVM.Single();
            Assert.Equal(ficha.Value.Descricao, grupo.Titulo);
            // The pallet row and the TOTAL row both count 4 boxes. Volume is 4 × 4.5 = 18, and
            // item 5 leaves 4 × 9 = 36 packages.
            Assert.Equal(new[] { 4, 4 }, grupo.Pallets.Select(p => p.Caixas));
            Assert.Equal(18m, grupo.Pallets.Last().Volume);
            Assert.Contains(outra.EmbaladeirasColuna1VM.Concat(outra.EmbaladeirasColuna2VM), e => e.Id == embaladeira.Id);
            Assert.Equal(18m, outra.ProducaoDasEmbaladeirasVM.Single(p => p.Id == embaladeira.Id).QuantidadeDaProducao);
            Assert.Equal(36m, outra.MovimentosDeEmbalagensVM.Single(m => m.IdEmbalagem == 5).QuantidadeSaida);
        }

        [Fact]
        public void OrdemExcluidaPorOutroUsuarioNaoAbre()
        {
            var id = novaOrdem(new DateTime(2034, 3, 1));
            var linha = vm.OrdemSelecionada;
            // Deleted through the API behind the screen, so the selected row is stale.
            RestClient.Post("PackingAPI/ExcluiOrdensDeProducao", new int?[] { id });

            // Opening the stale row shows one message, clears Ordem and hides the details.
            Assert.Equal(new[] { "Ordem não encontrada!" }, Dialogos.Responde(() => vm.OrdensSelecionadas = new List<VM.OrdemDeProducaoVM> { linha }));
            Assert.Null(vm.Ordem);
            Assert.Equal(nameof(System.Windows.Visibility.Collapsed), vm.VisibilidadeDetalhes);
        }

        [Fact]
        public void AlteraOrdemERelocalizaNaArvore()
        {
            var id = novaOrdem(new DateTime(2033, 1, 15));
            // Each edit sets one field on an editor built from the current order. The later header
            // check shows that the date edit keeps the client chosen here.
            tela.AoEditarOrdem = o => new OrdemDeProducaoPackingViewModel(null, o) { IdCliente = 3 }.SalvaOrdem();
            Assert.Empty(Dialogos.Responde(vm.AlteraOrdem));
            Assert.Equal("Fresh Fruit Imports B.V.", vm.Ordens.Single(o => o.Id == id).Cliente);

            // Moving the date into February moves the order to that month's node, which ends up
            // expanded and selected.
            tela.AoEditarOrdem = o => new OrdemDeProducaoPackingViewModel(null, o) { Data = new DateTime(2033, 2, 15) }.SalvaOrdem();
            Assert.Empty(Dialogos.Responde(vm.AlteraOrdem));

            Assert.Equal("02/2033", vm.NodeSelecionado.Texto);
            Assert.True(vm.NodeSelecionado.Parent.IsExpanded && vm.NodeSelecionado.Parent.Parent.IsExpanded);
            Assert.Equal(id, vm.OrdemSelecionada.Id);
            Assert.Equal("Fresh Fruit Imports B.V.", vm.CabecalhoVM.Cliente);
            Assert.Equal(new DateTime(2033, 2, 15), ordemNoServidor(id).DataDeLancamento);
        }

        [Fact]
        public void ExcluiOrdemConfirmada()
        {
            var id = novaOrdem(new DateTime(2033, 3, 1));

            // Yes answers the confirmation, which is the only message shown.
            Assert.Equal(new[] { "Confirma a exclusão?" }, Dialogos.Responde(vm.ExcluiOrdens, DialogResult.Yes));

            Assert.DoesNotContain(vm.Ordens, o => o.Id == id);
            Assert.Null(ordemNoServidor(id));
        }

        [Fact]
        public void IncluiERemoveEntradaDeMateriaPrima()
        {
            var id = novaOrdem(new DateTime(2033, 4, 1));
            // 10 containers at 25.5 give a total weight of 255.
            tela.AoEditarEntrada = e => new EntradaDeMateriaPrimaViewModel(e) { NumeroDeContentores = 10, PesoMedioPorContentor = 25.5m }.Salva();

            Assert.Empty(Dialogos.Responde(vm.IncluiEntradaDeMateriaPrima));
            var entrada = vm.EntradasDeMateriaPrimaVM.Single();
            Assert.Equal(255, entrada.PesoLiquidoTotal);
            Assert.Equal("Fazenda Boa Vista - Talhão 01 - Vitória", entrada.Origem);
            Assert.Equal(255m, vm.TotalizacoesDeMateriaPrimaVM.Single().EntradasTotais);

            // Removal asks for confirmation, and Responde's default answer confirms it, since the
            // entry is gone afterwards.
            Assert.Equal(new[] { "Confirma a exclusão?" }, Dialogos.Responde(() => vm.RemoveEntradaDeMateriaPrima(entrada)));
            Assert.Empty(vm.EntradasDeMateriaPrimaVM);
            Assert.Equal(0m, vm.TotalizacoesDeMateriaPrimaVM.Single().EntradasTotais);
            Assert.Empty(ordemNoServidor(id).EntradasDeMateriaPrima);
        }

        [Fact]
        public void EditaDescartes()
        {
            var id = novaOrdem(new DateTime(2033, 5, 1));
            tela.AoEditarDescartes = d => new DescartesPackingViewModel(d) { DescartePreLimpeza = 10, DescarteDeColheita = 20, DescarteDeEmbalamento = 30 }.Salva();
            Assert.Empty(Dialogos.Responde(vm.EditaDescartes));
            decimal? anterior = null;
            // The second editor records the value it received; 30 proves the dialog is filled with
            // the stored discards. Only the packaging discard changes.
            tela.AoEditarDescartes = d =>
            {
                anterior = d.DescarteDeEmbalamento;
                return new DescartesPackingViewModel(d) { DescarteDeEmbalamento = 40 }.Salva();
            };

            Assert.Empty(Dialogos.Responde(vm.EditaDescartes));

            Assert.Equal(30m, anterior);
            var descartes = vm.DescartesVM.Single();
            Assert.Equal(new decimal?[] { 10, 20, 40 }, new[] { descartes.DescartePreLimpeza, descartes.DescarteDeColheita, descartes.DescarteDeEmbalamento });
            // With no raw-material entries, the test pins the total at -40.
            Assert.Equal(-40m, vm.TotalizacoesDeMateriaPrimaVM.Single().Totalizacao);
            Assert.Equal(40m, ordemNoServidor(id).Descartes.DescarteDeEmbalamento);
        }

        [Fact]
        public void EtiquetasDasEmbaladeirasTrazemIdsReservadosPeloServidor()
        {
            var embaladeira = novaEmbaladeira();
            novaOrdem(new DateTime(2033, 6, 1));
            var linha = vm.EmbaladeirasColuna1VM.Concat(vm.EmbaladeirasColuna2VM).Single(e => e.Id == embaladeira.Id);
            // Selecting the row puts it in EmbaladeirasSelecionadas, which the label print reads.
            linha.IsSelecionado = true;
            Assert.Same(linha, vm.EmbaladeirasSelecionadas.Single());

            // Two labels per packing machine, an even number.
            tela.AoEditarNumero = (numero, titulo) => 2;
            var texto = Pdf.Gerado(vm.ImprimeEtiquetasDasEmbaladeiras);

            // The next box id the server hands out follows the two it reserved for the labels.
            var proximo = RestClient.Get<List<int>>("PackingAPI/RegistroDaProducao/GeraIdsDeNovasCaixas", 1).Single();
            // Each label reads machine id and box id, both padded to three digits. For machine 7,
            // if the next id is 43, the reserved ids were 41 and 42, giving 007-041 and 007-042.
            Assert.Contains($"{embaladeira.Id:000}-{proximo - 2:000}", texto);
            Assert.Contains($"{embaladeira.Id:000}-{proximo - 1:000}", texto);
            Assert.Contains(embaladeira.Nome, texto);
        }

        [Fact]
        public void CriaPalletsSoQuandoODialogoConfirma()
        {
            var id = novaOrdem(new DateTime(2033, 7, 1));

            // A refused dialog adds no pallets. The confirmed one adds three, saved in the same
            // order with the same numbers (text on screen, a number on the server).
            Assert.Empty(criaPallets(2, salva: false));
            var novos = criaPallets(3);

            Assert.Equal(3, novos.Count);
            var grupo = vm.GruposDePalletsProduzidosVM.Single();
            Assert.Equal(ficha.Value.Descricao, grupo.Titulo);
            Assert.True(grupo.Pallets.Last().IsTotal);
            var gravados = RestClient.Get<List<PalletDaProducaoPackingDTO>>("PackingAPI/RegistroDaProducao", id);
            Assert.Equal(novos.Select(p => p.Pallet.Id), gravados.Select(p => p.Id));
            Assert.Equal(novos.Select(p => p.NumeroDoPallet), gravados.Select(p => p.NumeroDoPallet.ToString()));
            Assert.All(gravados, p => Assert.Equal("Vitória", p.Variedade));
        }

        [Fact]
        public void CapturaCodigosDasCaixasNoPallet()
        {
            var embaladeira = novaEmbaladeira();
            novaOrdem(new DateTime(2033, 8, 1));
            var pallet = criaPallets(1).Single();

            // Capturing must also notify the TOTAL row, so the screen refreshes the group's sum.
            Assert.True(totalAvisado(pallet, () => bipa(pallet, embaladeira.Id, 3)));

            Assert.Equal(3, pallet.Caixas);
            Assert.Equal(13.5m, pallet.Volume);
            Assert.Equal(3, pallet.Grupo.Pallets.Last().Caixas);
            var gravado = RestClient.Get<PalletDaProducaoPackingDTO>("PackingAPI/RegistroDaProducao/ConsultaPalletDaProducao", pallet.Pallet.Id);
            Assert.Equal(3, gravado.CaixasDetalhadas.Count(c => c.IdEmbaladeira == embaladeira.Id));
        }

        [Fact]
        public void RemoveCaixasDosPalletsSelecionados()
        {
            var embaladeira = novaEmbaladeira();
            novaOrdem(new DateTime(2033, 9, 1));
            var pallet = criaPallets(1).Single();
            bipa(pallet, embaladeira.Id, 4);
            // Selected again because bipa clears the selection.
            pallet.IsSelecionado = true;

            List<string> mensagens = null;
            // The default answer confirms removal. The pallet and the total both drop to zero
            // boxes, on screen and on the server.
            Assert.True(totalAvisado(pallet, () => mensagens = Dialogos.Responde(vm.RemoveCaixasDosPallets)));
            Assert.Equal(new[] { "Confirma a remoção das caixas dos pallets selecionados?" }, mensagens);

            Assert.Equal(0, pallet.Caixas);
            Assert.Equal(0, pallet.Grupo.Pallets.Last().Caixas);
            Assert.Empty(RestClient.Get<PalletDaProducaoPackingDTO>("PackingAPI/RegistroDaProducao/ConsultaPalletDaProducao", pallet.Pallet.Id).CaixasDetalhadas);
        }

        [Fact]
        public void ExcluiPalletsSelecionadosEOTotalAcompanha()
        {
            var embaladeira = novaEmbaladeira();
            var id = novaOrdem(new DateTime(2033, 10, 1));
            var novos = criaPallets(2);
            bipa(novos[0], embaladeira.Id, 2);
            novos[0].IsSelecionado = true;

            List<string> mensagens = null;
            // The remaining pallet's TOTAL row is watched. Deleting the 2-box pallet brings the
            // total to 0, because the pallet left has no boxes.
            Assert.True(totalAvisado(novos[1], () => mensagens = Dialogos.Responde(vm.ExcluiPallets)));
            Assert.Equal(new[] { "Confirma a exclusão dos pallets selecionados?" }, mensagens);

            Assert.Equal(new[] { novos[1] }, pallets());
            Assert.Equal(0, novos[1].Grupo.Pallets.Last().Caixas);
            Assert.Equal(new[] { novos[1].Pallet.Id }, RestClient.Get<List<PalletDaProducaoPackingDTO>>("PackingAPI/RegistroDaProducao", id).Select(p => p.Id));
        }

        [Fact]
        public void EtiquetasDosPalletsSelecionados()
        {
            var embaladeira = novaEmbaladeira();
            var id = novaOrdem(new DateTime(2033, 11, 1));
            // The second of two new pallets, which then gets 2 boxes.
            var pallet = criaPallets(2)[1];
            bipa(pallet, embaladeira.Id, 2);

            pallet.IsSelecionado = true;
            var texto = Pdf.Gerado(vm.ImprimeEtiquetasDosPallets);

            // Commas become periods, so the weight reads 4.5KG whatever decimal separator the PDF
            // used. Each shown string is one line.
            var linhas = texto.Replace(',', '.').Split('\n');
            // The pallet code is PVS plus the number padded to five digits; number 12 gives
            // PVS00012.
            Assert.Contains($"PVS{int.Parse(pallet.NumeroDoPallet):D5}", linhas);
            // The four lines after PACK: box count 2, the variety, the 4.5 kg weight, then one
            // more expected field.
            Assert.Equal(new[] { "2", "Vitória", "4.5KG", "Preta" }, linhas.SkipWhile(l => l != "PACK").Skip(1).Take(4));
        }

        [Fact]
        public void OperacoesSemASelecaoPedidaSaoRecusadas()
        {
            // With nothing selected, each call shows one refusal in call order, and the expected
            // list matches call by call.
            var semSelecao = Dialogos.Responde(() =>
            {
                vm.AlteraOrdem();
                vm.ExcluiOrdens();
                vm.CriaPallets();
                vm.RemoveCaixasDosPallets();
                vm.ExcluiPallets();
                vm.ImprimeEtiquetasDosPallets();
                vm.CapturaCodigosDasCaixas();
            });
            var palletNenhum = "Selecione pelo menos um pallet para realizar a operação!";
            Assert.Equal(new[] { "Nenhuma ordem selecionada!", "Nenhuma ordem selecionada!", "Para esta operação selecione uma ordem!",
                palletNenhum, palletNenhum, palletNenhum, "Para esta operação selecione um pallet!" }, semSelecao);

            novaOrdem(new DateTime(2033, 12, 1));
            criaPallets(2).ForEach(p => p.IsSelecionado = true);
            tela.AoEditarNumero = (numero, titulo) => 2;
            // Two selected pallets make capture refuse. With no packing machine selected, the
            // machine-label print refuses even with a number given.
            Assert.Equal(new[] { "Para esta operação selecione apenas um pallet!", "Selecione ao menos uma embaladeira" },
                Dialogos.Responde(() => { vm.CapturaCodigosDasCaixas(); vm.ImprimeEtiquetasDasEmbaladeiras(); }));

            novaOrdem(new DateTime(2033, 12, 2));
            // Selecting every listed order (at least the two just added) leaves no single Ordem,
            // so altering refuses.
            Dialogos.Responde(() => vm.OrdensSelecionadas = vm.Ordens.ToList());
            Assert.Null(vm.Ordem);
            Assert.Equal(new[] { "Para esta operação selecione apenas uma ordem!" }, Dialogos.Responde(vm.AlteraOrdem));
        }

        [Fact]
        public void EtiquetasDasEmbaladeirasSoEmNumeroPar()
        {
            var embaladeira = novaEmbaladeira();
            novaOrdem(new DateTime(2034, 1, 1));
            vm.EmbaladeirasColuna1VM.Concat(vm.EmbaladeirasColuna2VM).Single(e => e.Id == embaladeira.Id).IsSelecionado = true;
            // Reserves one id to learn where the server's counter stands.
            var antes = RestClient.Get<List<int>>("PackingAPI/RegistroDaProducao/GeraIdsDeNovasCaixas", 1).Single();

            // Cancelling (null) and zero return with no message, while 3 is odd and is refused
            // with one.
            foreach (var resposta in new int?[] { null, 0, 3 })
            {
                tela.AoEditarNumero = (numero, titulo) => resposta;
                Assert.Equal(resposta == 3 ? new[] { "Informe um número PAR de etiquetas por embaladeira." } : new string[0],
                    Dialogos.Responde(vm.ImprimeEtiquetasDasEmbaladeiras));
            }

            // Only the two single reservations moved the counter: if antes is 50 the next is 51,
            // so no attempt reserved label ids.
            Assert.Equal(antes + 1, RestClient.Get<List<int>>("PackingAPI/RegistroDaProducao/GeraIdsDeNovasCaixas", 1).Single());
        }

        [Fact]
        public void ExclusaoRecusadaNaoTiraNada()
        {
            var id = novaOrdem(new DateTime(2034, 2, 1));
            var pallet = criaPallets(1).Single();
            // Answering No refuses the deletion. The only message is the confirmation, and the
            // order stays on screen and on the server.
            Assert.Single(Dialogos.Responde(vm.ExcluiOrdens, DialogResult.No));
            Assert.Contains(vm.Ordens, o => o.Id == id);
            Assert.NotNull(ordemNoServidor(id));

            // Creates a shipment and attaches the pallet to it through the API, so the pallet
            // counts as shipped.
            var expedicao = RestClient.Post<IdentificadorDTO>("PackingAPI/Expedicoes/SalvaExpedicao", new ExpedicaoPackingDTO { IdOrdemDeProducao = id, IdPackingHouseDeOrigem = 1 });
            var gravado = RestClient.Get<PalletDaProducaoPackingDTO>("PackingAPI/RegistroDaProducao/ConsultaPalletDaProducao", pallet.Pallet.Id);
            gravado.IdExpedicao = expedicao.Id;
            RestClient.Post<List<IdentificadorDTO>>("PackingAPI/RegistroDaProducao/SalvaPalletsDaProducao", new List<PalletDaProducaoPackingDTO> { gravado });
            pallet.IsSelecionado = true;

            // Two messages come back: the confirmation first, then a refusal saying the pallet was
            // already shipped. The pallet stays on screen and on the server.
            var mensagens = Dialogos.Responde(vm.ExcluiPallets);

            Assert.Equal(2, mensagens.Count);
            Assert.Contains("já foi expedido", mensagens[1]);
            Assert.Contains(pallet, pallets());
            Assert.Single(RestClient.Get<List<PalletDaProducaoPackingDTO>>("PackingAPI/RegistroDaProducao", id));
        }
    }
}
