using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace PdfUtility
{
    /// <summary>What a WPF DataGrid shows: its visible columns in display order and each cell's text.</summary>
    internal static class DataGridConteudo
    {
        public static List<DataGridColumn> Colunas(DataGrid grid)
        {
            return grid.Columns.Where(c => c.Visibility == System.Windows.Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList();
        }

        public static List<object> Linhas(DataGrid grid)
        {
            return grid.Items.Cast<object>().Where(i => i != CollectionView.NewItemPlaceholder).ToList();
        }

        public static string Cabecalho(DataGridColumn coluna)
        {
            return coluna.Header?.ToString() ?? "";
        }

        /// <summary>
        /// Evaluates the column's binding (its clipboard binding, else its sort path) on the row's
        /// item, so rows the grid has not rendered are read too.
        /// </summary>
        public static string Texto(DataGridColumn coluna, object item)
        {
            var binding = coluna.ClipboardContentBinding
                ?? (string.IsNullOrEmpty(coluna.SortMemberPath) ? null : new Binding(coluna.SortMemberPath));
            if (binding == null)
            {
                return "";
            }
            var alvo = new TextBlock { DataContext = item };
            alvo.SetBinding(TextBlock.TextProperty, binding);
            return alvo.Text ?? "";
        }
    }
}
