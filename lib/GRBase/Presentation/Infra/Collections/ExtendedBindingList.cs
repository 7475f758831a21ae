using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Presentation.Infra.Collections
{
    /// <summary>
    /// A BindingList that can be replaced at once, sorted by a property and filtered by a search
    /// text. The list shows the items matching the last Search; the rest are kept.
    /// </summary>
    public class ExtendedBindingList<T> : BindingList<T>
    {
        private readonly List<T> todos = new List<T>();
        private string textoDaBusca;
        private string propriedadeOrdenada;
        private ListSortDirection direcao;

        public void AddItem(T item)
        {
            Add(item);
        }

        public void RemoveItem(T item)
        {
            Remove(item);
        }

        public void Replace(List<T> itens)
        {
            todos.Clear();
            todos.AddRange(itens);
            mostra();
        }

        /// <summary>Sorts by the property; sorting again by the same property reverses the direction.</summary>
        public void Sort(string propriedade)
        {
            Sort(propriedade, propriedade == propriedadeOrdenada && direcao == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending);
        }

        public void Sort(string propriedade, ListSortDirection direcao)
        {
            propriedadeOrdenada = propriedade;
            this.direcao = direcao;
            Propriedades.Ordena(todos, propriedade, direcao);
            mostra();
        }

        public void Search(string texto)
        {
            textoDaBusca = texto;
            mostra();
        }

        // The overrides below keep the full list in step with every change made through the list.
        protected override void InsertItem(int index, T item)
        {
            todos.Insert(index < Count ? todos.IndexOf(this[index]) : todos.Count, item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            todos.Remove(this[index]);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            todos[todos.IndexOf(this[index])] = item;
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            todos.Clear();
            base.ClearItems();
        }

        // Refills the shown items from the full list, then tells the view once.
        private void mostra()
        {
            Items.Clear();
            foreach (var item in todos.Where(i => Propriedades.Contem(i, textoDaBusca)))
            {
                Items.Add(item);
            }
            ResetBindings();
        }
    }
}
