/*
 * Turns a WPF DataGrid into a PDF in memory. Build sets up the document through the inherited
 * initDocument, adds a footer, the title and one line per header entry, and escreveGrid adds the
 * grid as a table. The document is then closed before its stream is handed out. AddCell copies
 * DefaultCell, so changing DefaultCell affects only cells added after the change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfUtility
{
    /// <summary>Prints a WPF DataGrid's visible columns and rows under a title and header lines.</summary>
    public class WpfPdfBuilder : BasicPdfWriter
    {
        // By the index of FConfiguraImpressao's paper list: A4, Carta, Ofício.
        private static readonly Rectangle[] papeis = { PageSize.A4, PageSize.Letter, PageSize.Legal };

        public static MemoryStream Build(int indiceDoPapel, DataGrid grid, string titulo, Dictionary<string, string> cabecalho, string nomeDoAplicativo, bool paisagem)
        {
            // An out-of-range index falls back to A4, so 5 or -1 both pick index 0.
            var papel = papeis[indiceDoPapel < 0 || indiceDoPapel >= papeis.Length ? 0 : indiceDoPapel];
            var builder = new WpfPdfBuilder();
            // Rotate swaps width and height for landscape. Each margin is 20 points.
            builder.initDocument(paisagem ? papel.Rotate() : papel, 20, 20, 20, 20);
            // The true flag appends the page number after the phrase. The date and time are fixed
            // when Build runs.
            var rodape = new HeaderFooter(new Phrase($"{nomeDoAplicativo} - {DateTime.Now:dd/MM/yyyy HH:mm} - Página ", ARIAL_8_NORMAL), true)
            {
                Alignment = Element.ALIGN_CENTER,
                Border = Rectangle.NO_BORDER
            };
            // The footer is set before Open so it applies from the first page.
            builder.document.Footer = rodape;
            builder.document.Open();
            builder.document.Add(new Paragraph(titulo, ARIAL_12_BOLD) { Alignment = Element.ALIGN_CENTER, SpacingAfter = 6 });
            foreach (var linha in cabecalho ?? new Dictionary<string, string>())
            {
                builder.document.Add(new Paragraph($"{linha.Key}: {linha.Value}", ARIAL_8_NORMAL));
            }
            builder.escreveGrid(grid);
            builder.document.Close();
            return builder.GetMemoryStream();
        }

        private void escreveGrid(DataGrid grid)
        {
            var colunas = DataGridConteudo.Colunas(grid);
            // With no visible columns, no table is added and the PDF holds only the title and
            // header lines.
            if (colunas.Count == 0)
            {
                return;
            }
            // HeaderRows = 1 repeats the column titles at the top of every page.
            table = new PdfPTable(colunas.Count) { WidthPercentage = 100, HeaderRows = 1, SpacingBefore = 6 };
            // Widths keep the on-screen proportions, so 100 and 300 pixels become 25% and 75% of
            // the page. The minimum of 1 keeps a zero-width column in the table.
            table.SetWidths(colunas.Select(c => (float)Math.Max(c.ActualWidth, 1)).ToArray());
            table.DefaultCell.BorderWidth = 0.5f;
            table.DefaultCell.VerticalAlignment = VERTICAL_ALIGN_CENTER;
            table.DefaultCell.BackgroundColor = TABLE_HEADER_BACKGROUND_COLOR;
            foreach (var coluna in colunas)
            {
                AddCell(DataGridConteudo.Cabecalho(coluna), HORIZONTAL_ALIGN_CENTER, ARIAL_8_BOLD);
            }
            // Switched after the header cells, so only body cells are white.
            table.DefaultCell.BackgroundColor = BaseColor.White;
            foreach (var item in DataGridConteudo.Linhas(grid))
            {
                foreach (var coluna in colunas)
                {
                    AddCell(DataGridConteudo.Texto(coluna, item), HORIZONTAL_ALIGN_LEFT);
                }
            }
            document.Add(table);
        }
    }
}
