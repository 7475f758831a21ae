/*
 * Shows a list of shipment DTOs as a grid of row view models. Assigning Expedicoes raises change
 * notifications and then rebuilds ExpedicoesVM from scratch. Each DTO is wrapped in an ExpedicaoVM
 * whose read-only properties read straight from that DTO. EditarExpedicao hands a new, empty DTO
 * to a caller-supplied editor.
 */
namespace MiteZo.ViewModels {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DataTransfer.DTO;
	using GRBase.viewModel;
	using Presentation.Infra.Collections;

	public class ConfirmacaoDeEntregaViewModel: VmBase {

		private List<ExpedicaoPackingDTO> expedicoes;
		public List<ExpedicaoPackingDTO> Expedicoes {
			get { return this.expedicoes; }
			set {
				// List<T> uses reference equality, so only assigning a different list instance (or
				// null) triggers the rebuild; changing items inside the same list does not.
				if(Equals(this.expedicoes, value)) {
					return;
				}
				this.expedicoes = value;
				NotifyPropertyChanged();
				this.NotifyAll();
				this.carregaExpedicoes();
			}
		}

		public ExtendedObservableCollection<ExpedicaoVM> ExpedicoesVM { get; } = new ExtendedObservableCollection<ExpedicaoVM>();

		public ConfirmacaoDeEntregaViewModel() {
		}

		public void EditarExpedicao(Func<ExpedicaoPackingDTO, bool> editaExpedicao) {
			var novaExpedicao = new ExpedicaoPackingDTO();
			editaExpedicao(novaExpedicao);
		}

		private void carregaExpedicoes() {
			// The grid is cleared before the null check, so assigning null leaves an empty grid
			// instead of the previous rows.
			this.ExpedicoesVM.ClearAll();
			if(this.Expedicoes == null) {
				return;
			}
			foreach(var expedicao in this.Expedicoes) {
				this.ExpedicoesVM.AddItem(new ExpedicaoVM(expedicao));
			}
		}

		public class ExpedicaoVM: VmBase {
			private readonly ExpedicaoPackingDTO expedicao;

			public virtual string Origem {
				get { return this.expedicao.NomeDaPackingHouseDeOrigem; }
			}
			public virtual string Motorista {
				get { return this.expedicao.NomeDoMotorista; }
			}
			public virtual string Destino {
				get { return this.expedicao.NomeDoArmazemDeDestino; }
			}
			public virtual string Placa {
				get { return expedicao.PlacaDoVeiculo; }
			}
			public virtual int NumeroDePallets {
				// The count is taken again on each read, so it follows the DTO's current Pallets.
				get { return expedicao.Pallets.Count(); }
			}

#pragma warning disable CS8618 // Necessário para o compilador fazer o binding
			public ExpedicaoVM() {
			}
#pragma warning restore CS8618

			public ExpedicaoVM(ExpedicaoPackingDTO expedicao) {
				this.expedicao = expedicao;
			}
		}
	}
}
