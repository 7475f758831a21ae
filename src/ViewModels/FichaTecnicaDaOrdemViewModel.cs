/*
 * Shows a technical sheet and its items as editable rows. Assigning a different sheet rebuilds the
 * item rows before notifying every property. IncluiNovaFicha gives a blank sheet to an editor
 * callback and makes it the current sheet only when the editor reports success.
 */
using DataTransfer.DTO;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;

namespace MiteZo.ViewModels
{
    public class FichaTecnicaDaOrdemViewModel : GRBase.viewModel.VmBase
    {
        private readonly GRBase.Interfaces.IViewServices viewServices;
        /// <summary>
        /// Only stored and notified here; nothing in this class reads it.
        /// </summary>
        private bool isModoConsulta;
        private FichaTecnicaPackingDTO ficha;
        public bool IsModoConsulta
        {
            get => isModoConsulta;
            set
            {
                if (isModoConsulta == value)
                    return;
                isModoConsulta = value;
                Notify();
            }
        }
        public FichaTecnicaPackingDTO Ficha
        {
            get => ficha;
            set
            {
                // Compares by reference; after a new sheet is stored, the item rows are rebuilt
                // before NotifyAll, so bindings that refresh see the new items.
                if (Equals(ficha, value))
                    return;
                ficha = value;
                Notify();
                carregaItensDaFicha();
                NotifyAll();
            }
        }

        public List<FichaTecnicaPackingDTO> Fichas
        {
            get => null;
        }
        public ExtendedObservableCollection<ItemVM> ItensVM { get; } = new ExtendedObservableCollection<ItemVM>();

        public FichaTecnicaDaOrdemViewModel(GRBase.Interfaces.IViewServices viewServices)
        {
            this.viewServices = viewServices;
            // Sets the normal cursor right after construction.
            this.viewServices.ShowDefaultCursor();
        }

        public void IncluiNovaFicha(Func<FichaTecnicaPackingDTO, bool, bool> editaFicha)
        {
            try
            {
                FichaTecnicaPackingDTO nova = new FichaTecnicaPackingDTO();
                // The false argument is handed to the editor with a blank sheet; errors it throws
                // are shown here rather than passed on. A saved sheet becomes the one shown.
                if (editaFicha(nova, false))
                    Ficha = nova;
            }
            catch (Exception e)
            {
                viewServices.ShowError(e);
            }
            finally
            {
                // The cursor is reset even when the editor threw.
                viewServices.ShowDefaultCursor();
            }
        }

        private void carregaItensDaFicha()
        {
            ItensVM.ClearAll();
            // A null sheet leaves the item list empty.
            if (ficha == null)
                return;
            foreach (FichaTecnicaPackingDTO.ItemDTO item in ficha.Itens)
            {
                ItensVM.AddItem(new ItemVM(item));
            }        
        }

        /// <summary>
        /// Quantity edits go straight into the item DTO, so the sheet that owns the item holds the
        /// new values without any copy step.
        /// </summary>
        public class ItemVM : GRBase.viewModel.VmBase
        {
            public FichaTecnicaPackingDTO.ItemDTO Item { get; }
            public int Id => Item.Id;
            /// <summary>
            /// Reads the name of the stock item inside the item, which therefore needs
            /// ItemDeEstoque to be set.
            /// </summary>
            public string Produto => Item.ItemDeEstoque.Nome;
            public decimal Quantidade 
            { 
                get => Item.Quantidade;
                set
                {
                    if (decimal.Equals(Quantidade, value))
                        return;
                    Item.Quantidade = value;
                    Notify();
                }
            }

            public ItemVM(FichaTecnicaPackingDTO.ItemDTO item)
            {
                this.Item = item;
            }
        }
    }

}
