/*
 * Keeps the embaladeira register for a grid: it fetches the list from the REST service, wraps each
 * DTO in an EmbaladeiraVM inside an observable collection, and filters or sorts that collection in
 * place. Include, alter and delete follow one pattern: check the permission flag and the
 * selection, call the server or the editing callback supplied by the view, and on success reload
 * everything through Atualiza. Each action either catches its own exceptions or calls methods that
 * do, showing them through IViewServices and resetting the cursor in a finally block. The
 * selection list is set from outside and read by alter and delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using GRBase.Interfaces;
using GRBase.viewModel;
using Presentation.Infra.Collections;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels
{
    public class CadastroDeEmbaladeirasViewModel : VmBase, ISearchable
    {
        private string textToSearch;

        public string TextToSearch
        {
            get => textToSearch;
            set
            {
                // Ordinal comparison means a change of case alone, such as "abc" to "ABC", still
                // counts as new text and triggers a search; assigning the same text does nothing.
                if (string.Equals(textToSearch, value, StringComparison.Ordinal))
                    return;

                textToSearch = value;
                Notify(nameof(TextToSearch));

                try
                {
                    view.ShowWaitCursor();
                    EmbaladeirasVM.Search(textToSearch);
                }
                catch (Exception ex)
                {
                    view.ShowError(ex);
                }
                finally
                {
                    view.ShowDefaultCursor();
                }
            }
        }

        public bool IsInclusaoDeEmbaladeiraPermitida => true;
        public bool IsAlteracaoDeEmbaladeiraPermitida => true;
        public bool IsExclusaoDeEmbaladeiraPermitida => true;

        public ExtendedObservableCollection<EmbaladeiraVM> EmbaladeirasVM { get; } =
        new ExtendedObservableCollection<EmbaladeiraVM>();

        public List<EmbaladeiraVM> EmbaladeirasSelecionadas
        {
            get => embaladeirasSelecionadas;
            set
            {
                // Equals compares list references here, so only assigning a different list object
                // raises the notification.
                if (Equals(embaladeirasSelecionadas, value))
                    return;

                embaladeirasSelecionadas = value;
                Notify(nameof(EmbaladeirasSelecionadas));
            }
        }

        private List<EmbaladeiraVM> embaladeirasSelecionadas;

        public class EmbaladeiraVM : VmBase
        {
            public EmbaladeiraDTO Embaladeira { get; }
            public int Id => Embaladeira.Id;
            public string Nome => Embaladeira.Nome;
            public string NomeDoFuncionario => Embaladeira.NomeDoFuncionario;
            public string NomeDaPackingHouse => Embaladeira.NomeDaPackingHouse;

            /// <summary>
            /// Maps the DTO's IsAtivo flag to the text shown in the grid.
            /// </summary>
            public string Situacao
            {
                get
                {
                    if (!Embaladeira.IsAtivo)
                        return "Inativo";

                    return "Ativo";
                }
            }

            /// <summary>
            /// Raises change notices for each displayed property so bindings reread values from the
            /// DTO after it has been changed in place; it fetches no new data itself.
            /// </summary>
            public void Refresh()
            {
                notify(nameof(Id));
                notify(nameof(Nome));
                notify(nameof(NomeDaPackingHouse));
                notify(nameof(NomeDoFuncionario));
                notify(nameof(Situacao));
            }

            public EmbaladeiraVM(EmbaladeiraDTO embaladeira)
            {
                Embaladeira = embaladeira;
            }
        }

        private readonly IViewServices view;

        /// <summary>
        /// Last list fetched from the server; it stays null until the first successful fetch and
        /// keeps its old contents when a later fetch fails.
        /// </summary>
        private List<EmbaladeiraDTO> Embaladeiras;

        public CadastroDeEmbaladeirasViewModel(IViewServices view)
        {
            this.view = view;
        }

        public void Atualiza()
        {
            // The fetch must come first because the load step rebuilds the collection from the
            // list it stores.
            recuperaEmbaladeiras();
            carregaEmbaladeiras();
        }

        public void Ordena(string nomeDaPropriedade)
        {
            try
            {
                view.ShowWaitCursor();
                EmbaladeirasVM.Sort(nomeDaPropriedade);
            }
            catch (Exception ex)
            {
                view.ShowError(ex);
            }
            finally
            {
                view.ShowDefaultCursor();
            }
        }

        public void IncluiEmbaladeira(Func<EmbaladeiraDTO, bool> editaEmbaladeira)
        {
            try
            {
                if (!IsInclusaoDeEmbaladeiraPermitida)
                    throw new Exception("Sem permissão!");

                // A new record starts active with packing house id 1 and its name preset; the grid
                // is reloaded only when the callback reports a save by returning true.
                var embaladeira = new EmbaladeiraDTO { IdPackingHouse = 1, NomeDaPackingHouse = "MATRIZ", IsAtivo = true };

                if (!editaEmbaladeira(embaladeira))
                    return;

                Atualiza();
            }
            catch (Exception ex)
            {
                view.ShowError(ex);
            }
            finally
            {
                view.ShowDefaultCursor();
            }
        }

        public void AlteraEmbaladeira(Func<EmbaladeiraDTO, bool> editaEmbaladeira)
        {
            try
            {
                if (!IsAlteracaoDeEmbaladeiraPermitida)
                    throw new Exception("Sem permissão!");

                // Exactly one selected row is required; a null or empty selection and a multi-row
                // selection each stop with a message.
                if (EmbaladeirasSelecionadas == null || EmbaladeirasSelecionadas.Any() == false)
                    throw new Exception("Nenhuma Embaladeira selecionada!");

                if (EmbaladeirasSelecionadas.Count > 1)
                    throw new Exception("Para esta operação selecione apenas uma Embaladeira!");

                view.ShowWaitCursor();

                var embaladeiraSelecionada = EmbaladeirasSelecionadas.First();
                // Edits a fresh copy fetched by Id instead of the row's own DTO, so a cancelled
                // edit leaves the grid row untouched.
                var embaladeira = RestClient.Get<EmbaladeiraDTO>("PackingAPI/Embaladeira", embaladeiraSelecionada.Id);
     
                // The wait cursor is cleared before the dialog opens so it does not show during
                // editing.
                view.ShowDefaultCursor();

                if (embaladeira == null)
                    throw new Exception("Embaladeira não encontrada!");

                if (!editaEmbaladeira(embaladeira))
                    return;

                Atualiza();
            }
            catch (Exception ex)
            {
                view.ShowError(ex);
            }
            finally
            {
                view.ShowDefaultCursor();
            }
        }

        public void ExcluiEmbaladeiras()
        {
            try
            {
                if (!IsExclusaoDeEmbaladeiraPermitida)
                    throw new Exception("Sem permissão!");

                if (EmbaladeirasSelecionadas == null || EmbaladeirasSelecionadas.Any() == false)
                    throw new Exception("Nenhuma embaladeira selecionada!");

                if (!view.Confirm("Confirma a exclusão?"))
                    return;

                // All selected ids go to the server in one request; selecting rows with Id 3 and 7
                // posts [3, 7], and the list is then reloaded.
                var ids = EmbaladeirasSelecionadas.Select(e => e.Id).ToArray();

                view.ShowWaitCursor();
                RestClient.Post("PackingAPI/ExcluiEmbaladeiras", ids);
                view.ShowDefaultCursor();

                Atualiza();
            }
            catch (Exception ex)
            {
                view.ShowError(ex);
            }
            finally
            {
                view.ShowDefaultCursor();
            }
        }

        private void recuperaEmbaladeiras()
        {
            try
            {
                view.ShowWaitCursor();
                Embaladeiras = RestClient.Get<List<EmbaladeiraDTO>>("PackingAPI/Embaladeiras/ListaEmbaladeiras");
            }
            catch (Exception ex)
            {
                view.ShowError(ex);
            }
            finally
            {
                view.ShowDefaultCursor();
            }
        }

        private void carregaEmbaladeiras()
        {
            try
            {
                // Clearing happens first, so if Embaladeiras is still null because no fetch has
                // succeeded, the loop throws, the error is shown and the grid is left empty.
                EmbaladeirasVM.ClearAll();

                foreach (var embaladeira in Embaladeiras)
                {
                    EmbaladeirasVM.AddItem(new EmbaladeiraVM(embaladeira));
                }
            }
            catch (Exception ex)
            {
                view.ShowError(ex);
            }
            finally
            {
                view.ShowDefaultCursor();
            }
        }
    }
}
