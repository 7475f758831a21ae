/*
 * Binds three discard amounts (pre-cleaning, harvest and packing) directly to the discard DTO
 * passed to the constructor, so edits change that object. Salva posts the DTO and returns true. If
 * the post throws, it shows the error and returns false.
 */
using GRBase;
using DataTransfer.DTO;
using WebserviceClients.Rest;
using System;

namespace MiteZo.ViewModels
{
    public class DescartesPackingViewModel : GRBase.viewModel.VmBase
    {
        private ViewServices viewServices = new ViewServices();

        private DescarteDeMateriaPrimaPackingDTO descarte;

        public decimal? DescartePreLimpeza {
            get => descarte.DescartePreLimpeza;
            set
            {
                // Nullable equality treats two nulls as equal and a null as different from any
                // value. Clearing a field therefore notifies once, and clearing it again does
                // nothing.
                if(System.Nullable<decimal>.Equals(DescartePreLimpeza, value)) return;
                descarte.DescartePreLimpeza = value;
                Notify("DescartePreLimpeza");
            }
        }

        public decimal? DescarteDeColheita {
            get => descarte.DescarteDeColheita;
            set
            {
                if(System.Nullable<decimal>.Equals(DescarteDeColheita, value)) return;
                descarte.DescarteDeColheita = value;
                Notify("DescarteDeColheita");
            }
        }

        public decimal? DescarteDeEmbalamento {
            get => descarte.DescarteDeEmbalamento;
            set
            {
                if(System.Nullable<decimal>.Equals(DescarteDeEmbalamento, value)) return;
                descarte.DescarteDeEmbalamento = value;
                Notify("DescarteDeEmbalamento");
            }
        }

        public DescartesPackingViewModel(DescarteDeMateriaPrimaPackingDTO descarte)
        {
            this.descarte = descarte;
        }

        public bool Salva()
        {
            try
            {
                // The wait cursor is switched back in finally, on both the success path and the
                // error path.
                viewServices.ShowWaitCursor();
                RestClient.Post("PackingAPI/Descartes/SalvaDescartes", descarte);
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
