/*
 * Holds a production-by-packer report and exposes its rows as read-only ItemVM wrappers in the
 * observable Itens collection for binding. Assigning a different Relatorio or Embaladeiras raises
 * change notifications and then rebuilds Itens from the current report, so the list follows
 * Relatorio's items in their order.
 */
using DataTransfer.DTO;
using GRBase.viewModel;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MiteZo.ViewModels
{
    public class ProducaoDasEmbaladeirasViewModel : VmBase
    {
        /// <summary>
        /// Read-only projection of one report row: each property reads straight from the wrapped
        /// DTO. The parameterless constructor leaves Item null, so reading any property then
        /// throws.
        /// </summary>
        public class ItemVM : INotifyPropertyChanged
        {
            public ProducaoPorEmbaladeiraDTO.Item Item { get; }

            public virtual DateTime? DataDeReferencia { get { return Item.DataDeReferencia; } }
            /// <summary>
            /// Exposes the DTO's IdEmbaladeira and NomeDaEmbaladeira under employee-style names.
            /// </summary>
            public virtual int? IdFuncionario { get { return Item.IdEmbaladeira; } }
            public virtual string NomeDoFuncionario { get { return Item.NomeDaEmbaladeira; } }
            public virtual decimal Producao { get { return Item.ProducaoKg; } }
            public virtual decimal Meta { get { return Item.MetaKg; } }

            public event PropertyChangedEventHandler PropertyChanged;

            public ItemVM()
            {
            }
            public ItemVM(ProducaoPorEmbaladeiraDTO.Item item)
            {
                this.Item = item;
            }
        }

        private List<EmbaladeiraDTO> embaladeiras;
        private ExtendedObservableCollection<ItemVM> itens = new ExtendedObservableCollection<ItemVM>();

        public List<EmbaladeiraDTO> Embaladeiras
        {
            get { return embaladeiras; }
            set
            {
                // Reference equality guard: assigning the same list again skips the notifications
                // and the rebuild of Itens.
                if (Equals(embaladeiras, value)) return;
                embaladeiras = value;
                Notify("Embaladeiras");
                NotifyAll();
                // Rebuilds Itens from Relatorio, not from this list, so changing the packer list
                // only triggers a refresh of the current report.
                carregaRelatorio();
            }
        }

        private ProducaoPorEmbaladeiraDTO relatorio;

        public ProducaoPorEmbaladeiraDTO Relatorio
        {
            get { return relatorio; }
            set
            {
                if (Equals(relatorio, value)) return;
                relatorio = value;
                Notify("Relatorio");
                NotifyAll();
                carregaRelatorio();
            }
        }

        public ExtendedObservableCollection<ItemVM> Itens
        {
            get { return itens; }
            set
            {
                if (Equals(itens, value)) return;
                itens = value;
                Notify("Itens");
            }
        }

        public ProducaoDasEmbaladeirasViewModel()
        {
        }

        public void ImprimirRelatorio()
        {

        }

        /// <summary>
        /// Clears Itens first, so a null report leaves an empty grid; otherwise it adds one ItemVM
        /// per report row, for example three wrappers for a report with three rows.
        /// </summary>
        private void carregaRelatorio()
        {
            Itens.ClearAll();
            if (Relatorio == null)
            {
                return;
            }

            foreach (var item in Relatorio.Itens)
            {
                Itens.AddItem(new ItemVM(item));
            }
        }

        public Func<bool> AtribuiVisibilidadeDasColunas;
    }
}
