using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text.pdf;

namespace MiteZo.Tests
{
    /// <summary>Reads back the text a PDF shows: the strings of its pages' text operators.</summary>
    static class Pdf
    {
        /// <summary>
        /// The text of the PDF that the action writes to the temp folder (FileWriter), the viewer's
        /// messages answered.
        /// </summary>
        public static string Gerado(Action acao)
        {
            var antes = Directory.GetFiles(Path.GetTempPath(), "*.pdf");
            Dialogos.Responde(acao);
            var novo = Directory.GetFiles(Path.GetTempPath(), "*.pdf").Except(antes).Single();
            return Texto(new MemoryStream(File.ReadAllBytes(novo)));
        }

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
