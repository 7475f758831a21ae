/*
 * Edits a raw-material entry DTO passed to the constructor. Changing either the number of
 * containers or the average weight per container recalculates the stored net total. Salva checks
 * that both values are above zero, posts the entry, and shows any failure to the user, returning
 * false in that case.
 */
using DataTransfer.DTO;
using System;
using WebserviceClients.Rest;

namespace MiteZo.ViewModels
{
    public class EntradaDeMateriaPrimaViewModel : GRBase.viewModel.VmBase
    {
        /// <summary>
        /// Each instance creates its own ViewServices instead of receiving one.
        /// </summary>
        private readonly GRBase.ViewServices viewServices = new GRBase.ViewServices();
        private EntradaDeMateriaPrimaPackingDTO entrada;


        public decimal? ValorUnitarioDoProduto => entrada.ValorUnitarioDoProduto;
        public string NomeLavouraDeOrigem => entrada.NomeLavouraDeOrigem;
        public int? NumeroDeContentores
        {
            get => entrada.NumeroDeContentores;
            set
            {
                if (Nullable.Equals(NumeroDeContentores, value))
                    return;
                entrada.NumeroDeContentores = value;
                // A missing factor counts as 0; the product is rounded to a whole number, e.g.
                // 3 × 12.9 = 38.7 stored as 39.
                entrada.PesoLiquidoTotal = (int)Decimal.Round( (entrada.NumeroDeContentores ?? 0) * (entrada.PesoMedioPorContentor ?? 0));
                notify(nameof(PesoLiquidoTotal));
                Notify();
            }
        }
        public decimal? PesoMedioPorContentor
        {
            get => entrada.PesoMedioPorContentor;
            set
            {
                if (Nullable.Equals(PesoMedioPorContentor, value))
                    return;
                entrada.PesoMedioPorContentor = value;
                // Same formula as the container-count setter, so the total follows whichever of
                // the two values changed last.
                entrada.PesoLiquidoTotal = (int)Decimal.Round((entrada.NumeroDeContentores ?? 0) * (entrada.PesoMedioPorContentor ?? 0));
                notify(nameof(PesoLiquidoTotal));
                Notify();
            }
        }
        /// <summary>
        /// Read-only; it changes only through the two setters above.
        /// </summary>
        public int? PesoLiquidoTotal => entrada.PesoLiquidoTotal;

        public EntradaDeMateriaPrimaViewModel(EntradaDeMateriaPrimaPackingDTO entrada)
        {
            this.entrada = entrada;
        }

        public bool Salva()
        {
            try
            {
                // Validation throws instead of collecting errors, so an invalid entry is never
                // posted and its message reaches the user through the catch below.
                valida();
                viewServices.ShowWaitCursor();
                RestClient.Post("PackingAPI/EntradaDeMateriaPrima/SalvaEntrada", this.entrada);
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
        private void valida()
        {
            // An empty field is refused as a value not above 0.
            if (!(NumeroDeContentores > 0))
                throw new Exception("O número de contentores deve ser maior que 0");
            if (!(PesoMedioPorContentor > 0))
                throw new Exception("O peso médio por contentor deve ser maior que 0");
        }
    }
}
