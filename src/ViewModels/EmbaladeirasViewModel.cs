/*
 * Lists all packers fetched from the REST service and wraps each DTO in EmbaladeiraVM for display.
 * It supports search, sort, and permission-gated include, alter and delete actions. After each
 * successful write it refreshes by refetching the whole list and rebuilding the wrappers, the same
 * recuperaEmbaladeiras then carregaEmbaladeiras order the constructor uses. Editing is handed to a
 * caller-supplied function that returns whether the record was saved. Errors in the public actions
 * are shown through the view services instead of being rethrown, and the finally blocks put back
 * the default cursor.
 */
using DataTransfer.DTO;
using Facilities.classes;
using GRBase.Interfaces;
using GRBase.viewModel;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels
{
	public class EmbaladeirasViewModel: VmBase, ISearchable
	{
		private readonly IViewServices view;

		#region READ ONLY PROPERTIES
		public bool IsInclusaoDeEmbaladeiraPermitida
		{
			get
			{
				return Login.PodeAcessar(1259);
			}
		}
		public bool IsAlteracaoDeEmbaladeiraPermitida
		{
			get
			{
				return Login.PodeAcessar(1260);
			}
		}
		public bool IsExclusaoDeEmbaladeiraPermitida
		{
			get
			{
				return Login.PodeAcessar(1261);
			}
		}
		#endregion

		#region READ/WRITE PROPERTIES
		private string textToSearch;
		public string TextToSearch
		{
			get { return textToSearch; }
			set
			{
				if (string.Equals(textToSearch, value)) return;
				textToSearch = value;
				NotifyAll();
				// The search runs after every text change. A failure is reported to the user
				// instead of escaping the setter.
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

		/// <summary>
		/// Holds the last list fetched. If a fetch fails, the previous list stays in place and
		/// carregaEmbaladeiras rebuilds from it.
		/// </summary>
		private List<EmbaladeiraDTO> embaladeiras;
		private List<EmbaladeiraVM> embaladeirasSelecionadas;
		public List<EmbaladeiraVM> EmbaladeirasSelecionadas
		{
			get { return embaladeirasSelecionadas; }
			set
			{
				if (Equals(embaladeirasSelecionadas, value)) return;
				embaladeirasSelecionadas = value;
				NotifyAll();
			}
		}

		public ExtendedObservableCollection<EmbaladeiraVM> EmbaladeirasVM { get; } = new();
		#endregion

		#region METHODS
		public EmbaladeirasViewModel(IViewServices view)
		{
			this.view = view;
			recuperaEmbaladeiras();
			carregaEmbaladeiras();
		}

		public void Atualiza()
		{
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

				// New records start active and linked to packing house 1 ("MATRIZ") before the
				// editor opens.
				var embaladeira = new EmbaladeiraDTO()
				{
					IdPackingHouse = 1,
					NomeDaPackingHouse = "MATRIZ",
					IsAtivo = true
				};

				// A false return means nothing was saved, so no refetch happens.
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

				// No selection, or more than one selected item, throws a message that the catch
				// shows to the user. Only exactly one selected item gets past these checks.
				if (EmbaladeirasSelecionadas == null || !EmbaladeirasSelecionadas.Any())
					throw new Exception("Nenhuma Embaladeira selecionada!");

				if (EmbaladeirasSelecionadas.Count > 1)
					throw new Exception("Para esta operação selecione apenas uma Embaladeira!");

				view.ShowWaitCursor();
				var embaladeiraVM = EmbaladeirasSelecionadas.First();
				// The record is fetched again by id instead of editing the DTO shown in the grid.
				// The editor works on the server's copy, and the list changes only after Atualiza.
				var embaladeira = RestClient.Get<EmbaladeiraDTO>("PackingAPI/Embaladeira", embaladeiraVM.Id);
				// The cursor is reset before the interactive editor opens.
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

				if (EmbaladeirasSelecionadas == null || !EmbaladeirasSelecionadas.Any())
					throw new Exception("Nenhuma embaladeira selecionada!");

				if (!view.Confirm("Confirma a exclusão?"))
					return;

				// All selected ids go in one post. For example, selecting ids 3 and 7 posts [3,
				// 7].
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
				embaladeiras = RestClient.Get<List<EmbaladeiraDTO>>("PackingAPI/Embaladeiras/ListaEmbaladeiras");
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
				EmbaladeirasVM.ClearAll();
				foreach (var embaladeira in embaladeiras)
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
		#endregion

		#region CLASSES
		public class EmbaladeiraVM: VmBase
		{
			public EmbaladeiraDTO Embaladeira { get; }
			public int Id
			{
				get
				{
					return Embaladeira.Id;
				}
			}

			public string Nome
			{
				get
				{
					return Embaladeira.Nome;
				}
			}

			public string NomeDoFuncionario
			{
				get
				{
					return Embaladeira.NomeDoFuncionario;
				}
			}

			public string NomeDaPackingHouse
			{
				get
				{
					return Embaladeira.NomeDaPackingHouse;
				}
			}

			/// <summary>
			/// Maps the flag to display text: false gives "Inativo" and true gives "Ativo".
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
			/// Raises change notifications for every displayed property, for use after the wrapped
			/// DTO has been changed in place.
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
		#endregion
	}
}
