/*
 * Window for an OrdemDeProducaoPackingDTO that hands itself to OrdemDeProducaoPackingViewModel as
 * IOrdemDeProducaoPackingView. The view model can then open child dialogs through it: the
 * technical sheet editor and the client and lavoura pickers. Button handlers only forward to the
 * view model, and saving closes the window with a true result only when SalvaOrdem succeeds.
 */
using System.Collections.Generic;
using System.Windows;
using DataTransfer.DTO;
using DataTransfer.Proxy;
using GRBase.selecao;
using MiteZo.Interfaces;
using MiteZo.ViewModels;

namespace MiteZo.Views
{
    public partial class OrdemDeProducaoPackingView : Window, IOrdemDeProducaoPackingView
    {
        private readonly OrdemDeProducaoPackingViewModel viewModel;

        public OrdemDeProducaoPackingView(OrdemDeProducaoPackingDTO ordem)
        {
            InitializeComponent();

            viewModel = new OrdemDeProducaoPackingViewModel(this, ordem);
            DataContext = viewModel;
        }

        public bool EditaFichaTecnica(FichaTecnicaPackingDTO ficha, bool isModoConsulta)
        {
            FichaTecnicaPackingView window = new(ficha, isModoConsulta);

            // A dialog closed without a result gives null, which GetValueOrDefault turns into
            // false.
            return window.ShowDialog().GetValueOrDefault();
        }

        public int? SelecionaCliente(List<ClienteFornecedorDTO> clientes)
        {
            FSelecionaClienteFornecedor view = new(clientes);
            // The dialog's result is ignored. The outcome depends only on whether a client was
            // left selected, giving its Id or null.
            _ = view.ShowDialog();
            return view.ClienteFornecedorSelecionado?.Id;
        }

        public LavouraProxy? SelecionaLavoura(List<LavouraProxy> lavouras)
        {
            using FSelecionaLavoura view = new(lavouras);
            _ = view.ShowDialog();

            // This picker is a Windows Forms form, so OK is checked against the Forms
            // DialogResult, and the using declaration disposes the form when the method returns.
            if (view.DialogResult != System.Windows.Forms.DialogResult.OK)
            {
                return null;
            }

            return view.LavouraSelecionada;
        }

        private void btAdicionarFicha_Click(object sender, RoutedEventArgs e)
        {
            viewModel.IncluiFichaTecnica();
        }

        private void btSalvar_Click(object sender, RoutedEventArgs e)
        {
            if (btSalvar.IsDefault && !btSalvar.IsFocused)
            {
                btSalvar.Focus();
            }

            bool sucesso = viewModel.SalvaOrdem();
            if (sucesso)
            {
                DialogResult = true;
            }
        }

        private void btSelecionarImportador_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.SelecionaImportador();
        }
        
        private void btRemoverImportador_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.RemoveImportador();
        }

        private void btSelecionarLavoura_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.SelecionaLavoura();
        }
    }
}
