/*
 * Runs the production-orders screen's view model end to end: orders are made through the packing
 * API, opened by tree node and row as a user would, then shipped, confirmed, invoiced and exported
 * to PDF. TelaDeOrdens stands in for the window, and its shipment, confirmation and invoice hooks
 * play the editors, so each command of OrdensDeProducaoPackingViewModel reaches a real editor view
 * model. Dialogos.Responde runs a block and returns the messages shown during it, which the tests
 * compare to an empty or exact list. The vm field is set by abre and read by the assertions that
 * follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using GRBase;
using GRVendas.Views;
using MiteZo.ViewModels;
using WebserviceClients.Rest;
using Xunit;
using Caixa = DataTransfer.DTO.PalletDaProducaoPackingDTO.CaixaPackingDTO;

namespace MiteZo.Tests
{
    [Collection("Servidor")]
    public class OrdensDeProducaoExpedicaoTests
    {
        private readonly TelaDeOrdens tela = new TelaDeOrdens();
        /// <summary>
        /// Eight hex characters unique to the test, put into the sheet descriptions so the PDF
        /// check can find this order's items.
        /// </summary>
        private readonly string marca = Guid.NewGuid().ToString("N").Substring(0, 8);
        private OrdensDeProducaoPackingViewModel vm;

        public OrdensDeProducaoExpedicaoTests()
        {
            // By default a shipment takes every pallet offered and a confirmation runs confirma;
            // single tests replace hooks as they need.
            tela.AoEditarExpedicao = expedicao => expede(expedicao, pallets => pallets);
            tela.AoEditarConfirmacao = confirma;
        }

        [Fact]
        public void IncluiExpedicaoGravaAExpedicaoESeusPallets()
        {
            var id = criaOrdem();

            Assert.Empty(Dialogos.Responde(() => abre(id).IncluiExpedicao()));

            var expedicao = Assert.Single(vm.ExpedicoesVM);
            // Driver 1 and warehouse 2 set in expede show as these names; 2 pallets because
            // criaOrdem makes one per sheet.
            Assert.Equal(("Depósito Santa Rita", "José Carlos Pereira", "QWE4R56", 2), (expedicao.Destino, expedicao.Motorista, expedicao.Placa, expedicao.NumeroDePallets));
            // Every pallet of the order now points at the new shipment.
            Assert.All(RestClient.Get<List<PalletDaProducaoPackingDTO>>("PackingAPI/RegistroDaProducao", id), p => Assert.Equal(expedicao.Id, p.IdExpedicao));
        }

        [Fact]
        public void NotaDeRemessaDaExpedicaoSaiEmPdf()
        {
            var id = criaOrdem();
            Dialogos.Responde(() => abre(id).IncluiExpedicao());
            // The PDF export needs exactly one shipment selected.
            vm.ExpedicoesVM[0].IsSelecionado = true;

            var texto = Pdf.Gerado(vm.ExportaNotaDeRemessaParaPdf);
            // 17 is the box total (12 + 5) and 99 the kilos (54 + 45); the newlines require each
            // on a line of its own, so digits inside longer numbers do not count.
            foreach (var esperado in new[] { "Fresh Fruit Imports B.V.", "Depósito Santa Rita", "Estrada da Santa Rita, s/n, Juazeiro/BA", $"Uva {marca} A", $"Uva {marca} B", "\n17\n", "\n99\n" })
            {
                Assert.Contains(esperado, texto);
            }
        }

        [Fact]
        public void ConfirmacaoDeEntregaMarcaOsPalletsExpedidos()
        {
            var id = criaOrdem();

            Assert.Empty(Dialogos.Responde(() =>
            {
                abre(id).IncluiExpedicao();
                vm.EditaConfirmacaoDeEntrega();
            }));

            // Both shipped pallets are listed as confirmed, each with the problem text confirma
            // caused.
            Assert.Equal(2, vm.PalletsConfirmadosVM.Count);
            Assert.All(vm.PalletsConfirmadosVM, p => Assert.Equal("Não confirmado - com problemas", p.Confirmacao));
        }

        [Fact]
        public void HistoricoMostraAsConfirmacoesDaOrdem()
        {
            var id = criaOrdem();
            HistoricoDeConfirmacoesPackingViewModel historico = null;
            // Captures the history view model the screen would show and returns false, as a closed
            // window would.
            tela.AoConsultarConfirmacoes = idOrdem =>
            {
                historico = new HistoricoDeConfirmacoesPackingViewModel(idOrdem);
                return false;
            };

            Dialogos.Responde(() =>
            {
                abre(id).IncluiExpedicao();
                vm.EditaConfirmacaoDeEntrega();
                vm.ConsultaConfirmacoesDeEntrega();
            });

            // One history row per shipped pallet, matched by pallet number in sorted order.
            Assert.Equal(vm.ExpedicoesVM[0].Expedicao.Pallets.Select(p => p.NumeroDoPallet).OrderBy(n => n), historico.ConfirmacoesVM.Select(c => c.NumeroDoPallet).OrderBy(n => n));
            Assert.All(historico.ConfirmacoesVM, c => Assert.Equal(("Pieter de Vries", "2 caixas amassadas"), (c.Recebedor, c.Observacoes)));
        }

        [Fact]
        public void NotaFiscalDosPalletsConfirmadosTemUmItemPorFichaESoUmaVez()
        {
            var id = criaOrdem();
            NotaFiscalDeSaidaDTO nota = null;
            // As the screen's code-behind: the invoice form, its OK pressed once it shows.
            tela.AoEditarNota = n =>
            {
                nota = n;
                using (var form = new NotaFiscalDeSaidaView(n, false))
                {
                    // ShowDialog blocks until the form closes, so OK is pressed from the Shown
                    // event once the form is on screen.
                    form.Shown += (s, e) => form.AcceptButton.PerformClick();
                    form.ShowDialog();
                    return form.DialogResult == DialogResult.OK;
                }
            };

            Assert.Empty(Dialogos.Responde(() =>
            {
                abre(id).IncluiExpedicao();
                vm.EditaConfirmacaoDeEntrega();
                foreach (var pallet in vm.PalletsConfirmadosVM)
                {
                    pallet.IsSelecionado = true;
                }
                vm.GeraNotaFiscalDeSaida();
            }));

            // One item per sheet, named by product and sorted by name: 5 boxes × 9 kg = 45 and 12
            // × 4.5 kg = 54.
            Assert.Equal(new[] { ("Uva Arra 15 embalada", 45m), ("Uva Vitória embalada", 54m) }, nota.Itens.Select(i => (i.ItemDeEstoque.Nome, i.Quantidade)).OrderBy(i => i.Nome));
            // The note-wide rules ran after the last item was in: the accounting one reached it too.
            Assert.All(nota.Itens, i => Assert.Equal(1101, i.IdContaContabil));
            // A single volume entry: 2 pallets, 99 kg net.
            Assert.Equal((2, 99m), (nota.Volumes.Single().Quantidade, nota.Volumes.Single().PesoLiquido));
            // The screen lists the new note under the number stored on the DTO.
            Assert.Equal(nota.NumeroNotaFiscal, Assert.Single(vm.EmissaoDeNotasVM).NumeroDaNota);
            // Every confirmed pallet of the stored order is linked to the new note.
            Assert.All(RestClient.Get<OrdemDeProducaoPackingDTO>("PackingAPI/OrdemDeProducao", id).PalletsConfirmados, p => Assert.Equal(nota.Id, p.NotaFiscalDeRemessa.Id));
            // Repeating the command on the same selection is refused, so a pallet is invoiced only
            // once.
            Assert.Equal(new[] { "Pallet selecionado já associado a uma nota fiscal de remessa!" }, Dialogos.Responde(vm.GeraNotaFiscalDeSaida));
        }

        [Fact]
        public void RecusaNotaDeRemessaENotaFiscalSemSelecao()
        {
            var id = criaOrdem();
            // Each shipment takes one pallet, so the two IncluiExpedicao calls below make two
            // shipments from the two pallets.
            tela.AoEditarExpedicao = expedicao => expede(expedicao, pallets => pallets.Take(1).ToList());

            var mensagens = Dialogos.Responde(() =>
            {
                abre(id).ExportaNotaDeRemessaParaPdf();
                vm.GeraNotaFiscalDeSaida();
                vm.IncluiExpedicao();
                vm.IncluiExpedicao();
                vm.ExpedicoesVM.ToList().ForEach(e => e.IsSelecionado = true);
                vm.ExportaNotaDeRemessaParaPdf();
            });

            // Export refused with nothing selected and again with both shipments selected, the
            // invoice refused with no confirmed pallet; the shipments themselves raise no message.
            Assert.Equal(new[] { "Selecione uma expedição e apenas uma!", "Selecione ao menos um pallet confirmado para incluir a nota fiscal de saída!", "Selecione uma expedição e apenas uma!" }, mensagens);
            Assert.Equal(2, vm.ExpedicoesVM.Count);
        }

        /// <summary>
        /// An order of packing house 1 with two sheets: a pallet of 12 boxes of 4.5 kg on one and a
        /// pallet of 5 boxes of 9 kg on the other (17 boxes, 99 kg).
        /// </summary>
        private int criaOrdem()
        {
            // Product 2 at 4.5 kg in 12 boxes and product 3 at 9 kg in 5 boxes, each description
            // made unique by marca.
            var fichas = new[] { (Produto: 2, Peso: 4.5m, Caixas: 12, Descricao: $"Uva {marca} A"), (Produto: 3, Peso: 9m, Caixas: 5, Descricao: $"Uva {marca} B") };
            var idsDasFichas = fichas.Select(f => RestClient.Post<IdentificadorDTO>("PackingAPI/FichaTecnica/SalvaFichaTecnica", new FichaTecnicaPackingDTO
            {
                Descricao = f.Descricao,
                PesoLiquido = f.Peso,
                Produto = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO { Id = f.Produto }
            }).Id).ToList();
            // The order belongs to packing house 1 and is dated today, matching the tree path abre
            // walks.
            var id = RestClient.Post<IdentificadorDTO>("PackingAPI/OrdensDeProducao/SalvaOrdemDeProducao", new OrdemDeProducaoPackingDTO
            {
                DataDeLancamento = DateTime.Today,
                IdPackingHouse = 1,
                IdCliente = 3,
                NomeDoCliente = "Fresh Fruit Imports B.V.",
                IdProduto = 2,
                IdLavouraDeOrigem = 1,
                Origem = "Fazenda Boa Vista - Talhão 01",
                IdLocalDeArmazenagemEmbalagens = 1,
                IdFichaTecnica1 = idsDasFichas[0],
                IdFichaTecnica2 = idsDasFichas[1]
            }).Id;
            for (var i = 0; i < fichas.Length; i++)
            {
                var f = fichas[i];
                // The pallet is first created for its sheet to obtain an id; Single because
                // exactly one is posted.
                var pallet = RestClient.Post<List<IdentificadorDTO>>("PackingAPI/RegistroDaProducao/SalvaPalletsDaProducao", new List<PalletDaProducaoPackingDTO>
                {
                    new PalletDaProducaoPackingDTO { IdOrdemDeProducao = id, IdFichaTecnica = idsDasFichas[i], IdPackingHouse = 1, DescricaoDaFichaTecnica = f.Descricao, PesoDaFichaTecnica = f.Peso }
                }).Single();
                // f.Caixas new box ids are requested and then saved onto that pallet by its id.
                var caixas = RestClient.Get<List<int>>("PackingAPI/RegistroDaProducao/GeraIdsDeNovasCaixas", f.Caixas);
                RestClient.Post<IdentificadorDTO>("PackingAPI/RegistroDaProducao/SalvaPalletDaProducao", new PalletDaProducaoPackingDTO
                {
                    Id = pallet.Id,
                    CaixasDetalhadas = caixas.Select(c => new Caixa { Id = c, IdEmbaladeira = 1, NomeDaEmbaladeira = "Maria", DataEHoraDaBipagem = DateTime.Now }).ToList()
                });
            }
            return id;
        }

        /// <summary>Opens the order as a user does: its month in the tree, then its row in the list.</summary>
        private OrdensDeProducaoPackingViewModel abre(int idOrdem)
        {
            vm = new OrdensDeProducaoPackingViewModel(tela);
            // Tree path: packing house 1, then this year, then this month; Single fails the test
            // if any level is missing.
            vm.NodeSelecionado = vm.Nodes.Single(n => (int)n.Dados == 1).Nodes.Single(n => (int)n.Dados == DateTime.Today.Year).Nodes.Single(n => (int)n.Dados == DateTime.Today.Month);
            // Selecting the row makes this order the target of the commands that follow.
            vm.OrdensSelecionadas = vm.Ordens.Where(o => o.Id == idOrdem).ToList();
            return vm;
        }

        /// <summary>As EmissaoDeExpedicaoView: the fields filled in, pallets picked, Salvar.</summary>
        private static bool expede(ExpedicaoPackingDTO expedicao, Func<List<PalletDaProducaoPackingDTO>, List<PalletDaProducaoPackingDTO>> escolhe)
        {
            // Driver 1, warehouse 2 and plate QWE4R56 are the values
            // IncluiExpedicaoGravaAExpedicaoESeusPallets reads back.
            var editor = new EmissaoDeExpedicaoViewModel(new ViewServices(), expedicao) { IdPackingHouse = 1, IdArmazemDeDestino = 2, IdMotorista = 1, PlacaDoVeiculo = "QWE4R56" };
            editor.AdicionaPallets(escolhe);
            return editor.Salva();
        }

        /// <summary>As EmissaoDeConfirmacaoDeEntregaView: every shipped pallet received, with a problem.</summary>
        private static bool confirma(ConfirmacaoDeEntregaPackingDTO confirmacao)
        {
            var editor = new EmissaoDeConfirmacaoDeEntregaViewModel(new ViewServices(), confirmacao) { Recebedor = "Pieter de Vries", Observacoes = "2 caixas amassadas", IsProblema = true };
            // Every offered pallet is accepted, and IsProblema true makes each read as not
            // confirmed with problems.
            editor.AdicionaPallets(pallets => pallets);
            return editor.Salva();
        }
    }
}
