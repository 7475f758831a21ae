/*
 * Drives the production-order view models against the live server the way a user would: the orders
 * screen, the order editor, and the dialogs for raw-material entries, discards, pallet creation
 * and box scanning. Windows are played by JanelaDaOrdem and by callbacks set on TelaDeOrdens. Each
 * callback builds the real dialog view model, fills it and returns what its save returns. Steps
 * that may raise a message box run inside Dialogos.Responde, which closes each box and returns its
 * texts, so an empty result means the step raised none. Helpers save a fresh sheet, packer and
 * order per test, named through unico so reruns don't collide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using DataTransfer.Proxy;
using GRBase;
using MiteZo.Interfaces;
using MiteZo.ViewModels;
using WebserviceClients.Rest;
using Xunit;
using Ordens = MiteZo.ViewModels.OrdensDeProducaoPackingViewModel;

namespace MiteZo.Tests
{
    [Collection("Servidor")]
    public class DialogosDaOrdemTests
    {
        /// <summary>The order editor's window as its view model sees it: the user picks from what is offered.</summary>
        class JanelaDaOrdem : IOrdemDeProducaoPackingView
        {
            /// <summary>
            /// Id of the client the user picks. When it is null or not among the clients offered,
            /// SelecionaCliente returns null and nothing is picked.
            /// </summary>
            public int? Cliente;
            /// <summary>
            /// By default the sheet window closes without saving, which is reported as false.
            /// </summary>
            public Func<FichaTecnicaPackingDTO, bool> AoEditarFicha = _ => false;

            public int? SelecionaCliente(List<ClienteFornecedorDTO> clientes) => clientes.FirstOrDefault(c => c.Id == Cliente)?.Id;
            /// <summary>
            /// Always takes field 1 when it is offered, which gives saved orders the origin Fazenda
            /// Boa Vista - Talhão 01 - Vitória.
            /// </summary>
            public LavouraProxy SelecionaLavoura(List<LavouraProxy> lavouras) => lavouras.FirstOrDefault(l => l.Id == 1);
            public bool EditaFichaTecnica(FichaTecnicaPackingDTO ficha, bool isModoConsulta) => AoEditarFicha(ficha);
        }

        /// <summary>
        /// The Guid in N format is 32 hex digits with no dashes. It makes each description or name
        /// unique across runs, so lookups by text can use Single.
        /// </summary>
        static string unico(string texto) => $"{texto} {Guid.NewGuid():N}";

        /// <summary>A sheet of 5 kg boxes of product 2 with 2 cardboard boxes (item 4) per box.</summary>
        static FichaTecnicaPackingDTO criaFicha()
        {
            // Itens = { ... } adds to the list the DTO already holds rather than assigning a new
            // one, so Itens must be non-null after construction.
            var ficha = new FichaTecnicaPackingDTO
            {
                Descricao = unico("Ficha"),
                PesoLiquido = 5,
                Produto = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO { Id = 2 },
                Itens = { new FichaTecnicaPackingDTO.ItemDTO { IdItemDeEstoque = 4, Quantidade = 2 } }
            };
            // Only the id comes back from the save. The caller keeps this same object, and its
            // Descricao later finds the sheet's pallet group.
            ficha.Id = RestClient.Post<IdentificadorDTO>("PackingAPI/FichaTecnica/SalvaFichaTecnica", ficha).Id;
            return ficha;
        }

        static int criaEmbaladeira(string nome)
        {
            // The save's answer is not read; the packer is found again by name. Single therefore
            // needs the name to be unique, which callers ensure with unico.
            RestClient.Post("PackingAPI/Embaladeiras/SalvaEmbaladeira", new EmbaladeiraDTO { Nome = nome, IsAtivo = true, IdPackingHouse = 2 });
            return RestClient.Get<List<EmbaladeiraDTO>>("PackingAPI/Embaladeiras/ListaEmbaladeiras").Single(e => e.Nome == nome).Id;
        }

        /// <summary>The blank order the orders screen hands its editor on Incluir.</summary>
        static OrdemDeProducaoPackingDTO ordemEmBranco()
        {
            OrdemDeProducaoPackingDTO nova = null;
            // The editor callback only captures the order it was handed and returns false, as a
            // cancelled editor would, so nothing is saved here.
            var tela = new TelaDeOrdens { AoEditarOrdem = o => { nova = o; return false; } };
            Dialogos.Responde(() => new Ordens(tela).IncluiOrdem());
            return nova;
        }

        /// <summary>The editor filled as a user would: packing house, client, product, field, sheet and storage place.</summary>
        static OrdemDeProducaoPackingViewModel preenche(OrdemDeProducaoPackingDTO ordem, int idFicha, JanelaDaOrdem janela = null)
        {
            // Object initializers assign in the order written, so IdProduto is set ahead of
            // IdFichaTecnica1. Choosing a product clears the sheet, so swapped, the save would be
            // refused for lack of sheet 1. Ids 2, 1 and 1 are the seeded packing house, client and
            // product named in IncluiOrdemEAchaPelaPackingHouseAnoEMes.
            var editor = new OrdemDeProducaoPackingViewModel(janela ?? new JanelaDaOrdem(), ordem)
            {
                IdPackingHouse = 2,
                IdCliente = 1,
                IdProduto = 1,
                IdFichaTecnica1 = idFicha,
                IdLocalDeArmazenagemEmbalagens = 1
            };
            // Asks the window for a field, and JanelaDaOrdem answers field 1.
            editor.SelecionaLavoura();
            return editor;
        }

        /// <summary>A saved order open on the orders screen.</summary>
        static Ordens abreOrdem(TelaDeOrdens tela, FichaTecnicaPackingDTO ficha)
        {
            var ordem = ordemEmBranco();
            Ordens ordens = null;
            Assert.Empty(Dialogos.Responde(() =>
            {
                // Saves the blank order through the editor, after which ordem.Id holds the id the
                // server gave it.
                Assert.True(preenche(ordem, ficha.Id).SalvaOrdem());
                // The orders screen gets a selection that carries only the order's id. The tests
                // then act on that selection and read ordens.Ordem.
                ordens = new Ordens(tela) { OrdensSelecionadas = new List<Ordens.OrdemDeProducaoVM> { new Ordens.OrdemDeProducaoVM(new OrdensDeProducaoPackingDTO.OrdemDTO { Id = ordem.Id }) } };
            }));
            return ordens;
        }

        /// <summary>Creates pallets for the sheet through the pallets dialog and returns their rows.</summary>
        static List<Ordens.PalletProduzidoVM> criaPallets(Ordens ordens, TelaDeOrdens tela, FichaTecnicaPackingDTO ficha, int numero)
        {
            List<FichaTecnicaPackingDTO> oferecidas = null;
            tela.AoCriarPallets = p =>
            {
                // The real pallets dialog, filled with this sheet and the count. Its Salva result
                // tells CriaPallets whether the dialog was confirmed.
                var dialogo = new CriacaoDePalletsViewModel(new ViewServices(), p) { IdFichaTecnica = ficha.Id, NumeroDePallets = numero };
                // Kept to check that the dialog offers the sheet made for this order.
                oferecidas = dialogo.Fichas;
                return dialogo.Salva();
            };
            Assert.Empty(Dialogos.Responde(ordens.CriaPallets));
            Assert.Contains(oferecidas, f => f.Id == ficha.Id);
            // Pallet rows are grouped under the sheet description. The group's total row is
            // dropped, leaving one row per pallet.
            return ordens.GruposDePalletsProduzidosVM.Single(g => g.Titulo == ficha.Descricao).Pallets.Where(p => !p.IsTotal).ToList();
        }

        [Fact]
        public void IncluiOrdemEAchaPelaPackingHouseAnoEMes()
        {
            var ficha = criaFicha();
            OrdemDeProducaoPackingDTO ordem = null;
            var tela = new TelaDeOrdens
            {
                AoEditarOrdem = o =>
                {
                    ordem = o;
                    var editor = preenche(o, ficha.Id);
                    // 10 March 2027 places the order under the node "03/2027". Two levels above
                    // that node sits the node whose Dados is packing house 2.
                    editor.Data = new DateTime(2027, 3, 10);
                    return editor.SalvaOrdem();
                }
            };
            Ordens ordens = null;

            // ordens is assigned inside the lambda so the screen that IncluiOrdem acted on can be
            // inspected afterwards.
            Assert.Empty(Dialogos.Responde(() => (ordens = new Ordens(tela)).IncluiOrdem()));

            Assert.Equal("03/2027", ordens.NodeSelecionado.Texto);
            Assert.Equal(2, (int)ordens.NodeSelecionado.Parent.Parent.Dados);
            Assert.Equal(ordem.Id, ordens.OrdemSelecionada.Id);
            Assert.Equal("Packing Santa Rita", ordens.Ordem.NomeDaPackingHouse);
            Assert.Equal("Frutas do Vale Comércio Ltda", ordens.Ordem.NomeDoCliente);
            Assert.Equal("Uva Vitória a granel", ordens.Ordem.NomeDoProduto);
            Assert.Equal("Fazenda Boa Vista - Talhão 01 - Vitória", ordens.Ordem.Origem);
            Assert.Equal(1, ordens.Ordem.IdLocalDeArmazenagemEmbalagens);
            // Sheet 1's single item is stock item 4, shown by its name.
            Assert.Equal("Caixa de papelão 5 kg", Assert.Single(ordens.FichaTecnica1VM).Produto);
        }

        [Fact]
        public void AlteraOrdemPeloEditor()
        {
            var tela = new TelaDeOrdens();
            var ordens = abreOrdem(tela, criaFicha());
            var ficha2 = criaFicha();
            int itensCarregados = 0;
            tela.AoEditarOrdem = o =>
            {
                // Built on the order handed in, so its sheet-1 items come from the saved order:
                // the one cardboard-box line of criaFicha.
                var editor = new OrdemDeProducaoPackingViewModel(new JanelaDaOrdem(), o);
                itensCarregados = editor.Itens1VM.Count;
                // Client 3 is Fresh Fruit Imports B.V., the name checked below.
                editor.IdCliente = 3;
                editor.IdFichaTecnica2 = ficha2.Id;
                return editor.SalvaOrdem();
            };

            // AlteraOrdem acts on the order selected in abreOrdem and, once the editor returns
            // true, shows its new client and second sheet.
            Assert.Empty(Dialogos.Responde(ordens.AlteraOrdem));

            Assert.Equal(1, itensCarregados);
            Assert.Equal("Fresh Fruit Imports B.V.", ordens.OrdemSelecionada.Cliente);
            Assert.Equal(ficha2.Descricao, ordens.Ordem.FichaTecnica2.Descricao);
            Assert.Single(ordens.FichaTecnica2VM);
        }

        [Fact]
        public void EscolheERemoveOImportador()
        {
            var ordem = ordemEmBranco();
            // Cliente 3 makes the window pick that client when the importer is chosen.
            var janela = new JanelaDaOrdem { Cliente = 3 };
            Assert.Empty(Dialogos.Responde(() =>
            {
                var editor = preenche(ordem, criaFicha().Id, janela);
                editor.SelecionaImportador();
                Assert.Equal("Fresh Fruit Imports B.V.", editor.NomeImportador);
                Assert.True(editor.SalvaOrdem());

                editor.RemoveImportador();
                Assert.Null(editor.IdImportador);
                Assert.Null(editor.NomeImportador);
                // Saving after the removal writes the cleared importer, which the read below
                // checks on the server itself.
                Assert.True(editor.SalvaOrdem());
            }));

            var gravada = RestClient.Get<OrdemDeProducaoPackingDTO>("PackingAPI/OrdemDeProducao", ordem.Id);
            Assert.Null(gravada.IdImportador);
            Assert.Null(gravada.NomeImportador);
        }

        [Fact]
        public void EscolheFichaEVeSeusItensQueOProdutoDepoisLimpa()
        {
            var ficha = criaFicha();
            // Read before a product is chosen, as the editor opens.
            var editor = new OrdemDeProducaoPackingViewModel(new JanelaDaOrdem(), ordemEmBranco());
            // The new sheet is offered even though no product has been chosen yet.
            Assert.Contains(editor.Fichas, f => f.Id == ficha.Id);

            editor.IdFichaTecnica1 = ficha.Id;

            Assert.Equal(ficha.Descricao, editor.DescricaoDaFichaTecnica1);
            var item = Assert.Single(editor.Itens1VM);
            Assert.Equal("Caixa de papelão 5 kg", item.Produto);
            // Quantity 2 is the per-box count set in criaFicha.
            Assert.Equal(2, item.Quantidade);

            // Choosing the product afterwards clears the choice, and the combo must show it.
            var avisos = new List<string>();
            // Subscribed only now, so the list holds only what the product choice raises.
            editor.PropertyChanged += (s, e) => avisos.Add(e.PropertyName);
            editor.IdProduto = editor.Produtos.First().Id;
            Assert.Null(editor.IdFichaTecnica1);
            // The notification for IdFichaTecnica1 lets a bound combo show the cleared choice.
            Assert.Contains(nameof(editor.IdFichaTecnica1), avisos);
            Assert.Null(editor.DescricaoDaFichaTecnica1);
        }

        [Fact]
        public void CriaFichaPeloEditorEAVeOferecida()
        {
            var janela = new JanelaDaOrdem();
            var editor = new OrdemDeProducaoPackingViewModel(janela, ordemEmBranco());
            editor.IdProduto = editor.Produtos.First().Id;
            var descricao = unico("Ficha do editor");
            Assert.DoesNotContain(editor.Fichas, f => f.Descricao == descricao);
            var tela = new Tela();
            // The sheet window is played by the real sheet view model, given product 2, a new
            // description and 4.5 kg. The callback returns what Salva returns.
            janela.AoEditarFicha = f => new FichaTecnicaPackingViewModel(tela, f, false) { IdProduto = 2, Descricao = descricao, PesoLiquido = 4.5m }.Salva();
            var avisos = new List<string>();
            editor.PropertyChanged += (s, e) => avisos.Add(e.PropertyName);

            // IncluiFichaTecnica opens the sheet window through janela and, on true, refreshes
            // Fichas with a change notification.
            Assert.Empty(Dialogos.Responde(editor.IncluiFichaTecnica));

            Assert.Empty(tela.Mensagens);
            Assert.Contains(nameof(editor.Fichas), avisos);
            Assert.Contains(editor.Fichas, f => f.Descricao == descricao);
        }

        [Fact]
        public void IncluiEntradaDeMateriaPrimaComPesoLiquidoCalculado()
        {
            var tela = new TelaDeOrdens();
            var ordens = abreOrdem(tela, criaFicha());
            int? pesoNaTela = null;
            tela.AoEditarEntrada = e =>
            {
                // 4 containers at a 12.5 kg average give 4 × 12.5 = 50 kg, the net total the
                // dialog shows before saving.
                var dialogo = new EntradaDeMateriaPrimaViewModel(e) { NumeroDeContentores = 4, PesoMedioPorContentor = 12.5m };
                pesoNaTela = dialogo.PesoLiquidoTotal;
                return dialogo.Salva();
            };

            Assert.Empty(Dialogos.Responde(ordens.IncluiEntradaDeMateriaPrima));

            Assert.Equal(50, pesoNaTela);
            // The saved entry is the order's only one, and its origin is the order's field.
            var entrada = Assert.Single(ordens.EntradasDeMateriaPrimaVM);
            Assert.Equal(50, entrada.PesoLiquidoTotal);
            Assert.Equal("Fazenda Boa Vista - Talhão 01 - Vitória", entrada.Origem);
            // The raw-material totals add up the entry's 50 kg.
            Assert.Equal(50m, ordens.TotalizacoesDeMateriaPrimaVM.Single().EntradasTotais);
        }

        [Fact]
        public void EntradaNaoPositivaERecusada()
        {
            var entrada = new EntradaDeMateriaPrimaViewModel(new EntradaDeMateriaPrimaPackingDTO()) { NumeroDeContentores = 0, PesoMedioPorContentor = 10 };
            var vazia = new EntradaDeMateriaPrimaViewModel(new EntradaDeMateriaPrimaPackingDTO());
            var resultados = new List<bool>();

            // Each Salva below is refused with exactly one message box, so mensagens lines up with
            // the calls.
            var mensagens = Dialogos.Responde(() =>
            {
                resultados.Add(entrada.Salva());
                entrada.NumeroDeContentores = 2;
                entrada.PesoMedioPorContentor = -1;
                resultados.Add(entrada.Salva());
                // The blank entry has neither value, yet only the container message appears, so
                // the count is checked ahead of the weight.
                resultados.Add(vazia.Salva());
                vazia.NumeroDeContentores = 2;
                // With 2 containers, the untouched weight is still not above 0.
                resultados.Add(vazia.Salva());
            });

            Assert.Equal(new[] { false, false, false, false }, resultados);
            var contentores = "O número de contentores deve ser maior que 0";
            var peso = "O peso médio por contentor deve ser maior que 0";
            Assert.Equal(new[] { contentores, peso, contentores, peso }, mensagens);
        }

        [Fact]
        public void SalvaDescartes()
        {
            // Set before abreOrdem. The discards window saves 10, 5 and 2.5 kg.
            var tela = new TelaDeOrdens { AoEditarDescartes = d => new DescartesPackingViewModel(d) { DescartePreLimpeza = 10, DescarteDeColheita = 5, DescarteDeEmbalamento = 2.5m }.Salva() };
            var ordens = abreOrdem(tela, criaFicha());

            Assert.Empty(Dialogos.Responde(ordens.EditaDescartes));

            var descartes = ordens.DescartesVM.Single();
            Assert.Equal(10m, descartes.DescartePreLimpeza);
            Assert.Equal(5m, descartes.DescarteDeColheita);
            Assert.Equal(2.5m, descartes.DescarteDeEmbalamento);
        }

        [Fact]
        public void CriaPalletsDeUmaFicha()
        {
            var tela = new TelaDeOrdens();
            var ficha = criaFicha();
            var ordens = abreOrdem(tela, ficha);

            CriacaoDePalletsViewModel vazio = null;
            // With no pallet count, the save is refused through a field error and no message box
            // appears.
            tela.AoCriarPallets = p => (vazio = new CriacaoDePalletsViewModel(new ViewServices(), p) { IdFichaTecnica = ficha.Id, NumeroDePallets = null }).Salva();
            Assert.Empty(Dialogos.Responde(ordens.CriaPallets));
            // vazio was kept so the error raised on NumeroDePallets can be read.
            Assert.Equal(new[] { "Informação obrigatória" }, vazio.GetErrors(nameof(vazio.NumeroDePallets)).Cast<string>());

            var pallets = criaPallets(ordens, tela, ficha, 3);

            // Three distinct pallet ids means one pallet per requested number.
            Assert.Equal(3, pallets.Select(p => p.Pallet.Id).Distinct().Count());
            // The server holds all three pallets for this order and sheet.
            Assert.Equal(3, RestClient.Get<List<PalletDaProducaoPackingDTO>>("PackingAPI/RegistroDaProducao", ordens.Ordem.Id).Count(p => p.IdFichaTecnica == ficha.Id));
        }

        [Fact]
        public void BipaCaixasNoPalletRecusaAsDeOutroPalletRemoveESalva()
        {
            var tela = new TelaDeOrdens();
            var ficha = criaFicha();
            var ordens = abreOrdem(tela, ficha);
            var pallets = criaPallets(ordens, tela, ficha, 2);
            var embaladeira = criaEmbaladeira(unico("Embaladeira"));
            // The server hands out three new box ids to scan.
            var etiquetas = RestClient.Get<List<int>>("PackingAPI/RegistroDaProducao/GeraIdsDeNovasCaixas", 3);
            var contagens = new List<(int Caixas, decimal Volume)>();
            // CapturaCodigosDasCaixas works on the selected pallet row.
            pallets[0].IsSelecionado = true;
            tela.AoCapturarCaixas = p =>
            {
                var bipagem = new BipagemDeCaixasViewModel(p);
                // Every label is scanned twice, and the counts below show the repeats are ignored.
                etiquetas.Concat(etiquetas).ToList().ForEach(e => bipagem.AdicionaCaixa(embaladeira, e));
                // Counts are read from the pallet DTO: 3 boxes × 5 kg of the sheet = 15 kg.
                contagens.Add((p.Caixas, p.Volume));
                // Removing the last box leaves 2 boxes and 10 kg.
                bipagem.ExcluiCaixa(bipagem.CaixasVM.Last());
                contagens.Add((p.Caixas, p.Volume));
                return bipagem.Salva();
            };

            Assert.Empty(Dialogos.Responde(ordens.CapturaCodigosDasCaixas));

            Assert.Equal(new[] { (3, 15m), (2, 10m) }, contagens);
            Assert.Equal(2, pallets[0].Caixas);
            // The server keeps the first two labels, in the order they were scanned.
            Assert.Equal(etiquetas.Take(2), RestClient.Get<PalletDaProducaoPackingDTO>("PackingAPI/RegistroDaProducao/ConsultaPalletDaProducao", pallets[0].Pallet.Id).CaixasDetalhadas.Select(c => c.Id));

            // The other pallet refuses a box already on the first and marks it.
            pallets[0].IsSelecionado = false;
            pallets[1].IsSelecionado = true;
            var marcas = new List<bool>();
            tela.AoCapturarCaixas = p =>
            {
                var bipagem = new BipagemDeCaixasViewModel(p);
                // Label 1 was saved on the first pallet. Label 2 was removed from it, so it is
                // free.
                bipagem.AdicionaCaixa(embaladeira, etiquetas[1]);
                bipagem.AdicionaCaixa(embaladeira, etiquetas[2]);
                var salvo = bipagem.Salva();
                // Marks are read after the refused save, and only the first box is flagged.
                marcas.AddRange(bipagem.CaixasVM.Select(c => c.TemErro));
                return salvo;
            };

            Assert.Equal(new[] { "Há caixas de outros pallets" }, Dialogos.Responde(ordens.CapturaCodigosDasCaixas));
            Assert.Equal(new[] { true, false }, marcas);
            // The refused save leaves the second pallet empty.
            Assert.Equal(0, pallets[1].Caixas);
        }

        [Fact]
        public void BipagemIgnoraEmbaladeiraDesconhecida()
        {
            var pallet = new PalletDaProducaoPackingDTO { PesoDaFichaTecnica = 5, CaixasDetalhadas = new List<PalletDaProducaoPackingDTO.CaixaPackingDTO>() };
            var bipagem = new BipagemDeCaixasViewModel(pallet);

            // No packer 987654 exists, so the box is not added, no message box appears and the
            // counts stay at zero.
            Assert.Empty(Dialogos.Responde(() => bipagem.AdicionaCaixa(987654, 1)));

            Assert.Empty(bipagem.CaixasVM);
            Assert.Equal(0, pallet.Caixas);
            Assert.Equal(0m, pallet.Volume);
        }

        [Fact]
        public void PdfDaBipagemListaAsCaixasDoPallet()
        {
            var nome = unico("Embaladeira");
            var embaladeira = criaEmbaladeira(nome);
            var pallet = new PalletDaProducaoPackingDTO { NumeroDoPallet = 77, PesoDaFichaTecnica = 5, CaixasDetalhadas = new List<PalletDaProducaoPackingDTO.CaixaPackingDTO>() };
            var bipagem = new BipagemDeCaixasViewModel(pallet);
            Assert.Empty(Dialogos.Responde(() =>
            {
                // Scanned with the higher number first.
                bipagem.AdicionaCaixa(embaladeira, 90002);
                bipagem.AdicionaCaixa(embaladeira, 90001);
            }));

            // The assertions below work on the text of the generated PDF.
            var texto = Pdf.Texto(bipagem.GeraPdf());

            Assert.Contains("Pallet Número 77", texto);
            Assert.Contains("Caixas: 2", texto);
            // The PDF lists boxes by ascending number, not in scan order.
            Assert.True(texto.IndexOf("90001") < texto.IndexOf("90002"));
            // Each box names its packer as the name followed by its id in brackets.
            Assert.Contains($"{nome} ({embaladeira})", texto);
        }

        [Fact]
        public void EditorRecusaOrdemSemCamposObrigatorios()
        {
            var ficha = criaFicha();
            var editor = new OrdemDeProducaoPackingViewModel(new JanelaDaOrdem(), ordemEmBranco());
            // Saves inside Responde and asserts that no message box appeared, so refusals here
            // show as field errors only.
            bool salva()
            {
                var salvo = false;
                Assert.Empty(Dialogos.Responde(() => salvo = editor.SalvaOrdem()));
                return salvo;
            }

            // No such packing house: refused on its name.
            editor.IdPackingHouse = 99;
            Assert.False(salva());
            // Each required field of the blank order carries an error.
            foreach (var campo in new[] { "DescricaoDaFichaTecnica1", "NomeDaPackingHouse", "NomeDoCliente", "NomeDoProduto", "IdLocalDeArmazenagemEmbalagens" })
            {
                Assert.NotNull(editor.GetErrors(campo));
            }

            // A sheet chosen before the product is cleared by it: still refused, on the sheet alone.
            editor.IdPackingHouse = 1;
            editor.IdCliente = 2;
            editor.IdLocalDeArmazenagemEmbalagens = 2;
            editor.IdFichaTecnica1 = ficha.Id;
            // Choosing the product now clears the sheet chosen just above.
            editor.IdProduto = 1;
            Assert.False(salva());
            Assert.NotNull(editor.GetErrors("DescricaoDaFichaTecnica1"));
            // Only that one field is left in error.
            Assert.Single(editor.GetErrors());

            editor.IdFichaTecnica1 = ficha.Id;
            // Chosen after the product, the sheet sticks and the order saves.
            Assert.True(salva());
        }
    }
}
