using System;
using System.Windows;
using System.Windows.Controls;

namespace GRBase.generico
{
    /// <summary>Lays out the framework's WPF dialogs: the content above an OK / Cancelar bar.</summary>
    internal static class DialogoWpf
    {
        /// <summary>OK runs confirma and closes the window with DialogResult true.</summary>
        public static void Monta(Window janela, string titulo, UIElement conteudo, Action confirma)
        {
            janela.Title = titulo;
            janela.Width = 400;
            janela.Height = 450;
            janela.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            janela.ShowInTaskbar = false;

            var btOk = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(4) };
            var btCancelar = new Button { Content = "Cancelar", IsCancel = true, Width = 80, Margin = new Thickness(4) };
            btOk.Click += (s, e) =>
            {
                confirma();
                janela.DialogResult = true;
            };
            var barra = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            barra.Children.Add(btOk);
            barra.Children.Add(btCancelar);

            var painel = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(barra, Dock.Bottom);
            painel.Children.Add(barra);
            painel.Children.Add(conteudo);
            janela.Content = painel;
        }
    }
}
