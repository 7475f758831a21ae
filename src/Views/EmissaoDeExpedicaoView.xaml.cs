/*
 * Dialog that edits an ExpedicaoPackingDTO through its view model and opens SelecaoDePalletsView
 * as a child picker when pallets are to be added. The view model receives AdicionaPallets as a
 * callback, so the pallet list goes from the view model to the picker and the chosen pallets come
 * back through it. Saving closes the dialog with a true result only when Salva succeeds.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DataTransfer.DTO;
using GRBase;

namespace MiteZo.Views
{
    public partial class EmissaoDeExpedicaoView : Window
    {
        private readonly MiteZo.ViewModels.EmissaoDeExpedicaoViewModel viewModel;

        public EmissaoDeExpedicaoView(ExpedicaoPackingDTO expedicao)
        {
            InitializeComponent();

            viewModel = new MiteZo.ViewModels.EmissaoDeExpedicaoViewModel(new ViewServices(), expedicao);
            DataContext = viewModel;
        }

        public List<PalletDaProducaoPackingDTO>? AdicionaPallets(List<PalletDaProducaoPackingDTO> pallets)
        {
            SelecaoDePalletsView selecao = new(pallets)
            {
                Owner = this
            };

            bool? result = selecao.ShowDialog();
            // Any close other than OK, including a null result, returns null, so the caller can
            // tell a cancellation from an empty selection.
            if (result != true)
            {
                return null;
            }

            return selecao.ItensSelecionados;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            
            btSalvar.Focus();
            this.btSalvar_Click(sender, e);
        }

        private void btSalvar_Click(object sender, RoutedEventArgs e)
        {
            if (btSalvar.IsDefault && !btSalvar.IsFocused)
            {
                btSalvar.Focus();
            }

            bool sucesso = viewModel.Salva();
            if (sucesso)
            {
                DialogResult = true;
            }
        }
        
        private void btEditarPallets_Click(object sender, RoutedEventArgs e)
        {
            viewModel.AdicionaPallets(AdicionaPallets);
        }
    }
}
