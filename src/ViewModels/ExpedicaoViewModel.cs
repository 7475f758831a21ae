/*
 * Keeps a list of shipment DTOs and shows each one as a read-only row once the list is assigned.
 * IncluirExpedicao creates a blank shipment and passes it to an editor callback supplied by the
 * caller.
 */
using DataTransfer.DTO;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiteZo.ViewModels
{
    public class ExpedicaoViewModel : GRBase.viewModel.VmBase
    {
        private List<ExpedicaoPackingDTO> expedicoes;
        public ExtendedObservableCollection<ExpedicaoVM> ExpedicoesVM { get; } = new ExtendedObservableCollection<ExpedicaoVM>();  
        public List<ExpedicaoPackingDTO> Expedicoes 
        {
            get => expedicoes;
            set
            {
                // Lists compare by reference, so only a different list instance rebuilds the rows.
                if (Equals(expedicoes, value))
                    return;
                expedicoes = value;
                Notify();
                NotifyAll();
                carregaExpedicoes();
            }
        }

        public class ExpedicaoVM : GRBase.viewModel.VmBase
        {
            private readonly ExpedicaoPackingDTO expedicao;
            public virtual string Origem => expedicao.NomeDaPackingHouseDeOrigem;
            public virtual string Motorista => expedicao.NomeDoMotorista;
            public virtual string Destino => expedicao.NomeDoArmazemDeDestino;
            public virtual string Placa => expedicao.PlacaDoVeiculo;
            /// <summary>
            /// Counts the DTO's pallets each time the property is read; nothing is cached.
            /// </summary>
            public virtual int NumeroDePallets => expedicao.Pallets.Count();

            public ExpedicaoVM() { }

            public ExpedicaoVM(ExpedicaoPackingDTO expedicao)
            {
                this.expedicao = expedicao;
            }
        }

        public ExpedicaoViewModel() { }
        /// <summary>
        /// The editor gets a new, blank shipment, and the Expedicoes list is left unchanged here
        /// whatever the editor returns.
        /// </summary>
        public void IncluirExpedicao(Func<ExpedicaoPackingDTO,bool> editaExpedicao)
        {
            ExpedicaoPackingDTO nova = new ExpedicaoPackingDTO();
            editaExpedicao(nova);
        }
        private void carregaExpedicoes()
        {
            ExpedicoesVM.ClearAll();

            // A null list leaves the rows empty.
            if (Expedicoes == null)
                return;

            foreach (ExpedicaoPackingDTO expedicao in Expedicoes)
                ExpedicoesVM.AddItem(new ExpedicaoVM(expedicao));
        }
    }

}
