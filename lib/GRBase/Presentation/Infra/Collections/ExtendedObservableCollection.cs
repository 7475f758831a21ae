using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Presentation.Infra.Collections
{
    /// <summary>
    /// An ObservableCollection that can be sorted by a property and filtered by a search text. The
    /// collection shows the items matching the last Search; the rest are kept and come back when
    /// the search changes.
    /// </summary>
    public class ExtendedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly List<T> todos = new List<T>();
        private string textoDaBusca;
        private string propriedadeOrdenada;

        public ListSortDirection SortDirection { get; private set; }

        public int LastIndex => Count - 1;

        public void AddItem(T item)
        {
            Add(item);
        }

        public void InsertNewItem(int indice, T item)
        {
            Insert(indice < 0 ? 0 : indice, item);
        }

        public void RemoveItem(T item)
        {
            Remove(item);
        }

        public void ClearAll()
        {
            Clear();
        }

        /// <summary>Sorts by the property; sorting again by the same property reverses the direction.</summary>
        public void Sort(string propriedade)
        {
            SortDirection = propriedade == propriedadeOrdenada && SortDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
            propriedadeOrdenada = propriedade;
            Propriedades.Ordena(todos, propriedade, SortDirection);
            mostra();
        }

        public void Search(string texto)
        {
            textoDaBusca = texto;
            mostra();
        }

        // The overrides below keep the full list in step with every change made through the collection.
        protected override void InsertItem(int index, T item)
        {
            todos.Insert(index < Count ? todos.IndexOf(this[index]) : todos.Count, item);
            // An item the current search leaves out is kept, and shown when the search takes it in.
            if (Propriedades.Contem(item, textoDaBusca))
            {
                base.InsertItem(index, item);
            }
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
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
