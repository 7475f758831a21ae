/*
 * Builds delivery confirmations for one production order. Pallets fetches the order's pallets once
 * and keeps only those with an expedition date. AdicionaPallets passes that list to a selector
 * from the caller and rebuilds the rows from the pallets it returns. Salva copies the shared date,
 * receiver, notes and problem flag into one new confirmation per selected pallet and posts them
 * all in one call. The date and hour properties both write the confirmation's single DataEHora,
 * and IsProblema and IsSemProblema are two views of one flag.
 */
using DataTransfer.DTO;
using GRBase.Interfaces;
using GRBase.viewModel;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels
{
    public class EmissaoDeConfirmacaoDeEntregaViewModel : GRBase.viewModel.VmBase
    {
        public ExtendedObservableCollection<PalletVM> PalletsVM { get; }
            = new ExtendedObservableCollection<PalletVM>();

        private readonly IViewServices viewServices;
        private ConfirmacaoDeEntregaPackingDTO confirmacao;

        /// <summary>
        /// One pallet row. OnSelecionadoChanged fires after the property notification and carries
        /// the new state. Nothing in this view model subscribes to it.
        /// </summary>
        public class PalletVM : VmBase
        {
            private readonly PalletDaProducaoPackingDTO pallet;

            public virtual int Id => pallet.Id;
            public virtual int Numero => pallet.NumeroDoPallet;
            public virtual decimal Volume => pallet.Volume;
            public virtual int Caixas => pallet.Caixas;
            public virtual string Descricao => pallet.DescricaoDaFichaTecnica;

            private bool isSelecionado;
            public bool IsSelecionado
            {
                get => isSelecionado;
                set
                {
                    if (isSelecionado == value)
                        return;
                    isSelecionado = value;
                    Notify("IsSelecionado");
                    OnSelecionadoChanged?.Invoke(this, isSelecionado);
                }
            }

            public event Action<PalletVM, bool> OnSelecionadoChanged;

            public PalletVM() { }
            public PalletVM(PalletDaProducaoPackingDTO pallet)
            {
                this.pallet = pallet;
            }

            public void ValidaNumero()
            {
                RemoveErrors("Numero");
                // Accepts 1 through 999999999. A number of 0 or 1000000000 is flagged.
                if (Numero <= 0 || Numero > 999999999)
                {
                    AddError("Numero", "Número do pallet inválido");
                    RaiseErrorsChanged("Numero");
                }
            }
        }

        public DateTime DataDeEmissao
        {
            get => confirmacao.DataEHora;
            set
            {
                if (DataDeEmissao == value) return;
                confirmacao.DataEHora = value;
                // HoraDeEmissao is derived from the same DataEHora, so both names are notified.
                Notify("HoraDeEmissao");
                Notify("DataDeEmissao");
            }
        }

        public DateTime? HoraDeEmissao
        {
            // Only the time part is shown, placed on today's date. A stored value at 14:30 on any
            // day reads as today at 14:30.
            get => DateTime.Today + DataDeEmissao.TimeOfDay;
            set
            {
                if (HoraDeEmissao == value) return;
                // A null hour becomes midnight, because DateTime.Today has a zero time part. The
                // stored date part is always kept.
                var hora = (value ?? DateTime.Today).TimeOfDay;
                // The date is written only when the time differs, which avoids a redundant
                // DataDeEmissao notification.
                if(DataDeEmissao.TimeOfDay != hora)
                    DataDeEmissao = DataDeEmissao.Date + hora;
                Notify("HoraDeEmissao");
            }
        }

        public string Recebedor
        {
            get => confirmacao.NomeDoRecebedor;
            set
            {
                if (Recebedor == value) return;
                confirmacao.NomeDoRecebedor = value;
                Notify("Recebedor");
            }
        }

        public string Observacoes
        {
            get => confirmacao.Observacoes;
            set
            {
                if (Observacoes == value) return;
                confirmacao.Observacoes = value;
                Notify("Observacoes");
            }
        }

        public bool IsProblema
        {
            get => confirmacao.IsProblema;
            set
            {
                if(confirmacao.IsProblema == value)
                    return;
                confirmacao.IsProblema = value;
                Notify("IsProblema");
                Notify("IsSemProblema");
            }
        }

        public bool IsSemProblema
        {
            get => !confirmacao.IsProblema;
            set
            {
                // IsProblema already notifies both names, so setting IsSemProblema to true clears
                // the problem flag and updates both bindings.
                IsProblema = !value;
                Notify("IsSemProblema");
            }
        }

        public int IdOrdemDeProducao => confirmacao.IdOrdemDeProducao;

        private List<PalletDaProducaoPackingDTO> palletsDaProducao;
        public List<PalletDaProducaoPackingDTO> Pallets
        {
            get
            {
                if(palletsDaProducao == null)
                {
                    // A null reply is treated as an empty list. The filtered result is cached even
                    // when empty, so later reads never fetch again.
                    var pallets = RestClient.Get<List<PalletDaProducaoPackingDTO>>("PackingAPI/RegistroDaProducao", confirmacao.IdOrdemDeProducao)
                        ?? new List<PalletDaProducaoPackingDTO>();
                    palletsDaProducao = pallets.Where(p => p.DataDaExpedicao.HasValue).ToList();
                }
                return palletsDaProducao;
            }
        }

        private List<PalletDaProducaoPackingDTO> palletsSelecionados;

        public EmissaoDeConfirmacaoDeEntregaViewModel(IViewServices viewServices, ConfirmacaoDeEntregaPackingDTO confirmacao)
        {
            this.viewServices = viewServices;
            this.confirmacao = confirmacao;
            viewServices.ShowDefaultCursor();
        }

        public void AdicionaPallets(Func<List<PalletDaProducaoPackingDTO>, List<PalletDaProducaoPackingDTO>> adicionaPallets)
        {
            // If the selector returns null, the previous selection is kept. If there was none yet,
            // the rows stay as they are.
            palletsSelecionados = adicionaPallets(Pallets) ?? palletsSelecionados;
            if (palletsSelecionados == null) return;
            PalletsVM.ClearAll();
            foreach (var pallet in palletsSelecionados)
                PalletsVM.AddItem(new PalletVM(pallet));
        }

        public bool Salva()
        {
            try
            {
                // Throwing here sends the empty-selection message through the same error display
                // as a failed post.
                if(palletsSelecionados == null || palletsSelecionados.Count == 0)
                    throw new Exception("Selecione ao menos um pallet a ser confirmado!");

                var confirmacoes = new List<ConfirmacaoDeEntregaPackingDTO>();
                foreach(var palletSelecionado in palletsSelecionados)
                {
                    // Each record gets Id 0 and the same header values from the screen. Only the
                    // pallet id differs from one record to the next.
                    var conf = new ConfirmacaoDeEntregaPackingDTO
                    {
                        Id = 0,
                        IdOrdemDeProducao = IdOrdemDeProducao,
                        IdPalletDaProducao = palletSelecionado.Id,
                        IsProblema = IsProblema,
                        NomeDoRecebedor = Recebedor,
                        Observacoes = Observacoes,
                        DataEHora = DataDeEmissao
                    };
                    confirmacoes.Add(conf);
                }
                RestClient.Post("PackingAPI/Confirmacoes/SalvaConfirmacoesDeEntrega", confirmacoes);
                return true;
            }
            catch(Exception e)
            {
                viewServices.ShowError(e);
                return false;
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }
    }
}
