/*
 * Builds a bar chart that ranks packers by production for one date and one packing house. At
 * construction the filter is loaded from a saved user preference, or from defaults, and it is then
 * edited through DataDaProducao and IdPackingHouse. Applying the filter validates it, snapshots
 * it, saves it as JSON and reloads the ranking. Cancelling copies the snapshot back. Atualiza
 * fetches the ranking DTO from the REST API and turns it into the Embaladeiras bar values and the
 * Rotulos axis labels, while LabelsFormatter writes each bar's box and kilogram totals.
 */
namespace MiteZo.ViewModels {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DataTransfer.DTO;
	using Facilities.classes;
	using Facilities.Caches;
	using GRBase;
	using GRBase.Interfaces;
	using GRBase.viewModel;
	using Infra.TypeExtension;
	using LiveChartsCore;
	using LiveChartsCore.Defaults;
	using LiveChartsCore.Kernel;
	using LiveChartsCore.SkiaSharpView;
	using LiveChartsCore.SkiaSharpView.Painting;
	using LiveChartsCore.Themes;
	using WebserviceClients.Rest;

	public class RankingDasEmbaladeirasViewModel: VmBase {
		private readonly IViewServices viewServices = new ViewServices();
		/// <summary>
		/// This is the working copy bound to the filter fields; cloneDoFiltro holds the last
		/// applied or loaded state.
		/// </summary>
		private FiltroDoRankingDasEmbaladeirasDTO filtro;
		private FiltroDoRankingDasEmbaladeirasDTO cloneDoFiltro;

		public bool IsConsultaDeLancamentosHabilitada {
			get {
				return Login.PodeAcessar(58);
			}
		}

		/// <summary>
		/// The view binds these string values, "Visible" and "Collapsed", directly; any edit to a
		/// filter field switches the filter buttons to "Visible".
		/// </summary>
		public string VisibilidadeBotoesDoFiltro {
			get { return this.visibilidadeBotoesDoFiltro; }
			set {
				if(this.visibilidadeBotoesDoFiltro == value) {
					return;
				}
				this.visibilidadeBotoesDoFiltro = value;
				NotifyPropertyChanged();
			}
		}

		public string DataDaProducao {
			get {
				// DateTime.MinValue means no date and is shown as empty text; any other date is
				// shown as day, month and four-digit year separated by slashes.
				if(this.filtro.DataDaProducao != DateTime.MinValue) {
					return this.filtro.DataDaProducao.ToString("dd/MM/yyyy");
				} else {
					return string.Empty;
				}
			}
			set {
				// The value is compared with the formatted text, so retyping the same date in the
				// same format does nothing.
				if(string.Equals(DataDaProducao, value, StringComparison.Ordinal)) {
					return;
				}
				this.filtro.DataDaProducao = MyDate.FormatAndParse(value);
				this.VisibilidadeBotoesDoFiltro = "Visible";
				// The field's errors are cleared and checked again on each edit, so the message
				// follows the latest text.
				RemoveErrors("DataDaProducao");
				validaDataDaProducao();
				NotifyPropertyChanged();
			}
		}

		public int IdPackingHouse {
			get {
				return this.filtro.IdPackingHouse;
			}
			set {
				if(IdPackingHouse == value) {
					return;
				}
				this.filtro.IdPackingHouse = value;
				this.VisibilidadeBotoesDoFiltro = "Visible";
				NotifyPropertyChanged();
			}
		}

		public EmbaladeiraVM[] Embaladeiras {
			get { return this.embaladeiras; }
			set {
				if(Equals(this.embaladeiras, value)) {
					return;
				}
				this.embaladeiras = value;
				NotifyPropertyChanged();
			}
		}

		public string[] Rotulos {
			get { return this.rotulos; }
			set {
				if(Equals(this.rotulos, value)) {
					return;
				}
				this.rotulos = value;
				NotifyPropertyChanged();
			}
		}

		public List<EmpresaDTO> Empresas {
			get {
				return CacheLocal.PackingHouses.OrderBy(p => p.Nome).Select(p => new EmpresaDTO { Id = p.Id, Nome = p.Nome, Ativa = p.Ativa }).ToList();
			}
		}

		public List<OperacaoAgricolaDTO> Operacoes {
			get {
				// Operations measured in "HM" are left out. The unit is trimmed and upper-cased
				// before the comparison, so " hm" is excluded too.
				return CacheLocal.OperacoesAgricolas.Where(operacao => operacao.AbreviaturaDaUnidadeDeMedida.Trim().ToUpper() != "HM").OrderBy(operacao => operacao.Nome).ToList();
			}
		}

		public RankingDasEmbaladeirasViewModel() {
			this.inicializaFiltro();
		}

		public void Atualiza() {
			this.viewServices.ShowWaitCursor();
			this.recuperaRanking();
			this.carregaRanking();
			this.viewServices.ShowDefaultCursor();
		}

		public void AplicaFiltro() {
			try {
				this.validaFiltro();
				if(HasErrors) {
					return;
				}
				this.VisibilidadeBotoesDoFiltro = "Collapsed";
				// The snapshot is taken only after validation passes, so CancelaFiltro returns to
				// the last applied filter, or to the one loaded at construction.
				this.cloneDoFiltro = this.filtro.Clona();
				Login.SetPreferencia("FiltroDoRankingDasEmbaladeiras", Newtonsoft.Json.JsonConvert.SerializeObject(this.filtro));
				this.Atualiza();
			} catch(Exception e) {
				this.viewServices.ShowError(e);
			}
		}

		public void CancelaFiltro() {
			try {
				// The snapshot is copied into the existing filter object rather than replacing it.
				// Notifications are then raised for both fields so the bound controls show the
				// restored values.
				FiltroDoRankingDasEmbaladeirasDTO.Copia(this.cloneDoFiltro, this.filtro);
				this.VisibilidadeBotoesDoFiltro = "Collapsed";
				this.notify("IdPackingHouse");
				RemoveErrors("DataDaProducao");
				validaDataDaProducao();
				this.notify("DataDaProducao");
			} catch(Exception e) {
				this.viewServices.ShowError(e);
			}
		}

		public Func<ChartPoint, string> LabelsFormatter {
			get { return this.labelsFormatter; }
			set {
				if(Equals(this.labelsFormatter, value)) {
					return;
				}
				this.labelsFormatter = value;
				NotifyPropertyChanged();
			}
		}

		private void inicializaFiltro() {
			string? json = Login.GetPreferencia("FiltroDoRankingDasEmbaladeiras", null);
			if(json == null) {
				// Without a saved preference, the filter starts at packing house 1 and today's
				// date.
				this.filtro = new FiltroDoRankingDasEmbaladeirasDTO { IdPackingHouse = 1, DataDaProducao = DateTime.Today };
			} else {
				this.filtro = Newtonsoft.Json.JsonConvert.DeserializeObject<FiltroDoRankingDasEmbaladeirasDTO>(json);
			}
			this.cloneDoFiltro = this.filtro.Clona();
		}

		private void recuperaRanking() {
			try {
				this.ranking = RestClient.Get<RankingDasEmbaladeirasDTO>("PackingAPI/RankingDasEmbaladeiras", this.filtro.DataDaProducao, filtro.IdPackingHouse);
			} catch(Exception e) {
				this.viewServices.ShowError(e);
			}
		}

		private void carregaRanking() {
			try {
				var embaladeiras = new EmbaladeiraVM[this.ranking.Embaladeiras.Count];
				var rotulos = new string[this.ranking.Embaladeiras.Count];
				for(int i = 0; i < this.ranking.Embaladeiras.Count; i++) {
					embaladeiras[i] = new EmbaladeiraVM(this.ranking.Embaladeiras[i]);
					// Only the first ten bars (indexes 0 to 9) get "Id - Nome" labels; from the
					// eleventh bar on, the label is just the Id. For example, index 10 with Id 42
					// gets "42".
					rotulos[i] = i <= 9 ? $"{this.ranking.Embaladeiras[i].Id} - {this.ranking.Embaladeiras[i].Nome}" : $"{this.ranking.Embaladeiras[i].Id}";
				}
				// Assigned once filled, so the bars built at the change see the values.
				this.Embaladeiras = embaladeiras;
				this.Rotulos = rotulos;
			} catch(Exception e) {
				this.viewServices.ShowError(e);
			}
		}

		private void validaFiltro() {
			// All earlier errors are cleared before checking, so only current problems remain.
			this.errors.Clear();
			validaDataDaProducao();
		}

		private void validaDataDaProducao() {
			var dataDaProducaoEValida = this.filtro.DataDaProducao > DateTime.MinValue;
			// Dates earlier than 40 years before today are rejected, while MinValue is reported as
			// a missing date instead.
			var dataMinimaDoFiltro = DateTime.Today.AddYears(-40);
			if(!dataDaProducaoEValida) {
				AddError("DataDaProducao", "Data não informada");
				RaiseErrorsChanged("DataDaProducao");
			} else if(this.filtro.DataDaProducao < dataMinimaDoFiltro) {
				AddError("DataDaProducao", $"Data anterior a {dataMinimaDoFiltro:dd/MM/yyyy}");
				RaiseErrorsChanged("DataDaProducao");
			}
		}

		private static string getLabel(ChartPoint point) {
			// The cast assumes each chart point's data source is an EmbaladeiraVM and throws
			// otherwise.
			EmbaladeiraVM embaladeira = (EmbaladeiraVM)point.Context.DataSource;

			return $"{embaladeira.Embaladeira.ProducaoCaixas} Cx - {embaladeira.Embaladeira.ProducaoKg} Kg";
		}

		private string visibilidadeBotoesDoFiltro = "Collapsed";
		private Func<ChartPoint, string> labelsFormatter = getLabel;

		RankingDasEmbaladeirasDTO ranking;
		private EmbaladeiraVM[] embaladeiras;
		private string[] rotulos;

		public class EmbaladeiraVM: ObservableValue {
			public RankingDasEmbaladeirasDTO.EmbaladeiraDTO Embaladeira { get; }

			public int Id {
				get { return Embaladeira.Id; }
			}

			public string Nome {
				get { return Embaladeira.Nome; }
			}

			/// <summary>
			/// A new paint in the first MaterialDesign500 colour is created on each read, so every
			/// bar gets the same colour.
			/// </summary>
			public SolidColorPaint Paint {
				get { return new SolidColorPaint(ColorPalletes.MaterialDesign500[0].AsSKColor()); }
			}

			public EmbaladeiraVM(RankingDasEmbaladeirasDTO.EmbaladeiraDTO embaladeira): base() {
				this.Embaladeira = embaladeira;
				// The bar height is the kilogram production, converted from decimal to double for
				// ObservableValue.
				this.Value = (double)embaladeira.ProducaoKg;
			}
		}
	}
}
