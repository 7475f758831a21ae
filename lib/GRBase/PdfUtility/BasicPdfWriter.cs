using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfUtility
{
    /// <summary>
    /// Base of the PDF builders: one document written to a memory stream, the table being filled,
    /// the font for new cells, and the shared fonts and alignments.
    /// </summary>
    public class BasicPdfWriter
    {
        protected const int HORIZONTAL_ALIGN_LEFT = Element.ALIGN_LEFT;
        protected const int HORIZONTAL_ALIGN_CENTER = Element.ALIGN_CENTER;
        protected const int VERTICAL_ALIGN_CENTER = Element.ALIGN_MIDDLE;

        protected static readonly BaseColor TABLE_HEADER_BACKGROUND_COLOR = new BaseColor(230, 230, 230);

        protected static readonly Font ARIAL_8_NORMAL = FontFactory.GetFont(FontFactory.HELVETICA, 8, Font.NORMAL, BaseColor.Black);
        protected static readonly Font ARIAL_8_BOLD = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 8, Font.NORMAL, BaseColor.Black);
        protected static readonly Font ARIAL_10_BOLD = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 10, Font.NORMAL, BaseColor.Black);
        protected static readonly Font ARIAL_12_BOLD = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 12, Font.NORMAL, BaseColor.Black);

        protected Document document;
        protected PdfPTable table;
        protected Font currentFont = ARIAL_8_NORMAL;

        private MemoryStream stream;

        /// <summary>Creates the document over a new memory stream; the caller opens it.</summary>
        protected void initDocument(Rectangle pageSize, float marginLeft, float marginRight, float marginTop, float marginBottom)
        {
            stream = new MemoryStream();
            document = new Document(pageSize, marginLeft, marginRight, marginTop, marginBottom);
            // The stream stays open after document.Close so GetMemoryStream can hand it out.
            PdfWriter.GetInstance(document, stream).CloseStream = false;
        }

        /// <summary>The finished PDF, rewound; call after document.Close.</summary>
        public MemoryStream GetMemoryStream()
        {
            stream.Position = 0;
            return stream;
        }

        /// <summary>Adds a cell shaped like the table's DefaultCell, in the given alignment and font (currentFont when none).</summary>
        protected void AddCell(string texto, int alinhamento, Font fonte = null)
        {
            var cell = new PdfPCell(table.DefaultCell)
            {
                Phrase = new Phrase(texto ?? "", fonte ?? currentFont),
                HorizontalAlignment = alinhamento
            };
            table.AddCell(cell);
        }

        protected void AddCell(List<string> textos)
        {
            foreach (var texto in textos)
            {
                AddCell(texto, table.DefaultCell.HorizontalAlignment);
            }
        }
    }
}
