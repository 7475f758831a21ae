using System;
using System.Collections.Generic;
using System.Linq;

namespace Infra.TypeExtension
{
    public static class MyString
    {
        /// <summary>The number in the text; 0 when blank or not a number.</summary>
        public static int ToInt(this string texto)
        {
            return int.TryParse(texto, out var numero) ? numero : 0;
        }

        /// <summary>The numbers in a list such as "12,15,20" (commas, semicolons or spaces).</summary>
        public static List<int> ToIntList(this string texto)
        {
            return texto.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Trim().ToInt())
                .ToList();
        }

        /// <summary>True when every character is printable ASCII, the only ones the tax authority's documents accept.</summary>
        public static bool IsAsciiReceitaFederal(this string texto)
        {
            return texto.All(c => c >= ' ' && c <= '~');
        }
    }
}
