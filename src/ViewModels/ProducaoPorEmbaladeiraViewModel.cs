/*
 * Drives a report of production per packer. A filter of period and packing houses is edited
 * through string and id properties, validated, saved as a JSON preference and posted to a REST
 * endpoint, and the answer is flattened into one observable list for a grid. Filter edits change
 * the live object and reveal the apply/cancel buttons. AplicaFiltro snapshots the filter into
 * cloneDoFiltro and reloads, while CancelaFiltro copies that snapshot back. The list holds a
 * GrupoVM row per group, followed by an ItemVM for each item of that group, and ends with one
 * SumarioVM totalling every group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.classes;
using Presentation.Infra.Collections;
using GRBase.Interfaces;
using GRBase.viewModel;
using Infra.TypeExtension;
using Newtonsoft.Json;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels
{
    public class ProducaoPorEmbaladeiraViewModel : VmBase, ISearchable
    {
        private readonly IViewServices view;
        /// <summary>
        /// The filter being edited; the bound properties read and write straight into it.
        /// </summary>
        private FiltroDaProducaoPorEmbaladeiraDTO filtro;
        /// <summary>
        /// Last applied filter, used by CancelaFiltro to restore the live one; it is taken at
        /// start-up and on every apply that passes validation.
        /// </summary>
        private FiltroDaProducaoPorEmbaladeiraDTO cloneDoFiltro;
        private ProducaoPorEmbaladeiraDTO relatorio;
        /// <summary>
        /// Holds a WPF Visibility name as text: "Visible" after any filter edit, "Collapsed" once
        /// the filter is applied or cancelled.
        /// </summary>
        private string visibilidadeBotoesDoFiltro = "Collapsed";
        private ExtendedObservableCollection<GrupoVM> itens = new ExtendedObservableCollection<GrupoVM>();
        private List<GrupoVM> itensSelecionados;
        private string textToSearch;

        public bool IsConsultaDeLancamentosHabilitada => Login.PodeAcessar(58);

        public string VisibilidadeBotoesDoFiltro
        {
            get { return visibilidadeBotoesDoFiltro; }
            set
            {
                if (string.Equals(visibilidadeBotoesDoFiltro, value, StringComparison.Ordinal)) return;
                visibilidadeBotoesDoFiltro = value;
                notify(() => VisibilidadeBotoesDoFiltro);
            }
        }
        public string DataInicial
        {
            // DateTime.MinValue stands for an empty date and shows as an empty string, while other
            // dates render as dd/MM/yyyy.
            get { return filtro.Periodo.DataInicial == DateTime.MinValue ? string.Empty : filtro.Periodo.DataInicial.ToString("dd/MM/yyyy"); }
            set
            {
                if (string.Equals(DataInicial, value, StringComparison.Ordinal)) return;
                // The equality check above compares against the formatted current value, so
                // retyping the same date changes nothing and leaves the buttons as they were.
                filtro.Periodo.DataInicial = value.FormatAndParse();
                VisibilidadeBotoesDoFiltro = "Visible";

                // Only this field's errors are reset and re-checked, and the final-before-initial
                // rule is evaluated by validaDataFinal, from the DataFinal setter or validaFiltro.
                RemoveErrors(() => DataInicial);
                validaDataInicial();

                notify(() => DataInicial);
            }
        }
        public string DataFinal
        {
            get { return filtro.Periodo.DataFinal == DateTime.MinValue ? string.Empty : filtro.Periodo.DataFinal.ToString("dd/MM/yyyy"); }
            set
            {
                if (string.Equals(DataFinal, value, StringComparison.Ordinal)) return;
                filtro.Periodo.DataFinal = value.FormatAndParse();
                VisibilidadeBotoesDoFiltro = "Visible";

                RemoveErrors(() => DataFinal);
                validaDataFinal();

                notify(() => DataFinal);
            }
        }  
        public IEnumerable<int> IdsEmpresasSelecionadas
        {
            get { return filtro.IdsPackingHouses; }
            set
            {
                if (Equals(IdsEmpresasSelecionadas, value)) return;
                filtro.IdsPackingHouses = value;
                // Any house counts as selected when none or all are picked: with three houses
                // cached, choosing all three sets the flag the same way as choosing none.
                filtro.IsIncluirQualquerPackingHouse = !filtro.IdsPackingHouses.Any() || filtro.IdsPackingHouses.Count() == Empresas.Count;

                VisibilidadeBotoesDoFiltro = "Visible";
                notify(() => IdsEmpresasSelecionadas);
            }
        }
        public string NomesDasEmpresasSelecionadas
        {
            get { return filtro.NomesDasPackingHouses; }
            set
            {
                if (string.Equals(NomesDasEmpresasSelecionadas, value, StringComparison.Ordinal)) return;
                filtro.NomesDasPackingHouses = value;
                notify(() => NomesDasEmpresasSelecionadas);
            }
        }
        public ExtendedObservableCollection<GrupoVM> Itens
        {
            get { return itens; }
            set
            {
                if (Equals(itens, value)) return;
                itens = value;
                notify(() => Itens);
            }
        }
        public List<GrupoVM> ItensSelecionados
        {
            get { return itensSelecionados; }
            set
            {
                if (Equals(itensSelecionados, value)) return;
                itensSelecionados = value;
                notify(() => ItensSelecionados);
            }
        }

        /// <summary>
        /// Only the period is described; the packing-house choice is not listed.
        /// </summary>
        public Dictionary<string, string> DescricoesDosFiltros => new Dictionary<string, string> { { "Período: ", filtro.Periodo.Descricao } };
        /// <summary>
        /// Rebuilt from the local cache on each read and ordered by name.
        /// </summary>
        public List<EmpresaDTO> Empresas => CacheLocal.PackingHouses.OrderBy(p => p.Nome).Select(p => new EmpresaDTO { Id = p.Id, Nome = p.Nome, Ativa = p.Ativa }).ToList();
        /// <summary>
        /// Leaves out operations whose unit abbreviation, once trimmed and upper-cased, is HM.
        /// </summary>
        public List<OperacaoAgricolaDTO> Operacoes => CacheLocal.OperacoesAgricolas.Where(operacao => operacao.AbreviaturaDaUnidadeDeMedida.Trim().ToUpper() != "HM").OrderBy(operacao => operacao.Nome).ToList();

        public ProducaoPorEmbaladeiraViewModel() { }
        public ProducaoPorEmbaladeiraViewModel(IViewServices view)
        {
            this.view = view;
            inicializaFiltro();
        }
        
        /// <summary>
        /// Fetch, then rebuild; if the request fails, its error is shown and the list is rebuilt
        /// from whatever relatorio held before.
        /// </summary>
        public void Atualiza()
        {
            view.ShowWaitCursor();
            recuperaRelatorio();
            carregaRelatorio();
            view.ShowDefaultCursor();
        }
        public void AplicaFiltro()
        {
            try
            {
                // Validation errors stop the apply, leaving the buttons visible and nothing saved
                // or reloaded.
                validaFiltro();
                if (HasErrors) return;

                VisibilidadeBotoesDoFiltro = "Collapsed";
                // The snapshot is taken before the reload, so a later cancel returns to this
                // applied state even if loading fails.
                cloneDoFiltro = filtro.Clona();

                // Stored under the same key that inicializaFiltro reads, so the next start uses
                // this filter.
                Login.SetPreferencia("FiltroDaProducaoPorColaborador", JsonConvert.SerializeObject(filtro));
                Atualiza();
            }
            catch (Exception ex) { view.ShowError(ex); }
        }
        public void CancelaFiltro()
        {
            try
            {
                // Copies the snapshot's values into the live filter, then raises a notice for each
                // bound filter property so the inputs show the restored values.
                FiltroDaProducaoPorEmbaladeiraDTO.Copia(cloneDoFiltro, filtro);
                VisibilidadeBotoesDoFiltro = "Collapsed";
                notify(() => DataInicial);
                notify(() => DataFinal);
                notify(() => IdsEmpresasSelecionadas);
                notify(() => NomesDasEmpresasSelecionadas);
            }
            catch (Exception ex) { view.ShowError(ex); }
        }
        public void Ordena(string nomeDaPropriedade)
        {
            try
            {
                view.ShowWaitCursor();
                Itens.Sort(nomeDaPropriedade);
            }
            catch (Exception ex) { view.ShowError(ex); }
            finally
            {
                view.ShowDefaultCursor();
            }
        }

        private void inicializaFiltro()
        {
            // With no stored preference the filter defaults to the last seven days up to today and
            // no house chosen; a stored one is deserialized and any null part gets those same
            // defaults.
            var json = Login.GetPreferencia("FiltroDaProducaoPorColaborador");
            if (json == null)
            {
                filtro = new FiltroDaProducaoPorEmbaladeiraDTO {
                    IdsPackingHouses = new List<int>(),
                    IsIncluirQualquerPackingHouse = true,
                    NomesDasPackingHouses = "(QUALQUER)",
                    Periodo = new BasicPeriodoDTO(DateTime.Today.AddDays(-7), DateTime.Today)
                };
            }
            else
            {
                filtro = JsonConvert.DeserializeObject<FiltroDaProducaoPorEmbaladeiraDTO>(json);
                filtro.IdsPackingHouses = filtro.IdsPackingHouses ?? new List<int>();
                filtro.IsIncluirQualquerPackingHouse = filtro.IsIncluirQualquerPackingHouse;
                filtro.NomesDasPackingHouses = filtro.NomesDasPackingHouses ?? "(QUALQUER)";
                filtro.Periodo = filtro.Periodo ?? new BasicPeriodoDTO(DateTime.Today.AddDays(-7), DateTime.Today);
            }

            // The starting filter also becomes the cancel snapshot.
            cloneDoFiltro = filtro.Clona();
        }
        private void recuperaRelatorio()
        {
            try
            {
                // The whole filter is sent as the request body.
                relatorio = RestClient.Post<ProducaoPorEmbaladeiraDTO>("PackingAPI/ProducaoPorEmbaladeira", filtro);
            }
            catch (Exception ex) { view.ShowError(ex); }
        }
        private void carregaRelatorio()
        {
            try
            {
                // The list is emptied first, so each reload replaces the rows rather than
                // appending to them.
                Itens.ClearAll();

                foreach (var grupo in relatorio.Grupos)
                {
                    Itens.AddItem(new GrupoVM(grupo));
                    foreach (var item in grupo.Itens)
                        Itens.AddItem(new ItemVM(grupo, item));
                }

                // The summary row is added even when there are no groups, and its sums are then
                // zero.
                Itens.AddItem(new SumarioVM(relatorio.Grupos));
            }
            catch (Exception ex) { view.ShowError(ex); }
        }

        private void validaFiltro()
        {
            // Clears every error before re-checking both dates, so errors left from earlier edits
            // do not block the apply.
            errors.Clear();
            validaDataInicial();
            validaDataFinal();
        }
        private void validaDataInicial()
        {
            var preenchida = filtro.Periodo.DataInicial > DateTime.MinValue;
            // Dates more than forty years before today are rejected.
            var menorPermitida = DateTime.Today.AddYears(-40);

            if (!preenchida)
            {
                AddError("DataInicial", "Data não informada");
                RaiseErrorsChanged("DataInicial");
            }
            else if (filtro.Periodo.DataInicial < menorPermitida)
            {
                AddError("DataInicial", $"Data anterior a {menorPermitida:dd/MM/yyyy}");
                RaiseErrorsChanged("DataInicial");
            }
        }
        private void validaDataFinal()
        {
            var preenchida = filtro.Periodo.DataFinal > DateTime.MinValue;
            var menorPermitida = DateTime.Today.AddYears(-40);

            if (!preenchida)
            {
                AddError("DataFinal", "Data não informada");
                RaiseErrorsChanged("DataFinal");
            }
            else if (filtro.Periodo.DataFinal < menorPermitida)
            {
                AddError("DataFinal", $"Data anterior a {menorPermitida:dd/MM/yyyy}");
                RaiseErrorsChanged("DataFinal");
            }
            else if (filtro.Periodo.DataFinal < filtro.Periodo.DataInicial)
            {
                // Reached only when the final date is filled and within range; equal dates pass,
                // since the test is strictly less than.
                AddError("DataFinal", "Data anterior à inicial");
                RaiseErrorsChanged("DataFinal");
            }            
        }

        public string TextToSearch
        {
            get { return textToSearch; }
            set
            {
                if (string.Equals(textToSearch, value, StringComparison.Ordinal)) return;
                textToSearch = value;
                notify(() => TextToSearch);

                // The notice goes out before the search, so the box keeps the new text even if the
                // search throws.
                try { view.ShowWaitCursor(); Itens.Search(textToSearch); }
                catch (Exception ex) { view.ShowError(ex); }
                finally { view.ShowDefaultCursor(); }
            }
        }

        /// <summary>
        /// Group header row and base for the other row types; members that apply only per item
        /// return null so those cells stay empty, and Item is null for a header.
        /// </summary>
        public class GrupoVM : VmBase
        {
            public virtual ProducaoPorEmbaladeiraDTO.GrupoDTO Grupo { get; }
            public virtual ProducaoPorEmbaladeiraDTO.ItemDTO Item { get; }

            public virtual bool IsGrupo => true;
            public virtual int? IdEmbaladeira => Grupo.IdEmbaladeira;
            public virtual string NomeDaEmbaladeira => Grupo.NomeDaEmbaladeira;
            public virtual DateTime? DataDeReferencia => null;
            public virtual decimal ProducaoKg => Grupo.ProducaoKg;
            public virtual decimal? MetaProducaoKg => null;
            public virtual decimal ProducaoAcimaDaMetaKg => Grupo.ProducaoAcimaDaMetaKg;
            public virtual decimal? ValorPremioPorKg => null;
            public virtual decimal ValorPremioTotal => Grupo.ValorPremioTotal;

            public GrupoVM() { }
            public GrupoVM(ProducaoPorEmbaladeiraDTO.GrupoDTO grupo)
            {
                Grupo = grupo;
                Item = null;
            }
        }
        public class ItemVM : GrupoVM
        {
            /// <summary>
            /// These overrides have their own backing, so the constructor below sets them, while
            /// the base's Grupo and Item stay null.
            /// </summary>
            public override ProducaoPorEmbaladeiraDTO.GrupoDTO Grupo { get; }
            public override ProducaoPorEmbaladeiraDTO.ItemDTO Item { get; }

            public override bool IsGrupo => false;
            public override int? IdEmbaladeira => Grupo.IdEmbaladeira;
            public override string NomeDaEmbaladeira => Grupo.NomeDaEmbaladeira;
            public override DateTime? DataDeReferencia => Item.DataDeReferencia;
            public override decimal ProducaoKg => Item.ProducaoKg;
            public override decimal? MetaProducaoKg => Item.MetaProducaoKg;
            public override decimal ProducaoAcimaDaMetaKg => Item.ProducaoAcimaDaMetaKg;
            public override decimal? ValorPremioPorKg => Item.ValorPremioPorKg;
            public override decimal ValorPremioTotal => Item.ValorPremioTotal;

            public ItemVM(ProducaoPorEmbaladeiraDTO.GrupoDTO grupo, ProducaoPorEmbaladeiraDTO.ItemDTO item)
            {
                Grupo = grupo;
                Item = item;
            }
        }
        /// <summary>
        /// Grand-total row: IsGrupo stays true from the base and Grupo is null, and every base
        /// member that reads Grupo is overridden here.
        /// </summary>
        public class SumarioVM : GrupoVM
        {
            private IEnumerable<ProducaoPorEmbaladeiraDTO.GrupoDTO> grupos { get; }

            public override int? IdEmbaladeira => null;
            public override string NomeDaEmbaladeira => null;
            public override DateTime? DataDeReferencia => null;
            /// <summary>
            /// Recomputed on each read from the group totals, so groups of 100 and 250 kg give 350.
            /// </summary>
            public override decimal ProducaoKg => grupos.Sum(i => i.ProducaoKg);
            public override decimal? MetaProducaoKg => null;
            public override decimal ProducaoAcimaDaMetaKg => grupos.Sum(g => g.ProducaoAcimaDaMetaKg);
            public override decimal? ValorPremioPorKg => null;
            public override decimal ValorPremioTotal => grupos.Sum(i => i.ValorPremioTotal);

            public SumarioVM(IEnumerable<ProducaoPorEmbaladeiraDTO.GrupoDTO> grupos)
            {
                this.grupos = grupos;
            }
        }
    }
}
