using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataTransfer.DTO;
using GRBase.generico;

namespace GRBase.selecao.Views
{
    /// <summary>Multiple choice among stock items; ItensSelecionados holds the choice after OK.</summary>
    public class SelecaoDeItensDeEstoqueView : Window
    {
        public List<ItemDeEstoqueDTO> ItensSelecionados { get; private set; } = new List<ItemDeEstoqueDTO>();

        public SelecaoDeItensDeEstoqueView(List<ItemDeEstoqueDTO> itens)
        {
            var lista = new ListBox
            {
                ItemsSource = itens,
                DisplayMemberPath = nameof(ItemDeEstoqueDTO.Nome),
                SelectionMode = SelectionMode.Multiple
            };
            DialogoWpf.Monta(this, "Seleção de itens de estoque", lista, () => ItensSelecionados = itens.Where(i => lista.SelectedItems.Contains(i)).ToList());
        }
    }
}
