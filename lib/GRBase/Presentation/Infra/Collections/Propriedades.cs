using System;
using System.Globalization;
using System.Linq;

namespace Presentation.Infra.Collections
{
    /// <summary>Reflection helpers shared by the extended collections' Sort and Search.</summary>
    internal static class Propriedades
    {
        /// <summary>The value at a property path such as "Nome" or "Pallet.Numero"; null along the way gives null.</summary>
        public static object Valor(object item, string caminho)
        {
            foreach (var nome in caminho.Split('.'))
            {
                item = item?.GetType().GetProperty(nome)?.GetValue(item);
            }
            return item;
        }

        /// <summary>True when the text of any public text, number or date property contains the search text, ignoring case.</summary>
        public static bool Contem(object item, string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
            {
                return true;
            }
            return item.GetType().GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && isTextoNumeroOuData(p.PropertyType))
                .Select(p => Convert.ToString(p.GetValue(item), CultureInfo.CurrentCulture))
                .Any(s => s != null && s.IndexOf(texto.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0);
        }

        private static bool isTextoNumeroOuData(Type tipo)
        {
            tipo = Nullable.GetUnderlyingType(tipo) ?? tipo;
            return tipo == typeof(string) || tipo == typeof(decimal) || tipo == typeof(DateTime) || (tipo.IsPrimitive && tipo != typeof(bool));
        }
    }
}
