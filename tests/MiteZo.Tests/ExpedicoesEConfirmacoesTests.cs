/*
 * Drives the shipment, delivery-confirmation and invoice editors' view models end to end against
 * the packing API, with Tela standing in for their windows and picker callbacks that return the
 * chosen pallets or null for a cancelled picker. Each test builds its own order through
 * ordemComPallets and may ship pallets with expede. It then works an editor and reads the stored
 * order or history back over RestClient. Tela collects every message an editor shows, so tests can
 * assert the exact texts and their order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using GRVendas.Views;
using MiteZo.ViewModels;
using WebserviceClients.Rest;
using Xunit;

namespace MiteZo.Tests
{
    /// <summary>
    /// Joining the "Servidor" collection keeps these tests from running in parallel with the other
    /// classes in it, since they all post to the packing API.
    /// </summary>
    [Collection("Servidor")]
    public class ExpedicoesEConfirmacoesTests
    {
        [Fact]
        public void ExpedicaoGravaComPalletsQuePassamAExpedidos()
        {
            var idOrdem = ordemComPallets(3);
            var expedicao = novaExpedicao(idOrdem);
            var vm = preenche(new EmissaoDeExpedicaoViewModel(new Tela(), expedicao));
            List<PalletDaProducaoPackingDTO> escolhidos = null;
            // The picker gets the order's free pallets (three here), and the first two are kept in
            // escolhidos so the stored shipment can be compared against them.
            vm.AdicionaPallets(pallets => escolhidos = escolhe(pallets, 2));
            // The picker opened again and cancelled keeps the choice.
            vm.AdicionaPallets(_ => null);

            Assert.True(vm.Salva());
            // Reads the order back and expects exactly one shipment, with the driver and warehouse
            // names resolved from the ids preenche set (motorista 2, armazém 2).
            var gravada = Assert.Single(RestClient.Get<OrdemDeProducaoPackingDTO>("PackingAPI/OrdemDeProducao", idOrdem).Expedicoes);
            // The DTO handed to the editor is expected to carry the stored id after Salva.
            Assert.Equal(expedicao.Id, gravada.Id);
            Assert.Equal("Antônio Marcos Silva", gravada.NomeDoMotorista);
            Assert.Equal("Depósito Santa Rita", gravada.NomeDoArmazemDeDestino);
            // Same ids in the same order as picked, so the cancelled second pick left the first
            // choice intact.
            Assert.Equal(escolhidos.Select(p => p.Id), gravada.Pallets.Select(p => p.Id));
            // A fresh editor on the same order offers only what is left: 3 pallets minus the 2
            // just shipped leaves 1.
            Assert.Single(new EmissaoDeExpedicaoViewModel(new Tela(), novaExpedicao(idOrdem)).Pallets);
        }

        [Fact]
        public void ExpedicaoRecusaSemMotoristaSemPalletEPalletJaExpedidoSemDuplicar()
        {
            var idOrdem = ordemComPallets(2);
            var tela = new Tela();
            var expedicao = novaExpedicao(idOrdem);
            var vm = preenche(new EmissaoDeExpedicaoViewModel(tela, expedicao));
            // A zero driver id counts as no driver: Salva fails and the error sits on the
            // IdMotorista property rather than in a message.
            vm.IdMotorista = 0;
            Assert.False(vm.Salva());
            Assert.NotEmpty(vm.GetErrors(nameof(vm.IdMotorista)).Cast<object>());

            vm.IdMotorista = 1;
            // With a driver but no pallets picked, the refusal comes as a single message in Tela
            // instead.
            Assert.False(vm.Salva());
            Assert.Equal(new[] { "Selecione ao menos um pallet para ser expedido!" }, tela.Mensagens);

            // Another shipment takes the chosen pallet first: refused; the user picks the other one.
            vm.AdicionaPallets(pallets => escolhe(pallets, 1));
            // The rival editor gets its own Tela so its messages stay out of tela, keeping Last()
            // below on vm's refusal.
            var outra = preenche(new EmissaoDeExpedicaoViewModel(new Tela(), novaExpedicao(idOrdem)));
            outra.AdicionaPallets(pallets => escolhe(pallets, 1));
            Assert.True(outra.Salva());
            Assert.False(vm.Salva());
            Assert.Contains("já foi expedido", tela.Mensagens.Last());
            // Skip(1) drops the pallet the rival already shipped, so the second of the two is
            // picked.
            vm.AdicionaPallets(pallets => escolhe(pallets.Skip(1).ToList(), 1));
            Assert.True(vm.Salva());

            var expedicoes = RestClient.Get<OrdemDeProducaoPackingDTO>("PackingAPI/OrdemDeProducao", idOrdem).Expedicoes;
            Assert.Equal(2, expedicoes.Count);
            // Two shipments in all and vm's holds one pallet, so the refused pick was not saved
            // beside the new one.
            Assert.Single(expedicoes.Single(e => e.Id == expedicao.Id).Pallets);
        }

        [Fact]
        public void ConfirmacaoDeEntregaDePalletExpedidoApareceNoHistorico()
        {
            var idOrdem = ordemComPallets(2);
            // Ships one of the two pallets, so the confirmation editor should offer only that one.
            expede(idOrdem);
            var vm = new EmissaoDeConfirmacaoDeEntregaViewModel(new Tela(), novaConfirmacao(idOrdem));
            var expedido = Assert.Single(vm.Pallets);
            vm.AdicionaPallets(pallets => escolhe(pallets, 1));
            vm.AdicionaPallets(_ => null);
            vm.Recebedor = "Maria das Dores";
            vm.Observacoes = "Duas caixas amassadas";
            vm.IsSemProblema = false;

            Assert.True(vm.Salva());
            // One confirmed pallet gives one history row, carrying the receiver, the problem text
            // for IsSemProblema false and the observations.
            var linha = Assert.Single(new HistoricoDeConfirmacoesPackingViewModel(idOrdem).ConfirmacoesVM);
            Assert.Equal(expedido.NumeroDoPallet, linha.NumeroDoPallet);
            Assert.Equal("Maria das Dores", linha.Recebedor);
            Assert.Equal("Não confirmado - com problemas", linha.Problemas);
            Assert.Equal("Duas caixas amassadas", linha.Observacoes);
        }

        [Fact]
        public void ConfirmacaoRecusaEscolhaVaziaESemPallet()
        {
            var idOrdem = ordemComPallets(1);
            expede(idOrdem);
            var tela = new Tela();
            var vm = new EmissaoDeConfirmacaoDeEntregaViewModel(tela, novaConfirmacao(idOrdem));
            // OK with nothing chosen keeps the picker open; the user then cancels it.
            vm.AdicionaPallets(pallets =>
            {
                // Nothing is moved into this selection, so AplicaSelecao fails and its message
                // lands in the shared tela, first in the list checked below.
                Assert.False(new SelecaoDePalletsViewModel(tela, pallets).AplicaSelecao());
                return null;
            });

            Assert.False(vm.Salva());
            Assert.Equal(new[] { "Nenhum pallet selecionado!", "Selecione ao menos um pallet a ser confirmado!" }, tela.Mensagens);
            // Nothing was stored, so the order's history stays empty.
            Assert.Empty(new HistoricoDeConfirmacoesPackingViewModel(idOrdem).ConfirmacoesVM);
        }

        [Fact]
        public void IncluiNotaGravadaPeloFormularioNaLista()
        {
            var vm = new EmissaoDeNotaPackingViewModel();
            vm.IncluirNota(nota =>
            {
                // As IncluiNota: the invoice form takes the plate and OK saves the note.
                using (var form = new NotaFiscalDeSaidaView(nota, false))
                {
                    // Show is non-modal and returns at once, letting the test type the plate and
                    // press OK on the same thread.
                    form.Show();
                    // The form's first container is expected to hold exactly one TextBox, the
                    // plate field; Single fails the test otherwise.
                    form.Controls[0].Controls.OfType<TextBox>().Single().Text = "QWE1R23";
                    form.AcceptButton.PerformClick();
                    return form.DialogResult == DialogResult.OK;
                }
            });

            var linha = Assert.Single(vm.NotasVM);
            Assert.Equal("QWE1R23", linha.Placa);
            // The saved note must have been given a positive number.
            Assert.True(int.Parse(linha.NumeroDaNota) > 0);
        }

        /// <summary>
        /// Creates an order for packing house 1 and client 1 dated today, posts quantos identical
        /// pallets on it in one call and returns the order id; ordemComPallets(3) gives three free
        /// pallets.
        /// </summary>
        private static int ordemComPallets(int quantos)
        {
            var idOrdem = RestClient.Post<IdentificadorDTO>("PackingAPI/OrdensDeProducao/SalvaOrdemDeProducao",
                new OrdemDeProducaoPackingDTO { IdPackingHouse = 1, IdCliente = 1, DataDeLancamento = DateTime.Today }).Id;
            RestClient.Post<List<IdentificadorDTO>>("PackingAPI/RegistroDaProducao/SalvaPalletsDaProducao", Enumerable.Range(0, quantos)
                .Select(_ => new PalletDaProducaoPackingDTO { IdOrdemDeProducao = idOrdem, IdPackingHouse = 1, DescricaoDaFichaTecnica = "Uva Vitoria 4,5 kg" }).ToList());
            return idOrdem;
        }

        // As the orders screen opens the editors.
        private static ExpedicaoPackingDTO novaExpedicao(int idOrdem) => new ExpedicaoPackingDTO { DataDeEmissao = DateTime.Now, IdOrdemDeProducao = idOrdem };
        /// <summary>
        /// Same for a delivery confirmation: only the time and the order id are set.
        /// </summary>
        private static ConfirmacaoDeEntregaPackingDTO novaConfirmacao(int idOrdem) => new ConfirmacaoDeEntregaPackingDTO { DataEHora = DateTime.Now, IdOrdemDeProducao = idOrdem };

        /// <summary>
        /// Fills the required shipment fields with fixed ids; driver 2 and warehouse 2 are the ones
        /// the first test expects by name.
        /// </summary>
        private static EmissaoDeExpedicaoViewModel preenche(EmissaoDeExpedicaoViewModel vm)
        {
            vm.IdPackingHouse = 1;
            vm.IdArmazemDeDestino = 2;
            vm.IdMotorista = 2;
            vm.PlacaDoVeiculo = "QWE1R23";
            return vm;
        }

        /// <summary>
        /// Ships the first free pallet of the order and fails the test if saving is refused.
        /// </summary>
        private static void expede(int idOrdem)
        {
            var vm = preenche(new EmissaoDeExpedicaoViewModel(new Tela(), novaExpedicao(idOrdem)));
            vm.AdicionaPallets(pallets => escolhe(pallets, 1));
            Assert.True(vm.Salva());
        }

        // The pallet picker as its window runs it: the first pallets moved to the selection, then OK.
        private static List<PalletDaProducaoPackingDTO> escolhe(List<PalletDaProducaoPackingDTO> pallets, int quantos)
        {
            var selecao = new SelecaoDePalletsViewModel(new Tela(), pallets);
            selecao.IncluiItensNaSelecao(selecao.PalletsParaSelecao.Take(quantos).ToList());
            // Null when the selection is refused, the same value the editors get from a cancelled
            // picker.
            return selecao.AplicaSelecao() ? selecao.PalletsSelecionados.ToList() : null;
        }
    }
}
