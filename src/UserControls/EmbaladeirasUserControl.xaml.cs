/*
 * Hosts a grid of packers whose actions, from buttons, keys, double click and menu items, all go
 * to one view model. Insert and change pass EditaEmbaladeira as a callback, so the view model
 * supplies the record and this control only shows the modal editor. Grid selection and sort
 * requests are copied into the view model, and the view model and the exports share one view
 * services object.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using DataTransfer.DTO;
using GRBase;
using GRBase.Views;
using MiteZo.Views;
using MiteZo.ViewModels;

namespace MiteZo.UserControls
{
    /// <summary>
    /// Interaction logic for EmbaladeirasUserControl.xaml
    /// </summary>
    public partial class EmbaladeirasUserControl
    {
        /// <summary>
        /// Window handle set as owner of each editor dialog, so the dialog is modal to that window
        /// and stays above it.
        /// </summary>
        private readonly IntPtr parentOwner;
        private readonly EmbaladeirasViewModel viewModel;
        private readonly ViewServices viewServices = new ViewServices();

        public EmbaladeirasUserControl(IntPtr parentOwner)
        {
            this.parentOwner = parentOwner;
            viewModel = new EmbaladeirasViewModel(viewServices);
            InitializeComponent();
            DataContext = viewModel;
        }

        public bool EditaEmbaladeira(EmbaladeiraDTO embaladeira)
        {
            var view = new EmbaladeiraView(embaladeira, false);
            var windowInteropHelper = new WindowInteropHelper(view);
            windowInteropHelper.Owner = parentOwner;
            // A null dialog result is treated the same as a cancelled edit.
            return view.ShowDialog() ?? false;
        }

        private void view_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keys mirror the buttons: Insert adds, Delete removes, F2 changes and F5 refreshes;
            // any other key is left alone.
            switch (e.Key)
            {
                case Key.Insert:
                    viewModel.IncluiEmbaladeira(EditaEmbaladeira);
                    break;
                case Key.Delete:
                    viewModel.ExcluiEmbaladeiras();
                    break;
                case Key.F2:
                    viewModel.AlteraEmbaladeira(EditaEmbaladeira);
                    break;
                case Key.F5:
                    viewModel.Atualiza();
                    break;
            }
        }

        private void gridEmbaladeiras_OnSorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid's own sort, so the row order comes only
            // from the view model.
            e.Handled = true;
            
            viewModel.Ordena(e.Column.SortMemberPath);

            // Copies the direction chosen by the view model back onto the column so the header
            // arrow matches the actual order.
            e.Column.SortDirection = viewModel.EmbaladeirasVM.SortDirection;
        }

        private void gridEmbaladeiras_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewModel.AlteraEmbaladeira(EditaEmbaladeira);
        }

        private void gridEmbaladeiras_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Replaces the whole selected list on every change; the cast requires every selected
            // row to be an EmbaladeiraVM.
            viewModel.EmbaladeirasSelecionadas =
                gridEmbaladeiras.SelectedItems.Cast<EmbaladeirasViewModel.EmbaladeiraVM>().ToList();
        }

        private void miExportarParaExcel_OnClick(object sender, RoutedEventArgs e)
        {
            ExportacaoDeGrid.ParaExcel(gridEmbaladeiras, "Embaladeiras", viewModel.TextToSearch, viewServices);
        }

        private void miExportarParaPdf_OnClick(object sender, RoutedEventArgs e)
        {
            ExportacaoDeGrid.ParaPdf(gridEmbaladeiras, "Embaladeiras", viewModel.TextToSearch, viewServices);
        }

        private void btAtualizar_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.Atualiza();
        }

        private void btSelecionarColunas_OnClick(object sender, RoutedEventArgs e)
        {
            // The control's type name is passed with the grid to identify this screen to the
            // column dialog; the layout is refreshed only when that dialog returns true.
            var view = new SelecaoDeColunasView(gridEmbaladeiras, this.GetType().Name);
            if (view.ShowDialog() == true) gridEmbaladeiras.UpdateLayout();
        }

        private void btIncluir_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.IncluiEmbaladeira(EditaEmbaladeira);
        }

        private void btAlterar_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.AlteraEmbaladeira(EditaEmbaladeira);
        }

        private void btExcluir_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.ExcluiEmbaladeiras();
        }

    }
}
