/*
 * Loads the delivery-confirmation history of one production order and wraps each record in a
 * read-only row. The constructor calls Inicializa at once, and Inicializa must fetch the records
 * before it builds the rows. Calling Inicializa again refetches and rebuilds the list.
 */
using DataTransfer.DTO;
using GRBase;
using GRBase.Interfaces;
using GRBase.viewModel;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels
{
    public class HistoricoDeConfirmacoesPackingViewModel : GRBase.viewModel.VmBase
    {
        private int idOrdemDeProducao;
        private readonly IViewServices viewServices = new ViewServices();
        private List<ConfirmacaoDeEntregaPackingDTO> confirmacoes;

        public ExtendedObservableCollection<ConfirmacaoVM> ConfirmacoesVM { get; }
            = new ExtendedObservableCollection<ConfirmacaoVM>();

        public class ConfirmacaoVM : VmBase
        {
            private readonly ConfirmacaoDeEntregaPackingDTO confirmacao;

            public virtual int Id => confirmacao.Id;
            public virtual int NumeroDoPallet => confirmacao.NumeroPalletDaProducao;
            public virtual DateTime Data => confirmacao.DataEHora;
            public virtual string Recebedor => confirmacao.NomeDoRecebedor;
            /// <summary>
            /// Turns the problem flag into one of two fixed status texts for display.
            /// </summary>
            public virtual string Problemas => confirmacao.IsProblema
                ? "Não confirmado - com problemas" : "Confirmado - sem problemas";
            public virtual string Observacoes => confirmacao.Observacoes;

            public ConfirmacaoVM() { }
            public ConfirmacaoVM(ConfirmacaoDeEntregaPackingDTO confirmacao)
            {
                this.confirmacao = confirmacao;
            }
        }

        public HistoricoDeConfirmacoesPackingViewModel(int idOrdemDeProducao)
        {
            this.idOrdemDeProducao = idOrdemDeProducao;
            Inicializa();
            viewServices.ShowDefaultCursor();
        }

        public void Inicializa()
        {
            recuperaConfirmacoes();
            carregaConfirmacoes();
        }

        private void recuperaConfirmacoes()
        {
            confirmacoes = RestClient.Get<List<ConfirmacaoDeEntregaPackingDTO>>("PackingAPI/Confirmacoes", idOrdemDeProducao);
            // A null reply throws. During construction nothing here catches it, so the exception
            // leaves the constructor. An empty list is accepted and shows no rows.
            if(confirmacoes == null)
                throw new Exception($"Não foi possível localizar o histórico de confirmações da ordem {idOrdemDeProducao}");
        }

        private void carregaConfirmacoes()
        {
            // Clearing first means a repeated Inicializa replaces the rows instead of adding to
            // them.
            ConfirmacoesVM.ClearAll();
            foreach(var confirmacao in confirmacoes)
            {
                ConfirmacoesVM.Add(new ConfirmacaoVM(confirmacao));
            }
        }
    }
}
