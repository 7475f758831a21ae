/*
 * Edits one shipment DTO handed in by the caller and saves it with the pallets chosen for it. Each
 * bound property reads and writes that DTO directly, and the Id setters also copy the matching
 * name from a lookup list. The lookups are fetched on first read and kept, except the warehouse
 * list, which is rebuilt from the cache on every read. AdicionaPallets lets a caller-supplied
 * selector pick from the pallets not yet shipped and rebuilds the pallet rows. Salva then
 * validates the form, posts the shipment, stamps its Id on each chosen pallet and posts the
 * pallets.
 */
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.classes;
using Presentation.Infra.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using WebserviceClients.Rest;
using WebserviceClients.Services;

namespace MiteZo.ViewModels
{
    public class EmissaoDeExpedicaoViewModel : GRBase.viewModel.VmBase
    {
        private readonly GRBase.Interfaces.IViewServices viewServices;
        /// <summary>
        /// The shipment being edited; Salva posts this same object, so every setter below changes
        /// what gets sent.
        /// </summary>
        private ExpedicaoPackingDTO expedicao;
        /// <summary>
        /// Filled on the first read of PackingHouses.
        /// </summary>
        private List<PackingHouseDTO> packingHouses;
        /// <summary>
        /// Filled on the first read of Pallets and kept for the life of this instance.
        /// </summary>
        private List<PalletDaProducaoPackingDTO> palletsDaProducao;
        /// <summary>
        /// The last non-null list returned by the selector in AdicionaPallets; it stays null until
        /// then, and Salva refuses to save while it is null or empty.
        /// </summary>
        private List<PalletDaProducaoPackingDTO> palletsSelecionados;
        /// <summary>
        /// Filled on the first successful read of Motoristas.
        /// </summary>
        private List<CondutorDTO> condutores;

        /// <summary>
        /// Rows shown for the chosen pallets; they are rebuilt from palletsSelecionados on each
        /// AdicionaPallets call that yields a selection.
        /// </summary>
        public ExtendedObservableCollection<PalletVM> PalletsVM { get; } = new ExtendedObservableCollection<PalletVM>();

        public DateTime DataDeEmissao
        {
            get => expedicao.DataDeEmissao;
            set
            {
                if (Equals(DataDeEmissao, value))
                    return;
                expedicao.DataDeEmissao = value;
                Notify(nameof(HoraDeEmissao));     //propriedade calculada
                Notify();
            }
        }

        public DateTime? HoraDeEmissao
        {
            // Only the time of day is taken from the shipment and put on today's date, so an
            // emission at 14:30 on any day reads as today at 14:30.
            get => DateTime.Today + DataDeEmissao.TimeOfDay;
            set
            {
                if (Equals(HoraDeEmissao, value))
                    return;
                // A null value counts as midnight, because DateTime.Today has a zero time of day;
                // the date part of DataDeEmissao is kept and only its time is replaced.
                TimeSpan hora = (value ?? DateTime.Today).TimeOfDay;
                if (DataDeEmissao.TimeOfDay != hora)
                    DataDeEmissao = DataDeEmissao.Date + hora;
                Notify();
            }
        }

        public int IdMotorista
        {
            get => expedicao.IdMotorista;
            set
            {
                if (IdMotorista == value)
                    return;
                expedicao.IdMotorista = value;
                // Reading Motoristas here may fetch the drivers and can throw if that fetch fails;
                // an Id with no match stores a null name.
                expedicao.NomeDoMotorista = Motoristas.FirstOrDefault(f => f.Id == expedicao.IdMotorista)?.Nome;
                Notify();
            }
        }

        public int IdPackingHouse
        {
            get => expedicao.IdPackingHouseDeOrigem;
            set
            {
                if (IdPackingHouse == value)    
                    return;
                expedicao.IdPackingHouseDeOrigem = value;
                // The name comes from the cached packing-house list and is null when no entry has
                // this Id.
                expedicao.NomeDaPackingHouseDeOrigem = PackingHouses.FirstOrDefault(f => f.Id == expedicao.IdPackingHouseDeOrigem)?.Nome;
                Notify();
            }
        }

        public int IdArmazemDeDestino
        {
            get => expedicao.IdArmazemDeDestino;
            set
            {
                if (IdArmazemDeDestino == value)    
                    return;
                expedicao.IdArmazemDeDestino = value;
                // Armazens is rebuilt from the cache on each read, so only warehouses that
                // currently store grain can supply a name.
                expedicao.NomeDoArmazemDeDestino = Armazens.FirstOrDefault(f => f.Id == expedicao.IdArmazemDeDestino)?.Nome;
                Notify();
            }
        }
        public string PlacaDoVeiculo
        {
            get => expedicao.PlacaDoVeiculo;
            set
            {
                // The comparison is ordinal, so a change of letter case alone still counts as an
                // edit.
                if (string.Equals(PlacaDoVeiculo, value,StringComparison.Ordinal))
                    return;
                expedicao.PlacaDoVeiculo = value;
                Notify();
            }
        }
        public List<PalletDaProducaoPackingDTO> Pallets
        {
            get
            {
                if (palletsDaProducao == null)
                {
                    // Fetched for this shipment's production order; a null response becomes an
                    // empty list, so the fetch is not repeated.
                    List<PalletDaProducaoPackingDTO> registroDaProducao =
                        RestClient.Get<List<PalletDaProducaoPackingDTO>>("PackingAPI/RegistroDaProducao", expedicao.IdOrdemDeProducao)  ?? new List<PalletDaProducaoPackingDTO>();
                    // Only pallets with no shipment date are offered, which keeps already shipped
                    // pallets out of the selector.
                    palletsDaProducao = registroDaProducao.Where(p => p.DataDaExpedicao == null).ToList();
                }

                return palletsDaProducao;
            }
        }
        public List<PackingHouseDTO> PackingHouses
        {
            get
            {
                if (packingHouses == null)
                {
                    // If the service returns null, the field stays null and the next read fetches
                    // again.
                    packingHouses = RestClient.Get<List<PackingHouseDTO>>("PackingAPI/PackingHouses");
                }

                return packingHouses;
            }
        }

        public List<LocalDeArmazenagemDTO> Armazens 
        { 
            // Keeps only grain-storing locations, sorted by name, as a new list on every read.
            get => Cache.LocalDeArmazenagemCache.Locais.Where(local => local.ArmazenaGraos).OrderBy(local => local.Nome).ToList();
        }
        public List<CondutorDTO> Motoristas
        {
            get
            {
                if (condutores != null)
                    return condutores;

                // On a null result the field stays null, so the exception below is thrown and the
                // next read tries again.
                condutores = Vendas.ListaCondutores(Login.SessionId)?.ToList();
                if (condutores == null)
                    throw new Exception("Não foi possível recuperar o cadastro de motoristas");

                return condutores;
            }
        }

        public EmissaoDeExpedicaoViewModel(GRBase.Interfaces.IViewServices viewServices, ExpedicaoPackingDTO expedicao)
        {
            this.viewServices = viewServices;
            this.expedicao = expedicao;
            viewServices.ShowDefaultCursor();
        }

        /// <summary>
        /// The selector gets the unshipped pallets and returns the chosen ones; a null return keeps
        /// the previous choice, and if no choice was ever made the rows are left untouched.
        /// </summary>
        public void AdicionaPallets(Func<List<PalletDaProducaoPackingDTO>, List<PalletDaProducaoPackingDTO>> adicionaPallets)
        {
            palletsSelecionados = adicionaPallets(Pallets) ?? palletsSelecionados;
            if (palletsSelecionados == null)
                return;
            PalletsVM.ClearAll();
            foreach (PalletDaProducaoPackingDTO pallet in palletsSelecionados)
            {
                PalletsVM.AddItem(new PalletVM(pallet));
            }
        }
        /// <summary>
        /// Returns true only after both posts succeed; any exception, including the validation ones
        /// thrown below, is shown to the user and turns into false, and the finally block restores
        /// the cursor on every path.
        /// </summary>
        public bool Salva()
        {
            try
            {
                validaFormulario();
                // Form errors are reported through the error notifications rather than thrown, so
                // the method returns false without a message box.
                if (HasErrors)
                    return false;

                if (palletsSelecionados is null || palletsSelecionados.Count == 0)
                {
                    throw new Exception("Selecione ao menos um pallet para ser expedido!");
                }
                viewServices.ShowWaitCursor();

                // The shipment is saved first because each pallet needs its Id; the Id is kept so
                // that saving again after a failed pallet post updates the same shipment.
                IdentificadorDTO expedicaoSalva = RestClient.Post<IdentificadorDTO>("PackingAPI/Expedicoes/SalvaExpedicao", expedicao);
                expedicao.Id = expedicaoSalva.Id;

                if (palletsSelecionados.Count > 0)
                {
                    foreach (PalletDaProducaoPackingDTO pallet in palletsSelecionados)
                    {
                        // The stamps are set before the post, so if it fails the pallets keep them
                        // in memory, and the next Salva writes them again with the new time.
                        pallet.DataDaExpedicao = DateTime.Now;
                        pallet.IdExpedicao = expedicaoSalva.Id;
                    }

                    RestClient.Post("PackingAPI/RegistroDaProducao/SalvaPalletsDaProducao", palletsSelecionados);
                }

                return true;
            }
            catch (Exception e)
            {
                viewServices.ShowError(e);
                return false;
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Clears all errors first, then runs each field check; each check also removes and
        /// re-raises its own field's errors.
        /// </summary>
        private void validaFormulario()
        {
            errors.Clear();
            validaData();
            validaMotorista();
            validaPackingDeOrigem();
            validaArmazem();
            validaPlaca();
        }
        private void validaData()
        {
            RemoveErrors(nameof(DataDeEmissao));
            // A year before 2000 is refused, which also catches an unset DateTime, whose year is
            // 1.
            if (DataDeEmissao.Year < 2000)
            {
                AddError(nameof(DataDeEmissao), "Data de emissão inválida!");
                RaiseErrorsChanged(nameof(DataDeEmissao));
            }
        }
        private void validaMotorista()
        {
            RemoveErrors(nameof(IdMotorista));
            // An Id of 0 means nothing has been selected; the same rule applies to the packing
            // house and the warehouse.
            if (IdMotorista == 0)
            {
                AddError(nameof(IdMotorista), "Selecione um motorista!");
                RaiseErrorsChanged(nameof(IdMotorista));
            }
        }
        private void validaPackingDeOrigem()
        {
            RemoveErrors(nameof(IdPackingHouse));
            if (IdPackingHouse == 0)
            {
                AddError(nameof(IdPackingHouse), "Selecione uma packing house de origem!");
                RaiseErrorsChanged(nameof(IdPackingHouse));
            }
        }
        private void validaArmazem()
        {
            RemoveErrors(nameof(IdArmazemDeDestino));
            if (IdArmazemDeDestino == 0)
            {
                AddError(nameof(IdArmazemDeDestino), "Selecione um armazém de destino!");
                RaiseErrorsChanged(nameof(IdArmazemDeDestino));
            }
        }
        private void validaPlaca()
        {
            RemoveErrors(nameof(PlacaDoVeiculo));
            // A plate made only of spaces is refused as well.
            if (string.IsNullOrWhiteSpace(PlacaDoVeiculo))
            {
                AddError(nameof(PlacaDoVeiculo), "Escreva a placa do veículo!");
                RaiseErrorsChanged(nameof(PlacaDoVeiculo));
            }
        }




        /// <summary>
        /// A pallet row that reads through to its DTO and raises OnSelecionadoChanged whenever the
        /// selection flips.
        /// </summary>
        public class PalletVM : GRBase.viewModel.VmBase
        {
            private readonly PalletDaProducaoPackingDTO pallet;
            private bool isSelecionado;

            public PalletVM() { }
            public PalletVM(PalletDaProducaoPackingDTO pallet) => this.pallet = pallet;

            public virtual int Id => pallet.Id;

            public virtual int Numero => pallet.NumeroDoPallet;

            public virtual decimal Volume => pallet.Volume;

            public virtual int Caixas => pallet.Caixas;

            public virtual string Descricao => pallet.DescricaoDaFichaTecnica;

            public bool IsSelecionado
            {
                get => isSelecionado;
                set
                {
                    if (isSelecionado == value)
                        return;
                    isSelecionado = value;
                    Notify();
                    Notify(nameof(IsSelecionado));
                    // Subscribers receive the row itself and the new value, after the property
                    // notifications have been sent.
                    OnSelecionadoChanged?.Invoke(this, isSelecionado);
                }
            }
            public event Action<PalletVM, bool> OnSelecionadoChanged;
            public void ValidaNumero()
            {
                RemoveErrors(nameof(Numero));
                // The accepted pallet numbers run from 1 to 999,999,999 inclusive.
                if (Numero <= 0 || Numero > 999999999)
                {
                    AddError(nameof(Numero), "Número do pallet inválido");
                    RaiseErrorsChanged(nameof(Numero));
                }
            }
        }
    }
}
