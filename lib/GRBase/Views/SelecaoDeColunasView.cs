using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Facilities.classes;
using GRBase.generico;

namespace GRBase.Views
{
    /// <summary>
    /// Lets the user show or hide a grid's columns; on OK applies the choice and keeps the hidden
    /// column headers, joined by ';', in the session's preference under the given key.
    /// </summary>
    public class SelecaoDeColunasView : Window
    {
        public SelecaoDeColunasView(DataGrid grid, string chave)
        {
            // Columns without a header (button columns) can't be named in the preference, so they aren't offered.
            var opcoes = grid.Columns.Where(c => !string.IsNullOrEmpty(c.Header?.ToString()))
                .Select(c => new CheckBox { Content = c.Header.ToString(), IsChecked = c.Visibility == Visibility.Visible, Tag = c, Margin = new Thickness(2) })
                .ToList();
            var lista = new StackPanel();
            opcoes.ForEach(o => lista.Children.Add(o));

            DialogoWpf.Monta(this, "Seleção de colunas", new ScrollViewer { Content = lista }, () =>
            {
                foreach (var opcao in opcoes)
                {
                    ((DataGridColumn)opcao.Tag).Visibility = opcao.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                }
                Login.SetPreferencia(chave, string.Join(";", opcoes.Where(o => o.IsChecked != true).Select(o => o.Content)));
            });
        }
    }
}
