/*
 * Binds the invoice issuing screen to its view model; only the include button is wired, handing
 * the view model a callback that opens the outgoing invoice form.
 */
using System.Windows;
using System.Windows.Controls;
using DataTransfer.DTO;
using MiteZo.ViewModels;
using GRVendas.Views;

namespace MiteZo.UserControls
{
    /// <summary>
    /// Interaction logic for EmissaoDeNotaPackingUserControl.xaml
    /// </summary>
    public partial class EmissaoDeNotaPackingUserControl : UserControl
    {
        public EmissaoDeNotaPackingViewModel ViewModel { get; }

        public EmissaoDeNotaPackingUserControl()
        {
            InitializeComponent();
            ViewModel = new EmissaoDeNotaPackingViewModel();
            this.DataContext = ViewModel;
        }

        public bool IncluiNota(NotaFiscalDeSaidaDTO nota)
        {
            // The invoice form is a Windows Forms form, so its result is read from its
            // DialogResult property after ShowDialog, and the form is disposed when the method
            // exits.
            using var view = new NotaFiscalDeSaidaView(nota, false);
            view.ShowDialog();

            // True only for OK; Cancel or any other result reports that no invoice was accepted.
            return view.DialogResult == System.Windows.Forms.DialogResult.OK;

        }

        private void btAlterar_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void btVisualizarDANFE_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void btTransmitir_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void btIncluir_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.IncluirNota(IncluiNota);
        }
    }
}
