/*
 * The window that hosts FichaTecnicaViewModel. It loads the sheet's rows before binding and
 * supplies the item picker dialog as the callback for adding items. The Enter key and the save
 * button both save, and the dialog result is set to true only after a successful save.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DataTransfer.DTO;
using GRBase.selecao.Views;
using MiteZo.ViewModels;

namespace MiteZo.Views
{
    public partial class FichaTecnicaView : Window
    {
        private readonly FichaTecnicaViewModel viewModel;

        public FichaTecnicaView(FichaTecnicaPackingDTO ficha,bool isModoConsulta)
        {
            InitializeComponent();
            viewModel = new FichaTecnicaViewModel(new GRBase.ViewServices(), ficha,isModoConsulta);
            viewModel.CarregaItensDaFicha();
            DataContext = viewModel;
        }

        /// <summary>
        /// Opens the stock item selection dialog modally over this window. It returns null on
        /// cancel, which the view model treats as no change.
        /// </summary>
        public List<ItemDeEstoqueDTO> AdicionaItens(List<ItemDeEstoqueDTO> itens)
        {
            var selecao = new SelecaoDeItensDeEstoqueView(itens);
            selecao.Owner = this;

            if (!selecao.ShowDialog().GetValueOrDefault()) return null;

            return selecao.ItensSelecionados;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            // Moving focus to the save button first lets a field whose binding updates on lost
            // focus commit its value before Salva validates.
            btSalvar.Focus();

            btSalvar_Click(sender, e);
        }

        private void btSalvar_Click(object sender, RoutedEventArgs e)
        {
            if (btSalvar.IsDefault && !btSalvar.IsFocused)
            {
                btSalvar.Focus();
            }

            // Setting DialogResult closes the window and makes ShowDialog return true to the
            // caller. A failed save leaves the window open with its errors shown.
            if (viewModel.Salva())
            {
                DialogResult = true;
            }

        }

        private void btInserirProdutoFicha_Click(object sender, RoutedEventArgs e)
        {
            viewModel.AdicionaItens(AdicionaItens);

        }

        private void btExcluirProdutoFicha_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless a row is selected in the grid.
            if (gridItensDaFicha.SelectedItem is FichaTecnicaViewModel.ItemVM item)
                viewModel.RemoveItem(item);
        }
    }
}
