/*
 * Tests the packer list, packer editor and packers' ranking view models against the live server.
 * Packers are created under unique names, through nova or through the list view model. Their ids
 * go into criadas so Dispose deletes them after each test. Tela plays the screen: it records every
 * message and confirms every question. The editor helper plays the packer window by filling a real
 * EmbaladeiraViewModel. The ranking tests also read and write the ranking filter kept in the login
 * preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.classes;
using MiteZo.ViewModels;
using WebserviceClients.Rest;
using Xunit;
using Caixa = DataTransfer.DTO.PalletDaProducaoPackingDTO.CaixaPackingDTO;

namespace MiteZo.Tests
{
    [Collection("Servidor")]
    public class EmbaladeirasTests : IDisposable
    {
        private readonly Tela tela = new Tela();
        // Packers a test made, deleted after it so the three seeded employees stay free.
        private readonly List<int> criadas = new List<int>();

        /// <summary>
        /// xUnit builds a new instance per test and disposes it afterwards, so only the packers of
        /// the test just run are deleted.
        /// </summary>
        public void Dispose() => RestClient.Post("PackingAPI/ExcluiEmbaladeiras", criadas.ToArray());

        private EmbaladeiraDTO nova(string nome, int? idFuncionario = null, int idPacking = 1, bool ativa = true)
        {
            // The save's answer is not read. The packer is found again by its name, which must
            // therefore be unique.
            RestClient.Post("PackingAPI/Embaladeiras/SalvaEmbaladeira", new EmbaladeiraDTO { Nome = nome, IdFuncionario = idFuncionario, IdPackingHouse = idPacking, IsAtivo = ativa });
            var embaladeira = lista().Single(e => e.Nome == nome);
            // Recorded before returning, so Dispose removes the packer even if the test fails
            // later.
            criadas.Add(embaladeira.Id);
            return embaladeira;
        }

        private static List<EmbaladeiraDTO> lista() => RestClient.Get<List<EmbaladeiraDTO>>("PackingAPI/Embaladeiras/ListaEmbaladeiras");

        /// <summary>
        /// Returns the first cached employee with no packer on the server. lista() is fetched again
        /// for each employee tried, and First throws when none is free.
        /// </summary>
        private static int funcionarioLivre() => Cache.ClienteFornecedorCache.Funcionarios.First(f => lista().All(e => e.IdFuncionario != f.Id)).Id;

        // What EmbaladeiraView does: the user fills the fields and presses Salvar; the window closes only on success.
        private Func<EmbaladeiraDTO, bool> editor(Action<EmbaladeiraViewModel> preenche) => dto =>
        {
            var vm = new EmbaladeiraViewModel(tela, dto, false);
            preenche(vm);
            return vm.Salva();
        };

        [Fact]
        public void ListaEmbaladeirasComPackingHouseESituacao()
        {
            var nome = "Lista " + Guid.NewGuid();
            // Packing house 2 and inactive are the two values the row must show.
            nova(nome, idPacking: 2, ativa: false);

            var linha = new EmbaladeirasViewModel(tela).EmbaladeirasVM.Single(e => e.Nome == nome);

            Assert.Equal("Packing Santa Rita", linha.NomeDaPackingHouse);
            Assert.Equal("Inativo", linha.Situacao);
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void BuscaEOrdenaALista()
        {
            var chave = Guid.NewGuid().ToString("N");
            nova("B " + chave);
            nova("A " + chave);
            // TextToSearch narrows the list to the two packers whose names carry the key.
            var vm = new EmbaladeirasViewModel(tela) { TextToSearch = chave };

            vm.Ordena("Nome");
            Assert.Equal(new[] { "A " + chave, "B " + chave }, vm.EmbaladeirasVM.Select(e => e.Nome));
            // Sorting by the same column again reverses it.
            vm.Ordena("Nome");
            Assert.Equal(new[] { "B " + chave, "A " + chave }, vm.EmbaladeirasVM.Select(e => e.Nome));

            // A reload keeps to the search the list still holds.
            vm.Atualiza();
            // Sorted here, so only which packers are listed counts, not their order after the
            // reload.
            Assert.Equal(new[] { "A " + chave, "B " + chave }, vm.EmbaladeirasVM.Select(e => e.Nome).OrderBy(n => n));
        }

        [Fact]
        public void IncluiEmbaladeiraComONomeDoFuncionario()
        {
            var funcionario = Cache.ClienteFornecedorCache.Consulta(funcionarioLivre());
            var vm = new EmbaladeirasViewModel(tela);

            vm.IncluiEmbaladeira(editor(e =>
            {
                e.IdFuncionario = funcionario.Id;
                // CopiaNome fills Nome from the chosen employee, as checked below.
                e.CopiaNome();
            }));

            var linha = vm.EmbaladeirasVM.Single(e => e.NomeDoFuncionario == funcionario.Nome);
            // Created through the view model, so its id is recorded here for Dispose.
            criadas.Add(linha.Id);
            Assert.Equal(funcionario.Nome, linha.Nome);
            Assert.Equal("Ativo", linha.Situacao);
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void AlteraEmbaladeira()
        {
            var embaladeira = nova("Altera " + Guid.NewGuid(), funcionarioLivre());
            var vm = new EmbaladeirasViewModel(tela);
            // The edit acts on the selected packer.
            vm.EmbaladeirasSelecionadas = vm.EmbaladeirasVM.Where(e => e.Id == embaladeira.Id).ToList();

            vm.AlteraEmbaladeira(editor(e =>
            {
                e.Nome = "Alterada " + embaladeira.Nome;
                e.IdPackingHouse = 2;
                e.IsAtivo = false;
            }));

            var gravada = RestClient.Get<EmbaladeiraDTO>("PackingAPI/Embaladeira", embaladeira.Id);
            Assert.Equal("Alterada " + embaladeira.Nome, gravada.Nome);
            // The employee was not touched, so the save keeps it.
            Assert.Equal(embaladeira.IdFuncionario, gravada.IdFuncionario);
            Assert.Equal("Packing Santa Rita", vm.EmbaladeirasVM.Single(e => e.Id == embaladeira.Id).NomeDaPackingHouse);
            Assert.False(gravada.IsAtivo);
        }

        [Fact]
        public void ExcluiEmbaladeirasSelecionadas()
        {
            var ids = new[] { nova("Exclui " + Guid.NewGuid()).Id, nova("Exclui " + Guid.NewGuid()).Id };
            var vm = new EmbaladeirasViewModel(tela);
            vm.EmbaladeirasSelecionadas = vm.EmbaladeirasVM.Where(e => ids.Contains(e.Id)).ToList();

            vm.ExcluiEmbaladeiras();

            // The only message is the confirmation, which Tela answers yes.
            Assert.Equal(new[] { "Confirma a exclusão?" }, tela.Mensagens);
            Assert.DoesNotContain(vm.EmbaladeirasVM, e => ids.Contains(e.Id));
            Assert.DoesNotContain(lista(), e => ids.Contains(e.Id));
        }

        [Fact]
        public void EmbaladeiraRecusaNomeEmBrancoSemFuncionarioENomeOuFuncionarioJaUsados()
        {
            var existente = nova("Existente " + Guid.NewGuid(), funcionarioLivre());

            // A name of only a space counts as blank. With no employee either, both fields are
            // flagged, and no message is recorded.
            var vm = new EmbaladeiraViewModel(tela, new EmbaladeiraDTO { IdPackingHouse = 1 }, false) { Nome = " " };
            Assert.False(vm.Salva());
            Assert.NotNull(vm.GetErrors(nameof(vm.Nome)));
            Assert.NotNull(vm.GetErrors(nameof(vm.IdFuncionario)));

            vm.Nome = existente.Nome;
            vm.IdFuncionario = funcionarioLivre();
            Assert.False(vm.Salva());
            vm.Nome = "Outra " + Guid.NewGuid();
            vm.IdFuncionario = existente.IdFuncionario;
            // Each duplicate is refused with a message, unlike the blank fields above.
            Assert.False(vm.Salva());

            Assert.Equal(new[] { "Nome já utilizado por outra embaladeira: " + existente.Nome, "Funcionário já vinculado a outra embaladeira!" }, tela.Mensagens);
            // After the refused save, the existing packer is still the only one linked to that
            // employee.
            Assert.Single(lista(), e => e.IdFuncionario == existente.IdFuncionario);
        }

        [Fact]
        public void RankingDoDiaPorPackingHouseComMaisKgPrimeiro()
        {
            var uma = nova("Ranking " + Guid.NewGuid()).Id;
            var outra = nova("Ranking " + Guid.NewGuid()).Id;
            // An order dated today at packing house 2 for client 1.
            var ordem = RestClient.Post<IdentificadorDTO>("PackingAPI/OrdensDeProducao/SalvaOrdemDeProducao", new OrdemDeProducaoPackingDTO { IdPackingHouse = 2, DataDeLancamento = DateTime.Today, IdCliente = 1 }).Id;
            var pallet = RestClient.Post<List<IdentificadorDTO>>("PackingAPI/RegistroDaProducao/SalvaPalletsDaProducao", new List<PalletDaProducaoPackingDTO>
            {
                new PalletDaProducaoPackingDTO { IdOrdemDeProducao = ordem, IdPackingHouse = 2, PesoDaFichaTecnica = 4.5m }
            })[0].Id;
            // The first box is credited to uma and the other two to outra.
            var caixas = RestClient.Get<List<int>>("PackingAPI/RegistroDaProducao/GeraIdsDeNovasCaixas", 3)
                .Select((id, i) => new Caixa { Id = id, IdEmbaladeira = i == 0 ? uma : outra, DataEHoraDaBipagem = DateTime.Now }).ToList();
            // Saving the pallet with its boxes creates the day's production that the ranking
            // reads.
            RestClient.Post<IdentificadorDTO>("PackingAPI/RegistroDaProducao/SalvaPalletDaProducao", new PalletDaProducaoPackingDTO { Id = pallet, CaixasDetalhadas = caixas });

            RankingDasEmbaladeirasViewModel vm = null;
            Assert.Empty(Dialogos.Responde(() =>
            {
                vm = new RankingDasEmbaladeirasViewModel { DataDaProducao = DateTime.Today.ToString("dd/MM/yyyy"), IdPackingHouse = 2 };
                vm.AplicaFiltro();
            }));

            var minhas = vm.Embaladeiras.Where(e => e.Id == uma || e.Id == outra).ToList();
            // outra comes first with 2 boxes × 4.5 kg = 9 kg, against 1 × 4.5 kg for uma.
            Assert.Equal(new[] { outra, uma }, minhas.Select(e => e.Id));
            Assert.Equal(new[] { 9.0, 4.5 }, minhas.Select(e => (double)e.Value));
            Assert.Equal(new[] { 2, 1 }, minhas.Select(e => e.Embaladeira.ProducaoCaixas));
            // There is one label per ranked packer.
            Assert.Equal(vm.Embaladeiras.Length, vm.Rotulos.Length);
        }

        [Fact]
        public void FiltroDoRankingAplicadoFicaNasPreferenciasECanceladoVolta()
        {
            Assert.Empty(Dialogos.Responde(() =>
            {
                var vm = new RankingDasEmbaladeirasViewModel { DataDaProducao = "15/03/2025", IdPackingHouse = 2 };
                // The filter buttons show while an edited filter has not yet been applied.
                Assert.Equal("Visible", vm.VisibilidadeBotoesDoFiltro);
                vm.AplicaFiltro();
                Assert.Equal("Collapsed", vm.VisibilidadeBotoesDoFiltro);

                // A new view model starts from the filter that AplicaFiltro saved.
                vm = new RankingDasEmbaladeirasViewModel();
                Assert.Equal("15/03/2025", vm.DataDaProducao);
                Assert.Equal(2, vm.IdPackingHouse);

                vm.DataDaProducao = "16/03/2025";
                vm.IdPackingHouse = 1;
                var avisadas = new List<string>();
                vm.PropertyChanged += (s, e) => avisadas.Add(e.PropertyName);
                // Cancelling restores the applied filter and notifies the view.
                vm.CancelaFiltro();
                Assert.Equal("15/03/2025", vm.DataDaProducao);
                Assert.Equal(2, vm.IdPackingHouse);
                Assert.Equal("Collapsed", vm.VisibilidadeBotoesDoFiltro);
                Assert.Contains(nameof(vm.DataDaProducao), avisadas);

                // A blank date is refused; cancelling restores the date and drops its error.
                vm.DataDaProducao = "";
                vm.CancelaFiltro();
                Assert.Null(vm.GetErrors(nameof(vm.DataDaProducao)));
            }));
        }

        [Fact]
        public void FiltroDoRankingRecusaDataDeMaisDe40Anos()
        {
            // The saved filter, kept to check that a refused date does not overwrite it.
            var salvo = Login.GetPreferencia("FiltroDoRankingDasEmbaladeiras");
            // One day older than 40 years before today.
            var vm = new RankingDasEmbaladeirasViewModel { DataDaProducao = DateTime.Today.AddYears(-40).AddDays(-1).ToString("dd/MM/yyyy") };

            Assert.Empty(Dialogos.Responde(vm.AplicaFiltro));
            Assert.NotNull(vm.GetErrors(nameof(vm.DataDaProducao)));
            Assert.Equal("Visible", vm.VisibilidadeBotoesDoFiltro);
            Assert.Equal(salvo, Login.GetPreferencia("FiltroDoRankingDasEmbaladeiras"));
            // Exactly 40 years back is accepted, and the error clears as soon as the value is set.
            vm.DataDaProducao = DateTime.Today.AddYears(-40).ToString("dd/MM/yyyy");
            Assert.Null(vm.GetErrors(nameof(vm.DataDaProducao)));
            foreach (var textoInvalido in new[] { "", "31/02/2026" })
            {
                vm.DataDaProducao = textoInvalido;
                // A blank text and an impossible date, 31 February, give the same error.
                Assert.Equal(new[] { "Data não informada" }, vm.GetErrors(nameof(vm.DataDaProducao)));
            }
        }
    }
}
