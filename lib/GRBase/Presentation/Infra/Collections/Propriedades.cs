using System;
using System.Collections.Generic;
using System.ComponentModel;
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

        /// <summary>Reorders the list in place by the value at the property path.</summary>
        public static void Ordena<T>(List<T> itens, string caminho, ListSortDirection direcao)
        {
            var ordenados = direcao == ListSortDirection.Ascending
                ? itens.OrderBy(i => Valor(i, caminho)).ToList()
                : itens.OrderByDescending(i => Valor(i, caminho)).ToList();
            itens.Clear();
            itens.AddRange(ordenados);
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
