using System.Collections.ObjectModel;
using GRBase.viewModel;

namespace Presentation.Infra.Tree
{
    /// <summary>A node of a WPF tree: its text and font, its level, its parent and children, and the value it stands for.</summary>
    public class TreeItem : VmBase
    {
        private bool isExpanded;

        public string Texto { get; set; }
        public string FontWeight { get; set; }
        public string FontSize { get; set; }
        public int Nivel { get; set; }
        public object Dados { get; set; }
        public TreeItem Parent { get; set; }
        public ObservableCollection<TreeItem> Nodes { get; set; }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value) return;
                isExpanded = value;
                Notify();
            }
        }
    }
}
