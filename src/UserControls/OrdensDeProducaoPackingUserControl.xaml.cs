/*
 * A WPF user control that serves as the view for packing production orders, paired with
 * OrdensDeProducaoPackingViewModel. The constructor builds the view model, passes this control to
 * it, and makes it the DataContext. The view model can then call back through the interface's
 * Edita/Consulta/Captura methods to open modal editors and get a confirm flag or a number. Button
 * clicks, key presses and grid or tree selections are forwarded to the view model. The one
 * exception is the embaladeiras PDF export, which is built here from a grid in the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using DataTransfer.DTO;
using Facilities.classes;
using GRBase;
using GRBase.generico;
using GRBase.generico.Views;
using MiteZo.Interfaces;
using MiteZo.ViewModels;
using MiteZo.Views;
using GRVendas.Views;
using Presentation.Infra.Tree;
using PdfUtility;

using WinForms = System.Windows.Forms;

namespace MiteZo.UserControls
{
    public partial class OrdensDeProducaoPackingUserControl : UserControl, IOrdensDeProducaoPackingUserControl
    {
        /// <summary>
        /// Native handle of the host window, given as owner to every WPF dialog this control opens,
        /// so the dialogs stay tied to the host.
        /// </summary>
        private readonly IntPtr parentOwner;
        private readonly OrdensDeProducaoPackingViewModel viewModel;
        private readonly ViewServices viewServices = new ViewServices();

        public OrdensDeProducaoPackingUserControl(IntPtr parentOwner)
        {
            this.parentOwner = parentOwner;
            // The view model receives this control, so the view model can open dialogs through the
            // interface methods without knowing about any window types.
            viewModel = new OrdensDeProducaoPackingViewModel(this);
            // DataContext is set before InitializeComponent, so the XAML bindings find the view
            // model when the elements are created.
            DataContext = viewModel;
            InitializeComponent();
        }

        public bool EditaOrdem(OrdemDeProducaoPackingDTO ordem)
        {
            var view = new OrdemDeProducaoPackingView(ordem);

            // The helper object is thrown away, but setting Owner fixes the native owner on the
            // window itself before it is shown.
            new WindowInteropHelper(view) { Owner = parentOwner };

            // ShowDialog returns a nullable bool; GetValueOrDefault turns null (the window closed
            // without a DialogResult) into false, so only an explicit confirm gives true.
            return view.ShowDialog().GetValueOrDefault();
        }

        public bool EditaEntradaDeMateriaPrima(EntradaDeMateriaPrimaPackingDTO entrada)
        {
            var view = new EntradaDeMateriaPrimaView(entrada);

            new WindowInteropHelper(view) { Owner = parentOwner };

            return view.ShowDialog().GetValueOrDefault();
        }

        public bool EditaNotaFiscalDeSaida(NotaFiscalDeSaidaDTO nota)
        {
            // This editor is a Windows Forms form, so it is disposed by using and judged by the
            // WinForms DialogResult; no owner handle is set on it, unlike the WPF dialogs.
            using var view = new NotaFiscalDeSaidaView(nota, false);

            view.ShowDialog();

            return view.DialogResult == WinForms.DialogResult.OK;
        }

        public bool EditaExpedicao(ExpedicaoPackingDTO expedicao)
        {
            var view = new EmissaoDeExpedicaoView(expedicao);

            new WindowInteropHelper(view) { Owner = parentOwner };

            return view.ShowDialog().GetValueOrDefault();
        }

        public bool EditaDescartes(DescarteDeMateriaPrimaPackingDTO descarte)
        {
            var view = new DescartesPackingView(descarte);

            new WindowInteropHelper(view) { Owner = parentOwner };

            return view.ShowDialog().GetValueOrDefault();
        }
        
        public bool EditaConfirmacaoDeEntrega(ConfirmacaoDeEntregaPackingDTO confirmacao)
        {
            var view = new EmissaoDeConfirmacaoDeEntregaView(confirmacao);

            new WindowInteropHelper(view) { Owner = parentOwner };

            return view.ShowDialog().GetValueOrDefault();
        }

        /// <summary>
        /// The history dialog gets only the order id, so it loads its own data; the returned flag
        /// has the same meaning as in the editors.
        /// </summary>
        public bool ConsultaConfirmacoesDeEntrega(int idOrdemDeProducao)
        {
            var view = new HistoricoDeConfirmacoesPackingView(idOrdemDeProducao);

            new WindowInteropHelper(view) { Owner = parentOwner };

            return view.ShowDialog().GetValueOrDefault();
        }

        /// <summary>
        /// Returns the edited number only when the dialog ends with OK, or null on cancel or close,
        /// so callers can tell "no change" apart from a value.
        /// </summary>
        public int? EditaNumero(int numero, string titulo)
        {
            // The range passed is 1 to int.MaxValue, so zero and negative numbers cannot be
            // returned as a value.
            using (var view = new EdicaoDeNumeroInteiroView(titulo, numero, 1, int.MaxValue))
            {
                if (view.ShowDialog() == WinForms.DialogResult.OK)
                {
                    return view.Numero;
                }
            }

            return null;
        }

        public bool EditaParametrosDeCriacaoDeNovosPallets(ParametrosDeCriacaoDePalletsDTO parametros)
        {
            var view = new CriacaoDePalletsView(parametros);

            new WindowInteropHelper(view) { Owner = parentOwner };

            return view.ShowDialog().GetValueOrDefault();
        }

        /// <summary>
        /// Works like the other WPF editors: the dialog gets the pallet object itself, and the
        /// caller gets back only whether it was confirmed.
        /// </summary>
        public bool CapturaCodigosDasCaixas(PalletDaProducaoPackingDTO pallet)
        {
            var view = new BipagemDeCaixasView(pallet);

            new WindowInteropHelper(view) { Owner = parentOwner };

            return view.ShowDialog().GetValueOrDefault();
        }

        /// <summary>
        /// PreviewKeyDown tunnels, so Insert, Delete and F5 reach this handler before child
        /// controls see them. e.Handled is not set, so the children still receive the key
        /// afterwards. All other keys are ignored here.
        /// </summary>
        private void view_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Insert:
                    viewModel.IncluiOrdem();
                    break;
                case Key.Delete:
                    viewModel.ExcluiOrdens();
                    break;
                case Key.F5:
                    viewModel.AtualizaArvore();
                    break;
            }
        }

        private void gridOrdens_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each selection change copies every selected row into a new list. The cast assumes
            // every row in gridOrdens is an OrdemDeProducaoVM.
            viewModel.OrdensSelecionadas = gridOrdens.SelectedItems.Cast<OrdensDeProducaoPackingViewModel.OrdemDeProducaoVM>().ToList();
        }

        private void btAtualizar_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.AtualizaArvore();
        }

        private void btAtualizarDetalhes_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.AtualizaDetalhesDaOrdem();
        }

        private void btIncluir_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.IncluiOrdem();
        }

        private void btGerarNotaFiscal_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.GeraNotaFiscalDeSaida();
        }

        private void btAlterar_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.AlteraOrdem();
        }

        private void btExcluir_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.ExcluiOrdens();
        }

        private void btGerarEtiquetas_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.ImprimeEtiquetasDasEmbaladeiras();
        }

        private void btEditarDescartes_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.EditaDescartes();
        }

        private void btExportarNotaDeRemessaParaPdf_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.ExportaNotaDeRemessaParaPdf();
        }

        private void btIncluiExpedicao_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.IncluiExpedicao();
        }

        private void btIncluirEntradaDeMateriaPrima_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.IncluiEntradaDeMateriaPrima();
        }

        private void btRemoverEntradaDeMateriaPrima_OnClick(object sender, RoutedEventArgs e)
        {
            // The remove button sits inside a row template, so its DataContext is that row's
            // entry. If it is not an EntradaDeMateriaPrimaVM, `as` yields null and null is passed
            // on.
            var vm = ((FrameworkElement)sender).DataContext as OrdensDeProducaoPackingViewModel.EntradaDeMateriaPrimaVM;

            viewModel.RemoveEntradaDeMateriaPrima(vm);
        }

        private void btEditarConfirmacaoDeEntrega_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.EditaConfirmacaoDeEntrega();
        }
        
        private void btConsultarHistoricoDeConfirmacoes_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.ConsultaConfirmacoesDeEntrega();
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Yields null when the selection is cleared or the selected item is not a TreeItem.
            viewModel.NodeSelecionado = treeView.SelectedItem as TreeItem;
        }

        //Mouse enter e leave para mudar o cursor do mouse quando estiver passando sobre o gridSplitter
        private void gridSplitter_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, which is why MouseLeave must reset
            // it to null.
            Mouse.OverrideCursor = Cursors.SizeWE;
        }

        private void gridSplitter_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void btImprimirProducaoDasEmbaladeiras_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the print setup dialog is cancelled, the handler returns before the wait
                // cursor is shown. The finally block still runs and restores the default cursor.
                using var fconfig = new FConfiguraImpressao();
                if (fconfig.ShowDialog() != WinForms.DialogResult.OK)
                {
                    return;
                }

                viewServices.ShowWaitCursor();

                // The paper size is passed on as the combo box index, not as a size. Landscape is
                // chosen only when the orientation text is exactly "Paisagem"; any other text
                // means portrait.
                var indiceDoPapel = fconfig.cbPapel.SelectedIndex;
                var paisagem = fconfig.cbOrientacao.Text == "Paisagem";

                // These key/value pairs become the PDF header. They read the order id, date and
                // packing house from the view model's current CabecalhoVM, so an order's details
                // must already be loaded.
                var cabecalho = new Dictionary<string, string>
                {
                    ["Ordem de Produção"] = viewModel.CabecalhoVM.Id.ToString(),
                    ["Data"] = viewModel.CabecalhoVM.Data.ToString("dd/MM/yyyy"),
                    ["Packing House"] = viewModel.CabecalhoVM.PackingHouse,
                };

                // The grid control itself is rendered into the PDF, so the output shows what
                // gridProducaoDasEmbaladeiras currently displays.
                var pdfStream = WpfPdfBuilder.Build(indiceDoPapel, gridProducaoDasEmbaladeiras, "Produção das Embaladeiras", cabecalho, Presentation.Infra.Context.Context.NomeDoAplicativo, paisagem);

                // The stream is written to a file, and the file written is then opened in the
                // viewer.
                PdfViewer.View(FileWriter.Write(pdfStream));
            }
            catch (Exception exception)
            {
                // Any failure in setup, PDF building or viewing is shown to the user instead of
                // propagating. The finally block resets the cursor in every case.
                viewServices.ShowError(exception);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// The pallet handlers pass no arguments, so they act only on the state the view model
        /// already holds.
        /// </summary>
        private void btCriarPallets_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.CriaPallets();
        }

        private void btRemoverCaixasDosPallets_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.RemoveCaixasDosPallets();
        }

        private void btCapturarCodigosDasCaixas_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.CapturaCodigosDasCaixas();
        }

        private void btImprimirEtiquetasDosPallets_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.ImprimeEtiquetasDosPallets();
        }

        private void btExcluirPallets_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.ExcluiPallets();
        }
    }
}
