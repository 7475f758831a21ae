/*
 * Edit dialog for a delivery confirmation. Pallet selection goes through a callback that the view
 * model receives and invokes, and that callback opens SelecaoDePalletsView as a child dialog.
 * Releasing Enter anywhere in the window runs the same save path as the save button.
 */
using DataTransfer.DTO;
using GRBase;
using MiteZo.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace MiteZo.Views {
    public partial class EmissaoDeConfirmacaoDeEntregaView: Window {
        private readonly EmissaoDeConfirmacaoDeEntregaViewModel viewModel;

        public EmissaoDeConfirmacaoDeEntregaView(ConfirmacaoDeEntregaPackingDTO confirmacao) {
            InitializeComponent();
            viewModel = new EmissaoDeConfirmacaoDeEntregaViewModel(new ViewServices(), confirmacao);
            DataContext = viewModel;
        }

        /// <summary>
        /// Returns the pallets chosen in the selection dialog, or null when that dialog is
        /// cancelled or closed without a true result.
        /// </summary>
        public List<PalletDaProducaoPackingDTO> AdicionaPallets(List<PalletDaProducaoPackingDTO> pallets) {
            var selecaoDePalletsView = new SelecaoDePalletsView(pallets) { Owner = this };
            var resultado = selecaoDePalletsView.ShowDialog();
            return resultado.GetValueOrDefault() ? selecaoDePalletsView.ItensSelecionados : null;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e) {
            // Only the Enter key triggers a save here, and focus moves to the save button first so
            // bound fields commit their values.
            if(e.Key != Key.Return)
                return;
            btSalvar.Focus();
            btSalvar_Click(sender, e);
        }

        private void btSalvar_Click(object sender, RoutedEventArgs e) {
            if(btSalvar.IsDefault && !btSalvar.IsFocused)
                btSalvar.Focus();
            if(viewModel.Salva())
                DialogResult = true;
        }

        private void btEditarPallets_Click(object sender, RoutedEventArgs e) {
            // The method group is passed as a delegate, so the view model decides when to open the
            // selection dialog and how to use the list it returns.
            viewModel.AdicionaPallets(AdicionaPallets);
        }

    }
}
