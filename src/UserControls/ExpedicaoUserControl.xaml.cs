/*
 * Binds the shipment screen to its view model, which receives IncluiExpedicao as a callback and
 * calls it to open the shipment issuing dialog.
 */
using System.Windows;
using System.Windows.Controls;
using DataTransfer.DTO;
using MiteZo.ViewModels;
using MiteZo.Views;

namespace MiteZo.UserControls
{
    /// <summary>
    /// Interaction logic for ExpedicaoUserControl.xaml
    /// </summary>
    public partial class ExpedicaoUserControl : UserControl
    {
        public ExpedicaoViewModel ViewModel { get; }

        public ExpedicaoUserControl()
        {
            InitializeComponent();
            ViewModel = new ExpedicaoViewModel();
            this.DataContext = ViewModel;
        }


        public bool IncluiExpedicao(ExpedicaoPackingDTO expedicao)
        {
            var view = new EmissaoDeExpedicaoView(expedicao);
            // Closing the dialog without a result yields false, the same as cancelling.
            return view.ShowDialog() ?? false;
        }

        private void btIncluirExpedicao_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.IncluirExpedicao(IncluiExpedicao);
        }
    }
}
