/*
 * Dialog for entering a raw material entry. Focus starts on the container count field, and every
 * text box selects its whole content on focus so a typed value replaces the old one. Saving closes
 * the dialog with a true result only when the view model accepts the data.
 */
using DataTransfer.DTO;
using MiteZo.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MiteZo.Views {
    public partial class EntradaDeMateriaPrimaView: Window {
        private readonly EntradaDeMateriaPrimaViewModel viewModel;

        public EntradaDeMateriaPrimaView(EntradaDeMateriaPrimaPackingDTO entrada) {
            InitializeComponent();
            viewModel = new EntradaDeMateriaPrimaViewModel(entrada);
            DataContext = viewModel;
        }

        private void view_OnLoaded(object sender, RoutedEventArgs e) {
            tbNumeroDeContentores.Focus();
        }

        private void btSalvar_Click(object sender, RoutedEventArgs e) {
            if(btSalvar.IsDefault && !btSalvar.IsFocused)
                btSalvar.Focus();
            if(viewModel.Salva())
                DialogResult = true;
        }

        /// <summary>
        /// The selection is deferred through the dispatcher so it survives the focus change that
        /// follows a mouse click.
        /// </summary>
        private void textBox_OnGotFocus(object sender, RoutedEventArgs e) {
            var textBox = (TextBox)sender;
            textBox.Dispatcher.BeginInvoke((Action)(() => textBox.SelectAll()));
        }

    }
}
