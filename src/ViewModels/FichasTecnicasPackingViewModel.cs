/*
 * Lists technical sheets fetched from a REST endpoint and lets the user search, sort, add, edit
 * and delete them. Each change action is first gated by a Login.PodeAcessar check. Atualiza is the
 * refresh path: recuperaFichas stores the server list in fichas, and then carregaFichas rebuilds
 * FichasVM from it. Add, edit and delete hand their work to a caller-supplied editor or a server
 * call and end by calling Atualiza, which reloads the grid from the server. Errors are caught and
 * shown through IViewServices, and the cursor is reset in finally blocks.
 */
namespace MiteZo.ViewModels {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DataTransfer.DTO;
	using Facilities.classes;
	using GRBase.Interfaces;
	using GRBase.viewModel;
	using Presentation.Infra.Collections;
	using WebserviceClients.Rest;

	public class FichasTecnicasPackingViewModel: VmBase, ISearchable {
		private string textToSearch;
		public string TextToSearch {
			get { return this.textToSearch; }
			set {
				// The comparison is ordinal, so a change of letter case counts as a new search.
				if(string.Equals(textToSearch, value, StringComparison.Ordinal)) {
					return;
				}
				this.textToSearch = value;
				NotifyPropertyChanged();
				try {
					this.view.ShowWaitCursor();
					// Search works on the rows already loaded into FichasVM and makes no server
					// call.
					this.FichasVM.Search(this.textToSearch);
				} catch(Exception e) {
					this.view.ShowError(e);
				} finally {
					this.view.ShowDefaultCursor();
				}
			}
		}
		public bool IsInclusaoDeFichaTecnicaPermitida {
			get {
				return Login.PodeAcessar(1254);
			}
		}
		public bool IsAlteracaoDeFichaTecnicaPermitida {
			get {
				return Login.PodeAcessar(1255);
			}
		}
		public bool IsExclusaoDeFichaTecnicaPermitida {
			get {
				return Login.PodeAcessar(1256);
			}
		}

		public ExtendedObservableCollection<FichaVM> FichasVM { get; } = new ExtendedObservableCollection<FichaVM>();

		private readonly IViewServices view;
		private List<FichaTecnicaPackingDTO>? fichas;

		/// <summary>
		/// AlteraFicha and ExcluiFichas act on this selection.
		/// </summary>
		public List<FichaVM> FichasSelecionadas {
			get { return this.fichasSelecionadas; }
			set {
				if(Equals(this.fichasSelecionadas, value)) {
					return;
				}
				this.fichasSelecionadas = value;
				NotifyPropertyChanged();
			}
		}

		public FichasTecnicasPackingViewModel(IViewServices view) {
			this.view = view;
		}

		public void Atualiza() {
			// The order matters because carregaFichas reads the fichas field that recuperaFichas
			// fills. A failed fetch is shown inside recuperaFichas, and the load still runs with
			// whatever fichas held before.
			recuperaFichas();
			carregaFichas();
		}

		public void Ordena(string nomeDaPropriedade) {
			try {
				this.view.ShowWaitCursor();
				this.FichasVM.Sort(nomeDaPropriedade);
			} catch(Exception e) {
				this.view.ShowError(e);
			} finally {
				this.view.ShowDefaultCursor();
			}
		}

		public void IncluiFicha(Func<FichaTecnicaPackingDTO, bool> editaFicha) {
			try {
				if(!IsInclusaoDeFichaTecnicaPermitida) {
					throw new Exception("Sem permissão!");
				}

				// A product object with Id 0 and an empty Itens list give the editor a blank sheet
				// to fill in.
				var novaFichaTecnica = new FichaTecnicaPackingDTO { Produto = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO { Id = 0 }, Itens = new List<FichaTecnicaPackingDTO.ItemDTO>() };
				// When the editor returns false, the method ends here without reloading.
				if(!editaFicha(novaFichaTecnica)) {
					return;
				}
				Atualiza();
			} catch(Exception e) {
				this.view.ShowError(e);
			} finally {
				this.view.ShowDefaultCursor();
			}
		}

		public void AlteraFicha(Func<FichaTecnicaPackingDTO, bool> editaFichaTecnica) {
			try {
				if(!IsAlteracaoDeFichaTecnicaPermitida) {
					throw new Exception("Sem permissão!");
				}

				// Exactly one row must be selected. Selecting none, or more than one, raises an
				// error that the catch shows.
				if(FichasSelecionadas == null || !FichasSelecionadas.Any()) {
					throw new Exception("Nenhuma ficha selecionada!");
				}
				if(FichasSelecionadas.Count > 1) {
					throw new Exception("Para esta operação selecione apenas uma ficha!");
				}
				this.view.ShowWaitCursor();
				var fichaVM = FichasSelecionadas.First();
				// The sheet is fetched again by Id, so the editor gets the server's record rather
				// than the grid's copy.
				var ficha = RestClient.Get<FichaTecnicaPackingDTO>($"PackingAPI/FichasTecnicas/Ficha", fichaVM.Id);
				this.view.ShowDefaultCursor();
				if(ficha == null) {
					throw new Exception("Ficha técnica não encontrada!");
				}
				if(!editaFichaTecnica(ficha)) {
					return;
				}
				Atualiza();
			} catch(Exception e) {
				this.view.ShowError(e);
			} finally {
				this.view.ShowDefaultCursor();
			}
		}

		public void ExcluiFichas() {
			try {
				if(!IsExclusaoDeFichaTecnicaPermitida) {
					throw new Exception("Sem permissão!");
				}
				if(FichasSelecionadas == null || !FichasSelecionadas.Any()) {
					throw new Exception("Nenhuma ficha selecionada!");
				}
				if(!this.view.Confirm("Confirma a exclusão?")) {
					return;
				}
				// The Ids are collected before the call and sent as one array; for example,
				// selecting rows with Id 3 and 8 posts [3, 8].
				var idsParaExcluir = FichasSelecionadas.Select(e => e.Id).ToArray();

				this.view.ShowWaitCursor();
				RestClient.Post("PackingAPI/FichasTecnicas/ExcluiFichas", idsParaExcluir);
				this.view.ShowDefaultCursor();

				Atualiza();
			} catch(Exception e) {
				this.view.ShowError(e);
			} finally {
				this.view.ShowDefaultCursor();
			}
		}

		private void recuperaFichas() {
			try {
				this.view.ShowWaitCursor();
				this.fichas = RestClient.Get<List<FichaTecnicaPackingDTO>>("PackingAPI/FichasTecnicas");
			} catch(Exception e) {
				this.view.ShowError(e);
			} finally {
				this.view.ShowDefaultCursor();
			}
		}

		private void carregaFichas() {
			try {
				this.FichasVM.ClearAll();
				foreach(var ficha in this.fichas) {
					this.FichasVM.AddItem(new FichaVM(ficha));
				}
			} catch(Exception e) {
				this.view.ShowError(e);
			} finally {
				this.view.ShowDefaultCursor();
			}
		}

		public class FichaVM: VmBase {
			public FichaTecnicaPackingDTO Ficha { get; }
			public int Id {
				get { return Ficha.Id; }
			}
			public string Produto {
				get { return Ficha.Produto.Nome; }
			}
			public string Descricao {
				get { return Ficha.Descricao; }
			}
			public decimal PesoLiquido {
				get { return Ficha.PesoLiquido; }
			}

			public void Refresh() {
				this.notify(nameof(Id));
				this.notify(nameof(Produto));
				this.notify(nameof(Descricao));
			}

			public FichaVM(FichaTecnicaPackingDTO ficha) {
				this.Ficha = ficha;
			}
		}

		private List<FichaVM>? fichasSelecionadas;
	}
}
