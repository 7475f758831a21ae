/*
 * Shows the packaging stock screen, where each packer row has a button whose click sends that
 * row's packer to the view model's add-or-remove selection method.
 */
using System.Windows;
using System.Windows.Controls;
using MiteZo.ViewModels;

namespace MiteZo.UserControls
{
    /// <summary>
    /// Interaction logic for EstoqueDeEmbalagensUserControl.xaml
    /// </summary>
    public partial class EstoqueDeEmbalagensUserControl
    {
        public EstoqueDeEmbalagensViewModel ViewModel { get; }

        public EstoqueDeEmbalagensUserControl()
        {
            InitializeComponent();
            ViewModel = new EstoqueDeEmbalagensViewModel();
            this.DataContext = ViewModel;
        }

        private void SelecionarEmbaladeira_OnClick(object sender, RoutedEventArgs e)
        {
            // A click from anything other than a button whose DataContext is a packer row item is
            // ignored.
            if (sender is Button button)
            {
                if (button.DataContext is EstoqueDeEmbalagensViewModel.EmbaladeiraVM embaladeiraVM)
                {
                    ViewModel.AdicionarOuRemoverSelecao(embaladeiraVM);
                }
            }
        }
    }
}
