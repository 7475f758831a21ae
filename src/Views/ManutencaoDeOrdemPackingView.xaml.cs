/*
 * The window for editing a production order. It builds the order view model and opens the
 * technical sheet editor modally when a new sheet is added. It closes with a true result only
 * after the order saves.
 */
using System.Windows;
using MiteZo.ViewModels;

namespace MiteZo.Views
{
    /// <summary>
    /// Lógica interna para ManutencaoDeOrdemPacking.xaml
    /// </summary>
    public partial class ManutencaoDeOrdemPackingView : Window
    {
        private readonly ManutencaoDeOrdemPackingViewModel viewModel;

        public ManutencaoDeOrdemPackingView(DataTransfer.DTO.OrdemDeProducaoPackingDTO ordem)
        {
            InitializeComponent();
            viewModel = new ManutencaoDeOrdemPackingViewModel(new GRBase.ViewServices(), ordem);
            DataContext = viewModel;
        }

        // 📌 Método para abrir a tela de ficha técnica e permitir edição
        public bool CriaNovaFicha(DataTransfer.DTO.FichaTecnicaPackingDTO ficha,bool isModoConsulta)
        {
            var telaFichaTecnica = new FichaTecnicaView(ficha,isModoConsulta);
            return telaFichaTecnica.ShowDialog().GetValueOrDefault();
        }

        private void btAdicionarFicha_Click(object sender, RoutedEventArgs e)
        {
            viewModel.IncluiNovaFicha(CriaNovaFicha);
        }


        private void btSalvar_Click(object sender, RoutedEventArgs e)
        {
            // Focus moves to the button first so the focused field can commit its value before
            // SalvaOrdem validates.
            if (btSalvar.IsDefault && !btSalvar.IsFocused)
            {
                btSalvar.Focus();
            }

            if (viewModel.SalvaOrdem())
            {
                DialogResult = true;
            }
        }
    }
}
