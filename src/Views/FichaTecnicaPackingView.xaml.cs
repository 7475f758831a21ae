/*
 * Dialog that edits a FichaTecnicaPackingDTO and its item grid through
 * FichaTecnicaPackingViewModel. Items are loaded into the view model before it is bound. Adding
 * items passes AdicionaItens to the view model as a callback that opens
 * SelecaoDeItensDeEstoqueView, and removing an item takes the row's ItemVM from the clicked
 * button. Text boxes and edited grid cells select their whole text on entry, and saving closes the
 * dialog with a true result only when Salva succeeds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DataTransfer.DTO;
using GRBase;
using GRBase.selecao.Views;
using MiteZo.ViewModels;

namespace MiteZo.Views
{
    public partial class FichaTecnicaPackingView : Window
    {
        private readonly FichaTecnicaPackingViewModel viewModel;

        public FichaTecnicaPackingView(FichaTecnicaPackingDTO ficha, bool isModoConsulta)
        {
            InitializeComponent();

            viewModel = new FichaTecnicaPackingViewModel(new ViewServices(), ficha, isModoConsulta);
            viewModel.CarregaItensDaFicha();
            DataContext = viewModel;
        }

        public List<ItemDeEstoqueDTO>? AdicionaItens(List<ItemDeEstoqueDTO> itens)
        {
            SelecaoDeItensDeEstoqueView selecao = new(itens)
            {
                Owner = this
            };

            bool? result = selecao.ShowDialog();
            if (result != true)
            {
                // A cancelled picker returns null rather than an empty list.
                return null;
            }

            return selecao.ItensSelecionados;
        }

        private void window_KeyUp(object sender, KeyEventArgs e)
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

        private void btAdicionarItem_Click(object sender, RoutedEventArgs e)
        {
            viewModel.AdicionaItens(AdicionaItens);
        }

        private void textBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // SelectAll is queued on the dispatcher instead of running at once, so it happens
            // after the focus change finishes and is not undone by the click that placed the
            // caret.
            _ = tb.Dispatcher.BeginInvoke(new Action(() => tb.SelectAll()));
        }

        private void btRemoverItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Each remove button sits in a grid row, so its DataContext is that row's ItemVM.
            FichaTecnicaPackingViewModel.ItemVM item = (sender as FrameworkElement)!.DataContext
                as FichaTecnicaPackingViewModel.ItemVM;
            
            viewModel.RemoveItem(item!);
        }

        private void gridItens_OnPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            if (string.IsNullOrWhiteSpace((e.EditingElement as TextBox)!.Text))
            {
                return;
            }
            
            TextBox tb = (TextBox)e.EditingElement;
            _ = tb.Dispatcher.BeginInvoke(new Action(() => tb.SelectAll()));
        }
    }
}
