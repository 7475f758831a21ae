/*
 * Holds the packers of a production order and wraps each one in a read-only EmbaladeiraVM for
 * display. It also tracks which wrappers the user has toggled as selected. Assigning Embaladeiras
 * rebuilds EmbaladeirasVM, and the permission flags check the logged-in user's access codes.
 */
using DataTransfer.DTO;
using Facilities.classes;
using GRBase.viewModel;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiteZo.ViewModels
{
	public class EmbaladeirasDeOrdemDeProducaoViewModel: VmBase
	{
		#region READ ONLY PROPERTIES
		public Func<bool> AtribuiVisibilidadeDasColunas;
		public bool IsInclusaoPermitida
		{
			get
			{
				return Login.PodeAcessar(1259);
			}
		}
		public bool IsAlteracaoPermitida
		{
			get
			{
				return Login.PodeAcessar(1260);
			}
		}
		public bool IsExclusaoPermitida
		{
			get
			{
				return Login.PodeAcessar(1261);
			}
		}
		#endregion

		#region READ/WRITE PROPERTIES
		private List<EmbaladeiraDTO> embaladeiras;
		public List<EmbaladeiraDTO> Embaladeiras
		{
			get { return embaladeiras; }
			set
			{
				// Equals on two lists compares references. Assigning the same list again does
				// nothing, but a new list with the same contents rebuilds every wrapper.
				if (Equals(embaladeiras, value)) return;
				embaladeiras = value;
				NotifyAll();
				carregaEmbaladeiras();
			}
		}

		private List<EmbaladeiraVM> embaladeirasSelecionadas = new();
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

		public class EmbaladeiraVM: VmBase
		{
			private readonly EmbaladeiraDTO embaladeira;

			public virtual int Id
			{
				get
				{
					return embaladeira.Id;
				}
			}

			public virtual string NomeDaEmbaladeira
			{
				get
				{
					return embaladeira.Nome;
				}
			}

			public EmbaladeiraVM()
			{
			}

			public EmbaladeiraVM(EmbaladeiraDTO embaladeira)
			{
				this.embaladeira = embaladeira;
			}
		}

		/// <summary>
		/// Toggles membership: an item already in the list is removed, and any other item is
		/// appended. The list is changed in place, so the EmbaladeirasSelecionadas setter and its
		/// NotifyAll do not run.
		/// </summary>
		public void AdicionarOuRemoverSelecao(EmbaladeiraVM item)
		{
			if (EmbaladeirasSelecionadas.Contains(item))
			{
				EmbaladeirasSelecionadas.Remove(item);
				return;
			}

			EmbaladeirasSelecionadas.Add(item);
		}

		public void GerarEtiquetas()
		{
		}

		private void carregaEmbaladeiras()
		{
			// The collection is cleared before the null check, so setting Embaladeiras to null
			// leaves the display empty.
			EmbaladeirasVM.ClearAll();

			if (Embaladeiras == null) return;

			foreach (var embaladeira in Embaladeiras)
			{
				EmbaladeirasVM.AddItem(new EmbaladeiraVM(embaladeira));
			}
		}
	}
}
