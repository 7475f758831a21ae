/*
 * Edits a packing product's technical sheet: the product, description, net weight, and packaging
 * items with quantities. All values are written straight into the FichaTecnicaPackingDTO passed
 * in. Product and packaging choices come from the stock item cache. Item rows are wrapped in
 * ItemVM, which validates its own quantity. Salva runs every field rule plus each row's quantity
 * rule, merges the row errors into this view model, and posts the sheet only when none remain.
 */
using DataTransfer.DTO;
using static Facilities.Caches.Cache;
using GRBase.Interfaces;
using GRBase.viewModel;
using Infra.TypeExtension;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Constants.VO;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels
{
	public class FichaTecnicaPackingViewModel: VmBase
	{
		private readonly IViewServices viewServices;
		private readonly FichaTecnicaPackingDTO ficha;
		private ItemDeEstoqueDTO produto;
		private bool isModoConsulta;

		#region READ/WRITE PROPERTIES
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

		public int IdGrupoEmbalagens
		{
			get
			{
				// Read from the system parameters on every access. Embalagens evaluates it once
				// per cached item while filtering.
				return ParametroDeSistemaCache.ValorDeParametroAsInt("ID_GRUPO_EMBALAGENS_PACKING");
			}
		}

		public List<ItemDeEstoqueDTO> Produtos
		{
			get
			{
				return ItemDeEstoqueCache.Itens.Where(p => p.Tipo == TipoDeEstoqueVO.ProdutoDePackingHouse).OrderBy(p => p.Nome).ToList();
			}
		}

		public List<ItemDeEstoqueDTO> Embalagens
		{
			get
			{
				return ItemDeEstoqueCache.Itens.Where(f => f.Ativo && f.Grupo.Id == IdGrupoEmbalagens).ToList();
			}
		}

		public ItemDeEstoqueDTO Produto
		{
			get
			{
				// The result of the cache lookup is kept in produto. The IdProduto setter clears
				// it so the next read looks up the new id.
				return produto ??= ItemDeEstoqueCache.Consulta(ficha.Produto.Id);
			}
		}

		public int IdProduto
		{
			get => ficha.Produto.Id;
			set
			{
				if (IdProduto == value) return;
				ficha.Produto.Id = value;
				// produto must be cleared before Produto is read. Otherwise the previous product's
				// name would be copied into the sheet.
				produto = null;
				ficha.Produto.Nome = Produto?.Nome;
				validaProduto();
				Notify(nameof(NomeDoProduto));
				NotifyAll();
			}
		}

		public string NomeDoProduto
		{
			get
			{
				return ficha.Produto.Nome;
			}
		}

		public string Descricao
		{
			get => ficha.Descricao;
			set
			{
				if (string.Equals(Descricao, value)) return;
				// Empty input is stored as null and other text is trimmed. The equality check
				// above compares against the stored value, so typing "abc " after "abc" still gets
				// through it and stores "abc" again.
				ficha.Descricao = string.IsNullOrEmpty(value) ? null : value.Trim();
				validaDescricao();
				NotifyAll();
			}
		}

		public decimal PesoLiquido
		{
			get => ficha.PesoLiquido;
			set
			{
				if(PesoLiquido.Equals(value)) return;
				ficha.PesoLiquido = value;
				validaPesoLiquido();
				NotifyAll();
			}
		}

		public ExtendedObservableCollection<ItemVM> ItensVM { get; } = new();
		#endregion

		#region METHODS
		public FichaTecnicaPackingViewModel(IViewServices viewServices, FichaTecnicaPackingDTO ficha, bool isModoConsulta)
		{
			this.viewServices = viewServices;
			this.ficha = ficha;
			IsModoConsulta = isModoConsulta;
			viewServices.ShowDefaultCursor();
		}

		public void AdicionaItens(Func<List<ItemDeEstoqueDTO>, List<ItemDeEstoqueDTO>> adicionaItens)
		{
			// The callback receives the active packaging items and returns the chosen ones, or
			// null to cancel.
			var itens = adicionaItens(Embalagens);
			if (itens == null) return;
			foreach (var item in itens)
			{
				// Each chosen item becomes a new row with Id 0 and quantity 1, copying the stock
				// item's id, name and unit. Choosing the same item twice adds two rows.
				var itemDTO = new FichaTecnicaPackingDTO.ItemDTO()
				{
					Id = 0,
					Quantidade = 1,
					ItemDeEstoque = new FichaTecnicaPackingDTO.ItemDeEstoqueDTO()
					{
						Id = item.Id,
						Nome = item.Nome,
						UnidadeDeMedida = new FichaTecnicaPackingDTO.UnidadeDeMedidaDTO()
						{
							Id = item.IdUnidade,
							Abreviatura = item.Unidade.Abreviatura
						}
					}
				};

				ficha.Itens.Add(itemDTO);
			}

			// Rebuilds every row from ficha.Itens, so ItemVM instances created earlier are
			// replaced.
			CarregaItensDaFicha();
		}

		public void RemoveItem(ItemVM itemVM)
		{
			try
			{
				// ItemVM.Item is the same object held in ficha.Itens. Removing it from both the
				// DTO and the display collection keeps them aligned.
				ficha.Itens.Remove(itemVM.Item);
				ItensVM.RemoveItem(itemVM);
			}
			catch (Exception ex)
			{
				viewServices.ShowError(ex);
			}
		}

		public bool Salva()
		{
			try
			{
				// When any error exists, validaFormulario throws. The catch shows "O formulário
				// contém erros!" and returns false.
				validaFormulario();
				if (HasErrors) return false;
				viewServices.ShowWaitCursor();
				RestClient.Post("PackingAPI/FichasTecnicas/SalvaFicha", ficha);
				return true;
			}
			catch (Exception ex)
			{
				viewServices.ShowError(ex);
				return false;
			}
			finally
			{
				viewServices.ShowDefaultCursor();
			}
		}

		public void CarregaItensDaFicha()
		{
			ItensVM.ClearAll();
			if (ficha == null) return;
			foreach (var item in ficha.Itens)
			{
				ItensVM.AddItem(new ItemVM(item));
			}
		}

		private void validaFormulario()
		{
			errors.Clear();
			validaProduto();
			validaDescricao();
			validaPesoLiquido();

			// Row errors are copied into this view model's errors, so an invalid quantity on any
			// row blocks saving.
			foreach (var item in ItensVM)
			{
				item.ValidaQuantidade();
				AddErrors(item.GetErrors());
			}

			if (errors.Any())
				throw new Exception("O formulário contém erros!");
		}

		private void validaProduto()
		{
			RemoveErrors(nameof(IdProduto));

			try
			{
				if (ficha.Produto.Id == 0)
				{
					AddError(nameof(IdProduto), "Informação obrigatória");
					RaiseErrorsChanged(nameof(IdProduto));
				}
			}
			catch(Exception ex)
			{
				viewServices.ShowError(ex);
			}
			finally
			{
				viewServices.ShowDefaultCursor();
			}
		}

		private void validaDescricao()
		{
			bool isDescricaoEmUso()
			{
				// The wait cursor set here is reset by the finally in validaDescricao.
				viewServices.ShowWaitCursor();
				var existentFicha = RestClient.Get<FichaTecnicaPackingDTO>("PackingAPI/FichasTecnicas/FichaPelaDescricao", ficha.Descricao);
				// A sheet found with the same Id is the one being edited, so it is not a conflict.
				// For example, editing sheet 5 and finding sheet 5 passes, but finding sheet 8
				// fails.
				return existentFicha != null && existentFicha.Id != ficha.Id;
			}

			try
			{
				RemoveErrors(nameof(Descricao));
				if (string.IsNullOrWhiteSpace(ficha.Descricao))
				{
					AddError(nameof(Descricao), "Informação obrigatória");
					RaiseErrorsChanged(nameof(Descricao));
				}
				else if (!ficha.Descricao.IsAsciiReceitaFederal())
				{
					AddError(nameof(Descricao), "Caracteres especiais não são permitidos");
					RaiseErrorsChanged(nameof(Descricao));
				}
				else if (isDescricaoEmUso())
				{
					AddError(nameof(Descricao), "Descrição já utilizada");
					RaiseErrorsChanged(nameof(Descricao));
				}
			}
			catch (Exception ex)
			{
				viewServices.ShowError(ex);
			}
			finally
			{
				viewServices.ShowDefaultCursor();
			}
		}

		private void validaPesoLiquido()
		{
			RemoveErrors(nameof(PesoLiquido));
			if (ficha.PesoLiquido <= 0)
			{
				AddError(nameof(PesoLiquido), "Deve ser maior que zero");
				RaiseErrorsChanged(nameof(PesoLiquido));
			}
		}
		#endregion

		#region CLASSES
		public class ItemVM: VmBase
		{
			public FichaTecnicaPackingDTO.ItemDTO Item { get; }

			public int Id
			{
				get
				{
					return Item.ItemDeEstoque.Id;
				}
			}

			public string Produto
			{
				get
				{
					return Item.ItemDeEstoque.Nome;
				}
			}

			public decimal Quantidade
			{
				get
				{
					return Item.Quantidade;
				}
				set
				{
					if (Quantidade.Equals(value)) return;
					Item.Quantidade = value;
					ValidaQuantidade();
					NotifyAll();
				}
			}

			public ItemVM(FichaTecnicaPackingDTO.ItemDTO item)
			{
				Item = item;
			}

			public void ValidaQuantidade()
			{
				RemoveErrors(nameof(Quantidade));
				// The valid range is above 0 up to 999999999 inclusive. For example, 0.5 passes,
				// while 0 and 1000000000 fail.
				if (Quantidade <= 0 || Quantidade > 999999999)
				{
					AddError(nameof(Quantidade), "Quantidade inválida");
					RaiseErrorsChanged(nameof(Quantidade));
				}
			}
		}
		#endregion
	}
}
