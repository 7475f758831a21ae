/*
 * Hosts the technical-sheet register grid and turns keyboard, mouse, menu and button events into
 * calls on CadastroDeFichasTecnicasViewModel, which it creates, loads and binds as DataContext.
 * Edits go through EditaFicha, passed as a callback to the view model's include and alter methods,
 * so the view model chooses what to edit while this control opens the modal dialog. The grid's
 * selection is pushed into the view model on every change, and sorting is handed to the view
 * model's collection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataTransfer.DTO;
using GRBase;
using GRBase.Views;
using MiteZo.ViewModels;
using MiteZo.Views;

namespace MiteZo.UserControls
{
    /// <summary>
    /// Interaction logic for CadastroDeFichasTecnicasUserControl.xaml
    /// </summary>
    public partial class CadastroDeFichasTecnicasUserControl : UserControl
    {
        private readonly IntPtr parentOwner;
        /// <summary>
        /// One ViewServices instance is shared by the view model and the export calls, so cursor
        /// changes and error messages from both go through the same object.
        /// </summary>
        private readonly ViewServices viewServices = new ViewServices();
        private readonly CadastroDeFichasTecnicasViewModel viewModel;

        public CadastroDeFichasTecnicasUserControl(IntPtr parentOwner)
        {
            this.parentOwner = parentOwner;
            viewModel = new CadastroDeFichasTecnicasViewModel(viewServices);
            // Loads the list before InitializeComponent and before DataContext is set, so the grid
            // binds to an already filled collection.
            viewModel.Atualiza();
            InitializeComponent();
            DataContext = viewModel;
        }

        public bool EditaFicha(FichaTecnicaPackingDTO ficha)
        {
            var view = new FichaTecnicaView(ficha, false);
            // The helper assigns the native handle as the dialog's owner, keeping the modal window
            // above the host window that parentOwner identifies.
            new System.Windows.Interop.WindowInteropHelper(view) { Owner = parentOwner };

            // A closed or cancelled dialog yields null or false, both returned as false, which
            // tells the view model not to reload.
            return view.ShowDialog().GetValueOrDefault();
        }

        private void view_OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Insert: viewModel.IncluiFicha(EditaFicha); return;
                case Key.Delete: viewModel.ExcluiFichas(); return;
                case Key.F2: viewModel.AlteraFicha(EditaFicha); return;
                case Key.F5: viewModel.Atualiza(); return;
            }
        }

        private void gridFichas_OnSorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid's own sort; the view model's collection
            // is sorted instead, and the column arrow is then set from the collection's resulting
            // SortDirection.
            e.Handled = true;

            viewModel.Ordena(e.Column.SortMemberPath);
            e.Column.SortDirection = viewModel.FichasVM.SortDirection;
        }

        private void gridFichas_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewModel.AlteraFicha(EditaFicha);
        }

        private void gridFichas_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new list is built on every change, so the setter's reference comparison always
            // sees a different instance and raises its notification.
            viewModel.FichasSelecionadas = gridFichas.SelectedItems.Cast<CadastroDeFichasTecnicasViewModel.FichaVM>().ToList();
        }
        
        private void miExportarParaExcel_OnClick(object sender, RoutedEventArgs e)
        {
            ExportacaoDeGrid.ParaExcel(gridFichas, "Cadastro de Fichas Técnicas", viewModel.TextToSearch, viewServices);
        }

        private void miExportarParaPdf_OnClick(object sender, RoutedEventArgs e)
        {
            ExportacaoDeGrid.ParaPdf(gridFichas, "Cadastro de Fichas Técnicas", viewModel.TextToSearch, viewServices);
        }

        private void btAtualizar_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.Atualiza();
        }

        private void btSelecionarColunas_OnClick(object sender, RoutedEventArgs e)
        {
            var selecaoDeColunasView = new SelecaoDeColunasView(gridFichas, GetType().Name);

            if (selecaoDeColunasView.ShowDialog().GetValueOrDefault())
                gridFichas.UpdateLayout();
        }

        private void btIncluir_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.IncluiFicha(EditaFicha);
        }

        private void btAlterar_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.AlteraFicha(EditaFicha);
        }

        private void btExcluir_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.ExcluiFichas();
        }
    }
}
