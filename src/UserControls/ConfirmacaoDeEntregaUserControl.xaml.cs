/*
 * Binds the delivery confirmation screen to its view model and hands the view model a callback
 * that opens the shipment editing dialog, so the view model decides when to edit and this control
 * only shows the window.
 */
using System.Windows;
using System.Windows.Controls;
using DataTransfer.DTO;
using MiteZo.ViewModels;
using MiteZo.Views;

namespace MiteZo.UserControls
{
    /// <summary>
    /// Interaction logic for ConfirmacaoDeEntregaUserControl.xaml
    /// </summary>
    public partial class ConfirmacaoDeEntregaUserControl : UserControl
    {
        public ConfirmacaoDeEntregaViewModel ViewModel { get; }

        public ConfirmacaoDeEntregaUserControl()
        {
            InitializeComponent();
            ViewModel = new ConfirmacaoDeEntregaViewModel();
            this.DataContext = ViewModel;
        }


        /// <summary>
        /// Returns true only when the dialog closes with a true result; a null result counts as
        /// false.
        /// </summary>
        public bool EditaExpedicao(ExpedicaoPackingDTO expedicao)
        {
            var view = new EmissaoDeExpedicaoView(expedicao);
            return view.ShowDialog() ?? false;
        }

        private void btEditar_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.EditarExpedicao(EditaExpedicao);
        }
    }
}
