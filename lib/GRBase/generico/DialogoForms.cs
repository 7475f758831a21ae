using System;
using System.Drawing;
using System.Windows.Forms;

namespace GRBase.generico
{
    /// <summary>Lays out the framework's Windows Forms dialogs: the content above an OK / Cancelar bar.</summary>
    internal static class DialogoForms
    {
        /// <summary>OK closes with DialogResult.OK only when confirma (if any) returns true.</summary>
        public static void Monta(Form form, string titulo, Control conteudo, Size tamanho, Func<bool> confirma = null)
        {
            form.Text = titulo;
            form.ClientSize = tamanho;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.ShowInTaskbar = false;

            var btOk = new Button { Text = "OK" };
            var btCancelar = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel };
            btOk.Click += (s, e) =>
            {
                if (confirma == null || confirma())
                {
                    form.DialogResult = DialogResult.OK;
                }
            };
            var barra = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36, Padding = new Padding(4) };
            barra.Controls.Add(btCancelar);
            barra.Controls.Add(btOk);

            conteudo.Dock = DockStyle.Fill;
            form.Padding = new Padding(8);
            form.Controls.Add(conteudo);
            form.Controls.Add(barra);
            form.AcceptButton = btOk;
            form.CancelButton = btCancelar;
        }
    }
}
