/*
 * Shows the packer ranking and keeps it current: the view model refreshes once at construction,
 * then again on each Loaded and every minute after that while the control stays loaded. Unloaded
 * cancels the token the loop waits on, which ends the loop. The remaining handlers forward the
 * filter buttons to the view model, copy a picked date into the production date text box and open
 * the export popup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GRBase;

namespace MiteZo.UserControls
{
    /// <summary>
    /// Interaction logic for RankingDasEmbaladeirasUserControl.xaml
    /// </summary>
    public partial class RankingDasEmbaladeirasUserControl
    {
        readonly MiteZo.ViewModels.RankingDasEmbaladeirasViewModel viewModel;
        readonly ViewServices viewServices = new ViewServices();


        public RankingDasEmbaladeirasUserControl()
        {
            viewModel = new MiteZo.ViewModels.RankingDasEmbaladeirasViewModel();
            viewModel.Atualiza();
            InitializeComponent();
            DataContext = this.viewModel;
        }

        /// <summary>
        /// Each Loaded starts its loop with a fresh token, which Unloaded cancels.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Refreshes first, then waits a minute; a cancel during the wait throws, and the catch
        /// swallows it so the loop simply ends.
        /// </summary>
        private async Task iniciaLoopAsync()
        {
            try
            {
                while (!cancellationTokenSource.Token.IsCancellationRequested)
                {
                    viewModel.Atualiza();

                    await Task.Delay(TimeSpan.FromMinutes(1), cancellationTokenSource.Token);
                }
            }
            catch
            {
                //ignore
            }
        }


        async void userControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new source is needed on each load because one cancelled by Unloaded stays
                // cancelled.
                cancellationTokenSource = new CancellationTokenSource();
                await iniciaLoopAsync();
            }
            catch
            {
                //ignore
            }
        }
        

        void userControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            cancellationTokenSource.Cancel();
        }

        void btAtualizar_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.Atualiza();
        }

        private void dpDataDaProducao_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker datePicker = sender as DatePicker;

            if (!datePicker.SelectedDate.HasValue) return;
            
            // The date is written day first with a four-digit year, and UpdateSource pushes the
            // text to the bound property at once instead of waiting for the binding's usual
            // trigger.
            tbDataDaProducao.Text = datePicker.SelectedDate.Value.ToString("dd/MM/yyyy");
            tbDataDaProducao.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            // Clearing the picker resets its selection, so picking the same date again still
            // raises this event; the reset re-enters this handler with no value and returns at the
            // check above.
            datePicker.Text = "";
        }

        void btCancelar_OnClick(object sender, RoutedEventArgs e)
        {
          viewModel.CancelaFiltro();
        }

        void btOk_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.AplicaFiltro();
        }

        private void miExportarParaExcel_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void miExportarParaPdf_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        private void tbDataFinal_OnGotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox) sender;
            // The selection is queued on the dispatcher so it runs after the focus change finishes
            // and is not undone by the click that gave focus.
            textBox.Dispatcher.BeginInvoke((Action) (textBox.SelectAll));
        }

        private void tbDataDaProducao_OnGotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox) sender;
            textBox.Dispatcher.BeginInvoke((Action)(textBox.SelectAll));
        }

        private void btExportar_OnClick(object sender, RoutedEventArgs e)
        {
            popupExportar.IsOpen = true;
        }

        private void CheckBoxConciliar_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void CheckBoxConciliar_Unchecked(object sender, RoutedEventArgs e)
        {
        }
    }
}
