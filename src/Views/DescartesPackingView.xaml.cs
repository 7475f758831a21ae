/*
 * Edit dialog for a raw material discard, with all fields bound to the view model. Saving closes
 * the dialog with a true result only when the view model's Salva succeeds.
 */
using DataTransfer.DTO;
using MiteZo.ViewModels;
using System.Windows;

namespace MiteZo.Views {
    public partial class DescartesPackingView: Window {
        private readonly DescartesPackingViewModel viewModel;

        public DescartesPackingView(DescarteDeMateriaPrimaPackingDTO descarte) {
            InitializeComponent();
            viewModel = new DescartesPackingViewModel(descarte);
            DataContext = viewModel;
        }

        private void btSalvar_Click(object sender, RoutedEventArgs e) {
            // Focus moves to the button first so pending text box bindings are committed before
            // saving.
            if(btSalvar.IsDefault && !btSalvar.IsFocused)
                btSalvar.Focus();
            if(viewModel.Salva())
                DialogResult = true;
        }
    }
}
