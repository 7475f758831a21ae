/*
 * Edits one EmbaladeiraDTO passed in by the caller. Every property reads and writes straight
 * through to that object, so the caller sees the changes even if Salva is never called. Setting
 * the employee or packing house id also fills the matching display name from a lookup list. Nome
 * and the employee id are validated each time they change. Salva reruns both rules and posts the
 * object only when no errors remain.
 */
using DataTransfer.DTO;
using static Facilities.Caches.Cache;
using GRBase.Interfaces;
using GRBase.viewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels
{
	public class EmbaladeiraViewModel: VmBase
	{
		private readonly IViewServices viewServices;
		private readonly EmbaladeiraDTO embaladeira;

		#region READ/WRITE PROPERTIES
		private bool isModoConsulta;
		public bool IsModoConsulta
		{
			get { return isModoConsulta; }
			set
			{
				if (isModoConsulta == value) return;
				isModoConsulta = value;
				NotifyAll();
			}
		}

		public bool IsAtivo
		{
			get
			{
				return embaladeira.IsAtivo;
			}
			set
			{
				if (IsAtivo == value) return;
				embaladeira.IsAtivo = value;
				NotifyAll();
			}
		}

		public string Nome
		{
			get
			{
				return embaladeira.Nome;
			}
			set
			{
				if (string.Equals(Nome, value)) return;
				embaladeira.Nome = value;
				validaNome();
				NotifyAll();
			}
		}

		public int? IdFuncionario
		{
			get
			{
				return embaladeira.IdFuncionario;
			}
			set
			{
				if (IdFuncionario.Equals(value)) return;
				embaladeira.IdFuncionario = value;
				// The name is looked up in Funcionarios, which is re-sorted from the cache on
				// every read. An id with no match leaves NomeDoFuncionario null, and CopiaNome
				// will then refuse to copy.
				embaladeira.NomeDoFuncionario = embaladeira.IdFuncionario == null ? null : Funcionarios.FirstOrDefault(f => f.Id == embaladeira.IdFuncionario.Value)?.Nome;
				validaFuncionario();
				NotifyAll();
			}
		}

		public int? IdPackingHouse
		{
			get
			{
				return embaladeira.IdPackingHouse;
			}
			set
			{
				if (IdPackingHouse.Equals(value)) return;
				embaladeira.IdPackingHouse = value;
				// Same lookup as for the employee, but against PackingHouses. A null id, or an id
				// missing from the list, clears the name.
				embaladeira.NomeDaPackingHouse = embaladeira.IdPackingHouse == null ? null : PackingHouses.FirstOrDefault(f => f.Id == embaladeira.IdPackingHouse.Value)?.Nome;
				NotifyAll();
			}
		}

		private List<PackingHouseDTO> packingHouses;
		public List<PackingHouseDTO> PackingHouses
		{
			get
			{
				// The list is fetched once, on first read, and kept. Later reads return the same
				// list without calling the service again.
				if (packingHouses == null)
				{
					packingHouses = RestClient.Get<List<PackingHouseDTO>>("PackingAPI/PackingHouses");
				}
				return packingHouses;
			}
		}

		public List<ClienteFornecedorDTO> Funcionarios
		{
			get
			{
				return ClienteFornecedorCache.Funcionarios
					.OrderBy(f => f.Nome)
					.ToList();
			}
		}
		#endregion

		#region METHODS
		public EmbaladeiraViewModel(IViewServices viewServices, EmbaladeiraDTO embaladeira, bool isModoConsulta)
		{
			this.viewServices = viewServices;
			this.embaladeira = embaladeira;
			IsModoConsulta = isModoConsulta;
			viewServices.ShowDefaultCursor();
		}

		public void CopiaNome()
		{
			// NomeDoFuncionario is filled by the IdFuncionario setter, or arrives already set in
			// the DTO.
			if (embaladeira.NomeDoFuncionario == null)
			{
				viewServices.ShowInfo("Para esta operação, selecione primeiro o funcionário!");
				return;
			}

			embaladeira.Nome = embaladeira.NomeDoFuncionario;
			// The field is written directly instead of through the Nome setter, so only Nome is
			// notified and validation has to be called explicitly.
			notify(nameof(Nome));
			validaNome();
		}

		public bool Salva()
		{
			try
			{
				validaFormulario();
				// validaFormulario records errors without throwing, so HasErrors is the only gate
				// before posting.
				if (HasErrors) return false;
				viewServices.ShowWaitCursor();
				RestClient.Post("PackingAPI/Embaladeiras/SalvaEmbaladeira", embaladeira);
				return true;
			}
			catch (Exception ex)
			{
				viewServices.ShowError(ex);
				return false;
			}
			finally
			{
				// Restores the cursor on success, on failure and on the early return for
				// validation errors.
				viewServices.ShowDefaultCursor();
			}
		}

		private void validaFormulario()
		{
			// Clearing every error first drops errors held under any other key. Only the name and
			// employee rules are run again.
			errors.Clear();
			validaNome();
			validaFuncionario();
		}

		private void validaNome()
		{
			bool isNomeEmUso()
			{
				return false;
			}

			RemoveErrors(nameof(Nome));
			if (string.IsNullOrWhiteSpace(embaladeira.Nome))
			{
				AddError(nameof(Nome), "Informação obrigatória");
				RaiseErrorsChanged(nameof(Nome));
			}
			else if (isNomeEmUso())
			{
				AddError(nameof(Nome), "Nome já utilizado");
				RaiseErrorsChanged(nameof(Nome));
			}
		}

		private void validaFuncionario()
		{
			bool isFuncionarioEmUso()
			{
				return false;
			}

			RemoveErrors(nameof(IdFuncionario));

			if (embaladeira.IdFuncionario != null && isFuncionarioEmUso())
			{
				AddError(nameof(IdFuncionario), "Funcionário já vinculado a outra embaladeira");
				RaiseErrorsChanged(nameof(IdFuncionario));
			}

			// An id of 0 counts as missing, the same as null. For example, IdFuncionario = 0 adds
			// "É necessário vincular um(a) funcionário(a)!".
			if (embaladeira.IdFuncionario == null || embaladeira.IdFuncionario == 0)
			{
				AddError(nameof(IdFuncionario), "É necessário vincular um(a) funcionário(a)!");
				RaiseErrorsChanged(nameof(IdFuncionario));
			}
		}
		#endregion
	}
}
