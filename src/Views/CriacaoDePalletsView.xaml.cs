/*
 * Dialog that collects the parameters for creating pallets. On save the view model validates and
 * stores them, and after DialogResult is true the caller reads NumeroDePallets and IdFichaTecnica
 * back from this window.
 */
using DataTransfer.DTO;
using GRBase;
using MiteZo.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MiteZo.Views {
    public partial class CriacaoDePalletsView: Window {
        private readonly CriacaoDePalletsViewModel viewModel;

        /// <summary>
        /// These pass the view model's values to the caller and can be null when the user left a
        /// field empty.
        /// </summary>
        public int? NumeroDePallets => viewModel.NumeroDePallets;
        public int? IdFichaTecnica => viewModel.IdFichaTecnica;

        public CriacaoDePalletsView(ParametrosDeCriacaoDePalletsDTO parametros) {
            InitializeComponent();
            viewModel = new CriacaoDePalletsViewModel(new ViewServices(), parametros);
            DataContext = viewModel;
        }

        private void view_OnLoaded(object sender, RoutedEventArgs e) {
            tbNumeroDePallets.Focus();
        }

        private void btSalvar_Click(object sender, RoutedEventArgs e) {
            if(btSalvar.IsDefault && !btSalvar.IsFocused)
                btSalvar.Focus();
            if(viewModel.Salva())
                DialogResult = true;
        }

        private void textBox_OnGotFocus(object sender, RoutedEventArgs e) {
            var textBox = (TextBox)sender;
            // SelectAll is queued on the dispatcher so it runs after focus handling has finished,
            // since a mouse click would otherwise place the caret and clear the selection.
            textBox.Dispatcher.BeginInvoke((Action)(() => textBox.SelectAll()));
        }

    }
}
