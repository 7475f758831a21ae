using System;

namespace GRBase.Interfaces
{
    /// <summary>What a view model asks of the screen: messages, a yes/no question and the wait cursor.</summary>
    public interface IViewServices
    {
        void ShowError(Exception exception);
        void ShowError(string mensagem);
        void ShowInfo(string mensagem);
        bool Confirm(string pergunta);
        void ShowWaitCursor();
        void ShowDefaultCursor();
    }
}
