using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace GRBase.viewModel
{
    /// <summary>
    /// Base of the view models: property change notification (under each name the callers use)
    /// and per-property validation errors for WPF (INotifyDataErrorInfo).
    /// </summary>
    public class VmBase : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        protected readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => errors.Count > 0;

        public IEnumerable GetErrors(string propertyName)
        {
            return propertyName != null && errors.TryGetValue(propertyName, out var lista) ? lista : null;
        }

        /// <summary>Every current error by property, so a parent view model can take its items' errors.</summary>
        public Dictionary<string, List<string>> GetErrors()
        {
            return errors;
        }

        /// <summary>Raises PropertyChanged for every property.</summary>
        public void NotifyAll()
        {
            Notify(string.Empty);
        }

        protected void Notify([CallerMemberName] string propriedade = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriedade));
        }

        protected void Notify<T>(Expression<Func<T>> propriedade)
        {
            Notify(nome(propriedade));
        }

        protected void notify(string propriedade)
        {
            Notify(propriedade);
        }

        protected void notify<T>(Expression<Func<T>> propriedade)
        {
            Notify(nome(propriedade));
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propriedade = null)
        {
            Notify(propriedade);
        }

        protected void AddError(string propriedade, string erro)
        {
            if (!errors.TryGetValue(propriedade, out var lista))
            {
                errors[propriedade] = lista = new List<string>();
            }
            if (!lista.Contains(erro))
            {
                lista.Add(erro);
            }
        }

        protected void AddError<T>(Expression<Func<T>> propriedade, string erro)
        {
            AddError(nome(propriedade), erro);
        }

        protected void AddErrors(Dictionary<string, List<string>> outros)
        {
            foreach (var par in outros)
            {
                foreach (var erro in par.Value)
                {
                    AddError(par.Key, erro);
                }
            }
        }

        /// <summary>
        /// Clears the property's errors and tells the view, which then stops showing them (also
        /// after errors.Clear(), which tells nobody).
        /// </summary>
        protected void RemoveErrors(string propriedade)
        {
            errors.Remove(propriedade);
            RaiseErrorsChanged(propriedade);
        }

        protected void RemoveErrors<T>(Expression<Func<T>> propriedade)
        {
            RemoveErrors(nome(propriedade));
        }

        protected void RaiseErrorsChanged(string propriedade)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propriedade));
        }

        protected void RaiseErrorsChanged<T>(Expression<Func<T>> propriedade)
        {
            RaiseErrorsChanged(nome(propriedade));
        }

        private static string nome<T>(Expression<Func<T>> propriedade)
        {
            return ((MemberExpression)propriedade.Body).Member.Name;
        }
    }
}
