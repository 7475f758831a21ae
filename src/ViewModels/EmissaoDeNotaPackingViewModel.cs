/*
 * Shows outgoing invoices as grid rows, in the same pattern as the shipment view model. Assigning
 * Notas rebuilds NotasVM with one NotaVM per DTO, and each NotaVM exposes DTO fields for the grid.
 * IncluirNota lets a caller-supplied editor fill a new DTO and appends a row only when the editor
 * returns true.
 */
namespace MiteZo.ViewModels {
	using System;
	using System.Collections.Generic;
	using DataTransfer.DTO;
	using GRBase.viewModel;
	using Presentation.Infra.Collections;

	public class EmissaoDeNotaPackingViewModel: VmBase {

		private List<NotaFiscalDeSaidaDTO> notas;
		public List<NotaFiscalDeSaidaDTO> Notas {
			get { return this.notas; }
			set {
				if(Equals(this.notas, value)) {
					return;
				}
				this.notas = value;
				NotifyPropertyChanged();
				this.NotifyAll();
				this.carregaNotas();
			}
		}

		public ExtendedObservableCollection<NotaVM> NotasVM { get; } = new ExtendedObservableCollection<NotaVM>();

		public EmissaoDeNotaPackingViewModel() {
		}

		public void IncluirNota(Func<NotaFiscalDeSaidaDTO, bool> editaNota) {
			var novaNota = new NotaFiscalDeSaidaDTO();
			// An invoice the editor saved joins the grid.
			if(editaNota(novaNota)) {
				// Only NotasVM receives the row and Notas keeps its previous contents, so a later
				// assignment of Notas rebuilds the grid from that list alone.
				this.NotasVM.AddItem(new NotaVM(novaNota));
			}
		}

		private void carregaNotas() {
			this.NotasVM.ClearAll();
			if(this.Notas == null) {
				return;
			}
			foreach(var nota in this.Notas) {
				this.NotasVM.AddItem(new NotaVM(nota));
			}
		}

		public class NotaVM: VmBase {
			private readonly NotaFiscalDeSaidaDTO nota;

			public virtual string NumeroDaNota {
				get { return this.nota.NumeroNotaFiscal; }
			}
			public virtual string Motorista {
				// Motorista is bound to the DTO's carrier name field, not to a driver name.
				get { return this.nota.NomeDaTransportadora; }
			}
			public virtual string Situacao {
				get { return nota.SituacaoNFe; }
			}
			public virtual string Placa {
				get { return nota.PlacaDoVeiculo; }
			}

#pragma warning disable CS8618 // Necessário para o compilador fazer o binding
			public NotaVM() {
			}
#pragma warning restore CS8618

			public NotaVM(NotaFiscalDeSaidaDTO nota) {
				this.nota = nota;
			}
		}
	}
}
