/*
 * Holds a list of packer DTOs and mirrors it as row view models each time a different list is
 * assigned. A separate list tracks which rows are selected, and a single call adds or removes a
 * row from it.
 */
using DataTransfer.DTO;
using Presentation.Infra.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MiteZo.ViewModels
{
    public class EstoqueDeEmbalagensViewModel : GRBase.viewModel.VmBase
    {
        private List<EmbaladeiraDTO> embaladeiras;

        public ExtendedObservableCollection<EmbaladeiraVM> EmbaladeirasVM { get; } = new ExtendedObservableCollection<EmbaladeiraVM>();
        /// <summary>
        /// A callback for the view to set; nothing in this class calls it.
        /// </summary>
        public System.Func<bool> AtribuiVisibilidadeDasColunas;
        private List<EmbaladeiraVM> embaladeirasSelecionadas = new List<EmbaladeiraVM>();

        public List<EmbaladeiraDTO> Embaladeiras
        {
            get => embaladeiras;
            set
            {
                // Lists compare by reference, so assigning the same list instance again does not
                // rebuild the rows, even if its contents have changed.
                if (Equals(embaladeiras, value))
                    return;
                embaladeiras = value;
                Notify();
                NotifyAll();
                carregaEmbaladeiras();
            }
        }

        public List<EmbaladeiraVM> EmbaladeirasSelecionadas
        {
            get => embaladeirasSelecionadas;
            set
            {
                if (Equals(embaladeirasSelecionadas, value))
                    return;

                embaladeirasSelecionadas = value;
                Notify();
            }
        }

        /// <summary>
        /// Toggles the item in the selection list by changing the list in place, so no change
        /// notification is raised for EmbaladeirasSelecionadas.
        /// </summary>
        public void AdicionarOuRemoverSelecao(EmbaladeiraVM item)
        { 
            if (EmbaladeirasSelecionadas.Contains(item))
            {
                EmbaladeirasSelecionadas.Remove(item);
                return;
            }

            EmbaladeirasSelecionadas.Add(item);
        }

        private void carregaEmbaladeiras()
        {
            EmbaladeirasVM.ClearAll();

            // A null list leaves the rows empty.
            if (Embaladeiras == null)
                return;

            foreach (EmbaladeiraDTO embaladeira in Embaladeiras)
                EmbaladeirasVM.AddItem(new EmbaladeiraVM(embaladeira));
        }

        public class EmbaladeiraVM : GRBase.viewModel.VmBase
        {
            private readonly EmbaladeiraDTO embaladeira;
            
            public EmbaladeiraVM() { }

            public EmbaladeiraVM(EmbaladeiraDTO embaladeira) => this.embaladeira = embaladeira;

            public virtual int Id => embaladeira.Id;

            public virtual string NomeDaEmbaladeira => embaladeira.Nome;
        }
    }
}
