/*
 * Lets the user move pallets between an available list and a selected list. The constructor fills
 * PalletsParaSelecao from the given items. IncluiItensNaSelecao and RemoveItensDaSelecao move
 * items in either direction, and AplicaSelecao reports whether at least one pallet was chosen.
 * TextoBusca filters the available list, and IdsSelecionados exposes the Ids of the chosen
 * pallets.
 */
namespace MiteZo.ViewModels {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using DataTransfer.DTO;
	using GRBase.Interfaces;
	using GRBase.viewModel;
	using Presentation.Infra.Collections;

	public class SelecaoDePalletsViewModel: VmBase {
		private readonly IViewServices view;

		private string textoBusca;

		public string TextoBusca {
			get { return this.textoBusca; }
			set {
				if(string.Equals(this.textoBusca, value, StringComparison.Ordinal)) {
					return;
				}
				this.textoBusca = value;
				NotifyPropertyChanged();
				// Each change of text, compared ordinally, reruns the search on the available list
				// only.
				buscaItens();
			}
		}

		public ExtendedBindingList<PalletDaProducaoPackingDTO> PalletsParaSelecao { get; } = new ExtendedBindingList<PalletDaProducaoPackingDTO>();
		public ExtendedBindingList<PalletDaProducaoPackingDTO> PalletsSelecionados { get; } = new ExtendedBindingList<PalletDaProducaoPackingDTO>();

		/// <summary>
		/// A new list is built on every read from the current selected pallets.
		/// </summary>
		public IEnumerable<int> IdsSelecionados { get { return this.PalletsSelecionados.Select(d => d.Id).ToList(); } }

		public SelecaoDePalletsViewModel(IViewServices view, IEnumerable<PalletDaProducaoPackingDTO> itens) {
			this.view = view;
			this.PalletsParaSelecao.Replace(itens.ToList());
		}

		public void OrdenaPalletsParaSelecao(string nomeDaPropriedade) {
			this.PalletsParaSelecao.Sort(nomeDaPropriedade);
		}

		public void OrdenaPalletsSelecionados(string nomeDaPropriedade) {
			this.PalletsSelecionados.Sort(nomeDaPropriedade);
		}

		public void IncluiItensNaSelecao(IEnumerable<PalletDaProducaoPackingDTO> itensAMover) {
			try {
				// Change events are switched off during the move so the bound grids don't refresh
				// once per pallet. Afterwards events come back on, and ResetBindings refreshes
				// each grid once with the final contents.
				this.PalletsParaSelecao.RaiseListChangedEvents = false;
				this.PalletsSelecionados.RaiseListChangedEvents = false;
				foreach(var pallet in itensAMover) {
					this.PalletsSelecionados.AddItem(pallet);
					this.PalletsParaSelecao.RemoveItem(pallet);
				}
				this.PalletsParaSelecao.RaiseListChangedEvents = true;
				this.PalletsSelecionados.RaiseListChangedEvents = true;
				// Only the receiving list is sorted, by technical sheet description in ascending
				// order; the list losing items keeps its order.
				this.PalletsSelecionados.Sort(nameof(PalletDaProducaoPackingDTO.DescricaoDaFichaTecnica), ListSortDirection.Ascending);
				this.PalletsParaSelecao.ResetBindings();
				this.PalletsSelecionados.ResetBindings();
				// IdsSelecionados is computed, so it needs an explicit notification after the
				// move.
				this.notify(nameof(IdsSelecionados));
			} catch(Exception e) {
				this.view.ShowError(e);
			}
		}

		public void RemoveItensDaSelecao(IEnumerable<PalletDaProducaoPackingDTO> itensARemover) {
			try {
				this.PalletsParaSelecao.RaiseListChangedEvents = false;
				this.PalletsSelecionados.RaiseListChangedEvents = false;
				foreach(var pallet in itensARemover) {
					this.PalletsParaSelecao.AddItem(pallet);
					this.PalletsSelecionados.RemoveItem(pallet);
				}
				this.PalletsParaSelecao.RaiseListChangedEvents = true;
				this.PalletsSelecionados.RaiseListChangedEvents = true;
				// This mirrors the include path: the available list receives the pallets and is
				// the one re-sorted.
				this.PalletsParaSelecao.Sort(nameof(PalletDaProducaoPackingDTO.DescricaoDaFichaTecnica), ListSortDirection.Ascending);
				this.PalletsParaSelecao.ResetBindings();
				this.PalletsSelecionados.ResetBindings();
				this.notify(nameof(IdsSelecionados));
			} catch(Exception e) {
				this.view.ShowError(e);
			}
		}

		public bool AplicaSelecao() {
			if(this.PalletsSelecionados.Any()) {
				return true;
			} else {
				// The method shows the message and returns false, so the caller can tell that no
				// pallet was chosen.
				this.view.ShowError("Nenhum pallet selecionado!");
				return false;
			}
		}

		private void buscaItens() {
			try {
				this.view.ShowWaitCursor();
				this.PalletsParaSelecao.Search(this.textoBusca);
			} catch(Exception e) {
				this.view.ShowError(e);
			} finally {
				this.view.ShowDefaultCursor();
			}
		}
	}
}
