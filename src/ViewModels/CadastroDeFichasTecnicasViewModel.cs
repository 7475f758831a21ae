/*
 * Drives the technical-sheet register grid: a REST fetch fills a private list, which is wrapped
 * item by item into FichaVM objects in an observable collection that the grid binds to and that
 * searching and sorting rearrange in place. The view sets FichasSelecionadas and passes an editing
 * callback; include and alter hand a DTO to that callback and reload only if it returns true,
 * while delete posts the selected ids after confirmation and reloads. Errors from each step are
 * caught and shown through IViewServices, and the cursor is restored in finally blocks.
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
    public class CadastroDeFichasTecnicasViewModel : VmBase, ISearchable
    {
        private string textToSearch;

        public string TextToSearch
        {
            get => textToSearch;
            set
            {
                // Ordinal comparison: "ficha" to "Ficha" counts as a change and reruns the search,
                // while assigning the same text returns at once.
                if (string.Equals(textToSearch, value, StringComparison.Ordinal))
                    return;

                textToSearch = value;
                Notify(nameof(TextToSearch));

                try
                {
                    view.ShowWaitCursor();
                    FichasVM.Search(textToSearch);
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

        public bool IsInclusaoDeFichaTecnicaPermitida => true;
        public bool IsAlteracaoDeFichaTecnicaPermitida => true;
        public bool IsExclusaoDeFichaTecnicaPermitida => true;

        /// <summary>
        /// The collection instance is created once and never replaced, so bindings made once keep
        /// working after each reload clears and refills it.
        /// </summary>
        public ExtendedObservableCollection<FichaVM> FichasVM { get; } = new ExtendedObservableCollection<FichaVM>();

        public List<FichaVM> FichasSelecionadas
        {
            get => fichasSelecionadas;
            set
            {
                // Reference comparison: the control assigns a new list on every selection change,
                // so each change notifies.
                if (Equals(fichasSelecionadas, value))
                    return;

                fichasSelecionadas = value;
                Notify(nameof(FichasSelecionadas));
            }
        }

        private List<FichaVM> fichasSelecionadas;

        public class FichaVM : VmBase
        {
            public FichaTecnicaPackingDTO Ficha { get; }
            public int Id => Ficha.Id;
            /// <summary>
            /// Reads the product's name through Ficha.Produto, so a DTO without a Produto throws
            /// when this column is read.
            /// </summary>
            public string Produto => Ficha.Produto.Nome;
            public string Descricao => Ficha.Descricao;

            /// <summary>
            /// Raises change notices for the three displayed columns after the wrapped DTO is
            /// modified in place.
            /// </summary>
            public void Refresh()
            {
                notify(nameof(Id));
                notify(nameof(Produto));
                notify(nameof(Descricao));
            }

            public FichaVM(FichaTecnicaPackingDTO ficha)
            {
                Ficha = ficha;
            }
        }

        private readonly IViewServices view;
        /// <summary>
        /// Holds the last successful fetch; null before the first one and unchanged when a later
        /// fetch fails, in which case the grid is rebuilt from the old list.
        /// </summary>
        private List<FichaTecnicaPackingDTO> Fichas;

        public CadastroDeFichasTecnicasViewModel(IViewServices view)
        {
            this.view = view;
        }

        public void Atualiza()
        {
            // Order matters: carregaFichas reads the list that recuperaFichas stores.
            recuperaFichas();
            carregaFichas();
        }

        public void Ordena(string nomeDaPropriedade)
        {
            try
            {
                view.ShowWaitCursor();
                FichasVM.Sort(nomeDaPropriedade);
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

        public void IncluiFicha(Func<FichaTecnicaPackingDTO, bool> editaFicha)
        {
            try
            {
                if (!IsInclusaoDeFichaTecnicaPermitida)
                    throw new Exception("Sem permissão!");

                // The new sheet gets a product object with Id 0 and an empty item list, so the
                // editor receives non-null Produto and Itens.
                var fichaTecnica = new FichaTecnicaPackingDTO
                {
                    Produto = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO { Id = 0 },
                    Itens = new List<FichaTecnicaPackingDTO.ItemDTO>()
                };

                if (!editaFicha(fichaTecnica))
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

        public void AlteraFicha(Func<FichaTecnicaPackingDTO, bool> editaFichaTecnica)
        {
            try
            {
                if (!IsAlteracaoDeFichaTecnicaPermitida)
                    throw new Exception("Sem permissão!");

                // Alteration needs exactly one selected sheet; none or several stop with a message
                // shown to the user.
                if (FichasSelecionadas == null || FichasSelecionadas.Any() == false)
                    throw new Exception("Nenhuma ficha selecionada!");

                if (FichasSelecionadas.Count > 1)
                    throw new Exception("Para esta operação selecione apenas uma ficha!");

                view.ShowWaitCursor();
                var ficha = FichasSelecionadas.First();
                // Edits a copy fetched from the server by Id, not the grid row's DTO, so
                // cancelling leaves the displayed row as it was; a null reply is reported as not
                // found.
                var fichaTecnica = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichaTecnica", ficha.Id);
                // Cleared before the callback so the normal cursor shows while the dialog is open.
                view.ShowDefaultCursor();

                if (fichaTecnica == null)
                    throw new Exception("Ficha técnica não encontrada!");

                if (!editaFichaTecnica(fichaTecnica))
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

        public void ExcluiFichas()
        {
            try
            {
                if (!IsExclusaoDeFichaTecnicaPermitida)
                    throw new Exception("Sem permissão!");

                if (FichasSelecionadas == null || FichasSelecionadas.Any() == false)
                    throw new Exception("Nenhuma ficha selecionada!");

                // Declining the confirmation returns before any request, and the finally block
                // still resets the cursor.
                if (!view.Confirm("Confirma a exclusão?"))
                    return;

                // One request carries every selected id, for example [4, 9] for two rows, followed
                // by a full reload.
                var ids = FichasSelecionadas.Select(e => e.Id).ToArray();

                view.ShowWaitCursor();
                RestClient.Post("PackingAPI/ExcluiFichasTecnicas", ids);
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

        private void recuperaFichas()
        {
            try
            {
                view.ShowWaitCursor();
                Fichas = RestClient.Get<List<FichaTecnicaPackingDTO>>("PackingAPI/FichasTecnicas/ListaFichasTecnicas");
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

        private void carregaFichas()
        {
            try
            {
                // Cleared first; a null Fichas makes the loop throw, which is shown as an error
                // and leaves the grid empty.
                FichasVM.ClearAll();

                foreach (var ficha in Fichas)
                {
                    FichasVM.AddItem(new FichaVM(ficha));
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
