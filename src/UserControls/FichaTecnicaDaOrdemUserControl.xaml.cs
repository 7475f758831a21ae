using System.Windows;
using System.Windows.Controls;
using DataTransfer.DTO;
using GRBase;
using MiteZo.Views;
using MiteZo.ViewModels;

namespace MiteZo.UserControls
{
    /// <summary>
    /// Interaction logic for FichaTecnicaDaOrdemUserControl.xaml
    /// </summary>
    public partial class FichaTecnicaDaOrdemUserControl
    {
        private readonly FichaTecnicaDaOrdemViewModel viewModel;

        public FichaTecnicaDaOrdemUserControl()
        {
            InitializeComponent();
            viewModel = new FichaTecnicaDaOrdemViewModel(new ViewServices());
           DataContext = viewModel;
        }

        /// <summary>
        /// Callback for the view model. Returns true only when the sheet dialog closes with a true
        /// result.
        /// </summary>
        public bool CriaNovaFicha(FichaTecnicaPackingDTO ficha, bool isModoConsulta)
        {
            var view = new FichaTecnicaPackingView(ficha, isModoConsulta);
            return view.ShowDialog() ?? false;
        }

        private void btAdicionarProduto_Click(object sender, RoutedEventArgs e) => viewModel.IncluiNovaFicha(CriaNovaFicha);
    }
}
