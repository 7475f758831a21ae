using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text.pdf;

namespace MiteZo.Tests
{
    /// <summary>Reads back the text a PDF shows: the strings of its pages' text operators.</summary>
    static class Pdf
    {
        public static string Texto(MemoryStream pdf)
        {
            var reader = new PdfReader(pdf.ToArray());
            var texto = new StringBuilder();
            for (var pagina = 1; pagina <= reader.NumberOfPages; pagina++)
            {
                var conteudo = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(pagina));
                foreach (Match m in Regex.Matches(conteudo, @"\(((?:\\.|[^\\)])*)\)\s*Tj"))
                    texto.Append(Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1")).Append('\n');
            }
            return texto.ToString();
        }
    }
}
