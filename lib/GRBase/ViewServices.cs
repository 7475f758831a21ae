using System;
using System.Windows.Forms;
using GRBase.Interfaces;

namespace GRBase
{
    /// <summary>
    /// IViewServices through Windows Forms (MessageBox and Cursor), as the program's shell is
    /// Windows Forms.
    /// </summary>
    public class ViewServices : IViewServices
    {
        public void ShowError(Exception exception)
        {
            ShowError(exception.Message);
        }

        public void ShowError(string mensagem)
        {
            MessageBox.Show(mensagem, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ShowInfo(string mensagem)
        {
            MessageBox.Show(mensagem, "Informação", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public bool Confirm(string pergunta)
        {
            return MessageBox.Show(pergunta, "Confirmação", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public void ShowWaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public void ShowDefaultCursor()
        {
            Cursor.Current = Cursors.Default;
        }
    }
}
