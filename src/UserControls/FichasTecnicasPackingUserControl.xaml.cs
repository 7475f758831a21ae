/*
 * Hosts the packing technical-sheet grid and turns user input into calls on
 * FichasTecnicasPackingViewModel, which owns the list, the selection, the sorting and the search
 * text. Buttons, keys and double-click all route to the same view-model methods. For insert and
 * edit, the view model receives EditaFicha as a callback, so the modal editor opens from here
 * while the view model decides what happens with the result. The grid's selection and sort events
 * feed state back into the view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using DataTransfer.DTO;
using GRBase;
using GRBase.Views;
using MiteZo.ViewModels;
using MiteZo.Views;

namespace MiteZo.UserControls
{
    public partial class FichasTecnicasPackingUserControl : UserControl
    {
        private readonly ViewServices viewServices = new ViewServices();
        /// <summary>
        /// Native handle of the host window, set as owner of the edit dialogs so they open above
        /// it.
        /// </summary>
        private readonly nint parentOwner;
        private readonly FichasTecnicasPackingViewModel packingViewModel;

        public FichasTecnicasPackingUserControl(nint parentOwner)
        {
            this.parentOwner = parentOwner;
            packingViewModel = new FichasTecnicasPackingViewModel(viewServices);
            // The first load runs before InitializeComponent, so the data is already in place when
            // DataContext is assigned and the bindings first resolve.
            packingViewModel.Atualiza();

            InitializeComponent();

            DataContext = packingViewModel;
        }

        /// <summary>
        /// Callback handed to the view model: shows the sheet modally and returns true only when
        /// the dialog closes with a true result, because a null DialogResult becomes false.
        /// </summary>
        public bool EditaFicha(FichaTecnicaPackingDTO ficha)
        {
            var fichaView = new FichaTecnicaPackingView(ficha, false);
            new WindowInteropHelper(fichaView).Owner = parentOwner;
            return fichaView.ShowDialog().GetValueOrDefault();
        }

        /// <summary>
        /// Insert, Delete, F2 and F5 mirror the include, delete, edit and refresh buttons, and any
        /// other key is ignored here.
        /// </summary>
        private void view_OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Insert: packingViewModel.IncluiFicha(EditaFicha); break;
                case Key.Delete: packingViewModel.ExcluiFichas(); break;
                case Key.F2: packingViewModel.AlteraFicha(EditaFicha); break;
                case Key.F5: packingViewModel.Atualiza(); break;
            }
        }
        private void gridFichas_OnSorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid from sorting its own view, so the order
            // comes only from the view model, and the column arrow is then copied from the
            // direction the view model chose.
            e.Handled = true;
            packingViewModel.Ordena(e.Column.SortMemberPath);
            e.Column.SortDirection = packingViewModel.FichasVM.SortDirection;
        }
        private void gridFichas_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            packingViewModel.AlteraFicha(EditaFicha);
        }
        private void gridFichas_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Replaces the view model's selection with a new list on every change, so delete and
            // edit act on the rows highlighted at that moment.
            packingViewModel.FichasSelecionadas = gridFichas.SelectedItems.Cast<FichasTecnicasPackingViewModel.FichaVM>().ToList();
        }

        private void miExportarParaExcel_OnClick(object sender, RoutedEventArgs e)
        {
            ExportacaoDeGrid.ParaExcel(gridFichas, "Fichas Técnicas", packingViewModel.TextToSearch, viewServices);
        }
        private void miExportarParaPdf_OnClick(object sender, RoutedEventArgs e)
        {
            ExportacaoDeGrid.ParaPdf(gridFichas, "Fichas Técnicas", packingViewModel.TextToSearch, viewServices);
        }
        private void btAtualizar_OnClick(object sender, RoutedEventArgs e)
        {
            packingViewModel.Atualiza();
        }
        private void btSelecionarColunas_OnClick(object sender, RoutedEventArgs e)
        {
            // The column chooser is keyed by this control's type name, and the grid is re-laid out
            // only when the dialog confirms.
            if (new SelecaoDeColunasView(gridFichas, GetType().Name).ShowDialog().GetValueOrDefault())
                gridFichas.UpdateLayout();
        }
        private void btIncluir_OnClick(object sender, RoutedEventArgs e)
        {
           packingViewModel.IncluiFicha(EditaFicha);
        }
        private void btAlterar_OnClick(object sender, RoutedEventArgs e)
        {
            packingViewModel.AlteraFicha(EditaFicha);
        }
        private void btExcluir_OnClick(object sender, RoutedEventArgs e)
        {
            packingViewModel.ExcluiFichas();
        }
    }
}
