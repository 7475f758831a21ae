using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GRBase.Interfaces;

namespace MiteZo.Tests
{
    /// <summary>
    /// Answers the Windows Forms message boxes that ViewServices shows, as a user would: a timer
    /// that ticks inside the dialog's own message loop reads each box and closes it with the
    /// answer given. Nothing is left open.
    /// </summary>
    static class Dialogos
    {
        public static List<string> Responde(Action acao, DialogResult resposta = DialogResult.Yes)
        {
            var mensagens = new List<string>();
            var timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    var campoDoTexto = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    mensagens.Add((string)campoDoTexto?.GetValue(form) ?? form.Text);
                    form.DialogResult = resposta;
                    form.Close();
                }
            };
            timer.Start();
            try
            {
                acao();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return mensagens;
        }
    }

    /// <summary>The screen as a view model sees it: records each message and answers each question.</summary>
    class Tela : IViewServices
    {
        public List<string> Mensagens { get; } = new List<string>();
        public bool Resposta { get; set; } = true;

        public void ShowError(Exception exception) => Mensagens.Add(exception.Message);
        public void ShowError(string mensagem) => Mensagens.Add(mensagem);
        public void ShowInfo(string mensagem) => Mensagens.Add(mensagem);
        public bool Confirm(string pergunta)
        {
            Mensagens.Add(pergunta);
            return Resposta;
        }
        public void ShowWaitCursor() { }
        public void ShowDefaultCursor() { }
    }
}
