/*
 * Lets the user scan boxes onto a production pallet and export the scanned list. A barcode reader
 * types into tbLeitor, and each read is parsed here into an origin pallet id and a box number
 * before going to the view model. The view model owns the box list and its persistence, and the
 * grid is bound to it through DataContext. PDF and Excel exports show a wait cursor, report any
 * exception through ViewServices, and always restore the default cursor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Facilities.classes;
using DataTransfer.DTO;
using ExcelUtility;
using GRBase;
using MiteZo.Interfaces;
using MiteZo.ViewModels;
using PdfUtility;

namespace MiteZo.Views {
    public partial class BipagemDeCaixasView : Window, IBipagemDeCaixasView {
        private readonly BipagemDeCaixasViewModel viewModel;
        private readonly ViewServices viewServices = new ViewServices();

        public BipagemDeCaixasView(PalletDaProducaoPackingDTO pallet) {
            InitializeComponent();
            viewModel = new BipagemDeCaixasViewModel(pallet);
            Title = $"Bipagem de caixas do pallet {pallet.NumeroDoPallet}";
            Height = SystemParameters.WorkArea.Height * 0.85;
            DataContext = viewModel;
        }

        private void window_Loaded(object sender, RoutedEventArgs e) {
            tbLeitor.Focus();
        }

        private void btSalvar_Click(object sender, RoutedEventArgs e) {
            // Moves focus onto the save button so that input bindings that update on lost focus
            // push their values before Salva reads them, which matters when Enter fires the
            // default button while a text box still has focus.
            if(btSalvar.IsDefault && !btSalvar.IsFocused)
                btSalvar.Focus();
            if(viewModel.Salva())
                DialogResult = true;
        }

        private void tbLeitor_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Only Enter and Tab, which a reader usually sends after a code, end a read; any other
            // key reaches the text box unchanged.
            if(e.Key != Key.Return && e.Key != Key.Tab)
                return;

            var valorLido = tbLeitor.Text.Trim();
            // The box is cleared before parsing, so a read that fails to parse is discarded
            // silently and the field is ready for the next scan.
            tbLeitor.Clear();

            var partesDoValor = valorLido.Split('-');
            // A read such as "12-3" adds box 3 of pallet 12, while "12-3-4", "abc" or an empty
            // read adds nothing.
            if(partesDoValor.Length == 2 && int.TryParse(partesDoValor[0], out var idPalletOrigem) && int.TryParse(partesDoValor[1], out var numeroDaCaixa))
                viewModel.AdicionaCaixa(idPalletOrigem, numeroDaCaixa);

            // Marked handled even when nothing was added, so a Tab from the reader does not move
            // focus out of the scan field.
            e.Handled = true;
        }

        private void btExcluirCaixa_OnClick(object sender, RoutedEventArgs e) {
            // Each row's delete button has that row's CaixaVM as its DataContext; any other
            // context gives null here.
            var caixa = ((FrameworkElement)sender).DataContext as BipagemDeCaixasViewModel.CaixaVM;
            viewModel.ExcluiCaixa(caixa);
        }

        private void btExportarPdf_OnClick(object sender, RoutedEventArgs e) {
            try {
                viewServices.ShowWaitCursor();
                // The view model builds the PDF as a stream, which is saved to a file and then
                // opened in the viewer.
                var pdfStream = viewModel.GeraPdf();
                var file = FileWriter.Write(pdfStream);
                PdfViewer.View(file);
            }
            catch (Exception exception) {
                viewServices.ShowError(exception);
            }
            finally {
                viewServices.ShowDefaultCursor();
            }
        }

        private void btExportarExcel_OnClick(object sender, RoutedEventArgs e) {
            try {
                viewServices.ShowWaitCursor();
                var filters = new List<string> {
                    $"Pallet: {viewModel.NumeroDoPallet}",
                    $"Caixas: {viewModel.CaixasVM.Count}",
                };
                // The exported sheet gets the pallet number and box count as filter lines, and the
                // delete column is hidden while the grid is read.
                executaSemColunaDeExclusao(() => {
                    var filePath = new WpfDataGridExcelWriter().Write(gridCaixas, Title, null, null, null, filters);
                    Process.Start(filePath);
                });
            }
            catch(Exception exception) {
                viewServices.ShowError(exception);
            }
            finally {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Runs the action with the grid's first column collapsed, on the assumption that column 0
        /// holds the delete buttons. The finally block makes the column visible again even if the
        /// action throws.
        /// </summary>
        private void executaSemColunaDeExclusao(Action acao) {
            var coluna = gridCaixas.Columns[0];
            coluna.Visibility = Visibility.Collapsed;
            try {
                acao.Invoke();
            }
            finally {
                coluna.Visibility = Visibility.Visible;
            }
        }

    }
}
