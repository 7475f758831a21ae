/*
 * Two-grid picker: the left grid lists pallets available for selection and the right grid the
 * chosen ones. Both grids are bound straight to view model collections that the include and remove
 * calls act on. Buttons act on all highlighted rows, and a double-click acts on one row. Typing in
 * the search box restarts a timer, and the search runs only once the timer fires. The caller reads
 * ItensSelecionados after OK, which closes the window only when AplicaSelecao accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DataTransfer.DTO;
using GRBase;
using MiteZo.ViewModels;

namespace MiteZo.Views
{
    public partial class SelecaoDePalletsView : Window
    {
        public SelecaoDePalletsViewModel ViewModel { get; }
        /// <summary>
        /// Each read builds a new list from PalletsSelecionados, so callers get a snapshot that
        /// later changes to the view model do not alter.
        /// </summary>
        public List<PalletDaProducaoPackingDTO> ItensSelecionados => ViewModel.PalletsSelecionados.ToList();

        private readonly ViewServices viewServices = new();
        /// <summary>
        /// A 600 ms debounce interval for the search box, so a search runs only after typing pauses
        /// that long.
        /// </summary>
        private readonly DispatcherTimer timer = new() { Interval = new TimeSpan(0, 0, 0, 0, 600) };

        public SelecaoDePalletsView(IEnumerable<PalletDaProducaoPackingDTO> pallets)
        {
            InitializeComponent();
            // The window height is 85% of the primary screen, for example 918 px on a 1080 px
            // screen.
            Height = SystemParameters.PrimaryScreenHeight * 0.85;

            ViewModel = new SelecaoDePalletsViewModel(new ViewServices(), pallets);
            gridItensParaSelecao.ItemsSource = ViewModel.PalletsParaSelecao;
            gridItensSelecionados.ItemsSource = ViewModel.PalletsSelecionados;

            timer.Tick += timer_Tick;
        }

        private void timer_Tick(object? sender, EventArgs e)
        {
            try
            {
                // Stopping first makes each tick a single search, and the timer stays stopped even
                // if the search throws; the error is shown instead of propagating.
                timer.Stop();
                ViewModel.PalletsParaSelecao.Search(tbLocalizarPallet.Text);
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
        }

        private void btIncluirSelecao_OnClick(object sender, RoutedEventArgs e)
        {
            List<PalletDaProducaoPackingDTO> itens = gridItensParaSelecao.SelectedItems.Cast<PalletDaProducaoPackingDTO>()
                .ToList();

            ViewModel.IncluiItensNaSelecao(itens);
        }

        private void btRemoverSelecao_OnClick(object sender, RoutedEventArgs e)
        {
            List<PalletDaProducaoPackingDTO> itens = gridItensSelecionados.SelectedItems.Cast<PalletDaProducaoPackingDTO>()
                .ToList();

            ViewModel.RemoveItensDaSelecao(itens);
        }

        private void gridItensParaSelecao_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With no row selected, nothing is moved.
            if (!(gridItensParaSelecao.SelectedItem is PalletDaProducaoPackingDTO pallet))
                return;
            List<PalletDaProducaoPackingDTO> itens = new()
            {
                pallet
            };
            
            ViewModel.IncluiItensNaSelecao(itens);
        }

        private void gridItensSelecionados_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(gridItensSelecionados.SelectedItem is PalletDaProducaoPackingDTO pallet))
                return;
            List<PalletDaProducaoPackingDTO> itens = new()
            {
                pallet
            };
            
            ViewModel.RemoveItensDaSelecao(itens);
        }

        private void tbLocalizarPallet_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            timer.Stop();
            // Stop followed by Start resets the countdown, so typing "ab" quickly yields one
            // search for "ab", 600 ms after the last key.
            timer.Start();
        }

        private void btOk_OnClick(object sender, RoutedEventArgs e)
        {
            // A refused selection keeps the picker open.
            if (ViewModel.AplicaSelecao())
                DialogResult = true;
        }
    }
}
