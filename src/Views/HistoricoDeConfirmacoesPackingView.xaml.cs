/*
 * Read-only window that shows the confirmation history of one production order through its view
 * model.
 */
using MiteZo.ViewModels;
using System.Windows;

namespace MiteZo.Views {
    public partial class HistoricoDeConfirmacoesPackingView: Window {
        public HistoricoDeConfirmacoesPackingView(int idOrdemDeProducao) {
            InitializeComponent();
            var viewModel = new HistoricoDeConfirmacoesPackingViewModel(idOrdemDeProducao);
            DataContext = viewModel;
        }
    }
}
