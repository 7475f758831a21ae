/*
 * Edit dialog for an EmbaladeiraDTO: it builds the view model from the DTO and isModoConsulta,
 * binds it, and routes clicks and the Return key to it. The window closes with a true result only
 * when Salva succeeds.
 */
using System.Windows;
using System.Windows.Input;
using DataTransfer.DTO;
using GRBase;

namespace MiteZo.Views
{
    public partial class EmbaladeiraView : Window
    {
        private readonly MiteZo.ViewModels.EmbaladeiraViewModel viewModel;

        public EmbaladeiraView(EmbaladeiraDTO embaladeira, bool isModoConsulta)
        {
            InitializeComponent();

            viewModel = new MiteZo.ViewModels.EmbaladeiraViewModel(
                new ViewServices(), embaladeira, isModoConsulta);
            DataContext = viewModel;
        }

        private void view_OnLoaded(object sender, RoutedEventArgs e)
        {
            tbNome.Focus();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            
            // Focusing the save button first makes a focused text box lose focus, so its pending
            // text reaches the binding before Salva runs.
            btSalvar.Focus();
            this.btSalvar_Click(sender, e);
        }

        private void btCopiarNome_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.CopiaNome();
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
    }
}
