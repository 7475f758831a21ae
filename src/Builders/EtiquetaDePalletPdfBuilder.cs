/*
 * Builds pallet labels as PDF with iTextSharp, one 190 × 98 mm page per pallet, and returns them
 * as a MemoryStream. Both static entry points create a builder, copy the company, customer,
 * packing, importer and class into its fields, open the document, and then call the four block
 * methods in a fixed order: header, pallet and destination, exporter and importer, and the
 * six-column grid. Each block builds a fresh table through criaTabela, stores it in the inherited
 * table field and adds it to the inherited document, reading only the builder's fields. Because of
 * that, the batch method only swaps the pallet field between pages. The document is opened before
 * the first block and closed before the stream is taken.
 */
using DataTransfer.DTO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfUtility;
using System;
using SkiaSharp;
using System.IO;
using System.Linq;


namespace MiteZo.Builders
{
    public class EtiquetaDePalletPdfBuilder : BasicPdfWriter
    {
        private ClienteFornecedorDTO cliente;
        /// <summary>
        /// This is the only field that changes after construction: GeraPdfLote reassigns it before
        /// each page, and every block method reads the current pallet from here.
        /// </summary>
        private PalletDaProducaoPackingDTO pallet;
        private PackingHouseDTO packing;
        private EmpresaDTO empresa;
        private string ggn;

        // Classe e importador impressos na etiqueta
        private string classe;
        /// <summary>
        /// A null importador makes the IMPORTER cell fall back to the company name, but an empty
        /// string is printed as empty because ?? only replaces null.
        /// </summary>
        private string importador;

        /// <summary>
        /// Produces one label page per pallet in sequence order, and every label in the batch
        /// shares the same importador and classe.
        /// </summary>
        public static MemoryStream GeraPdfLote(
            ClienteFornecedorDTO cliente,
            System.Collections.Generic.IEnumerable<PalletDaProducaoPackingDTO> pallets,
            PackingHouseDTO packing,
            EmpresaDTO empresa,
            string importador,
            string classe = "")
        {
            var pdfBuilder = new EtiquetaDePalletPdfBuilder
            {
                cliente = cliente,
                packing = packing,
                empresa = empresa,
                ggn = empresa.NumeroGGN,
                importador = importador, // Passa o importador
                classe = classe ?? ""    // Passa a classe
            };

            pdfBuilder.inicializaDocumento();

            // A null sequence becomes an empty list, so the loop adds no labels; ToList also fixes
            // the count used for the page-break test.
            var lista = pallets?.ToList() ?? new System.Collections.Generic.List<PalletDaProducaoPackingDTO>();

            for (int i = 0; i < lista.Count; i++)
            {
                pdfBuilder.pallet = lista[i];

                pdfBuilder.cabecalho();
                pdfBuilder.blocoPalletEDestino();
                pdfBuilder.blocoExporterImporter();
                pdfBuilder.gradeInferior();

                // A new page is started only between labels, so no page is added after the last
                // one; for three pallets, breaks follow the first and second labels.
                if (i < lista.Count - 1)
                {
                    pdfBuilder.document.NewPage();
                }
            }

            // Close must come before GetMemoryStream so the returned stream is taken from a
            // finished document.
            pdfBuilder.document.Close();
            return pdfBuilder.GetMemoryStream();
        }

        /// <summary>
        /// Single-label variant with the same field setup and block order as GeraPdfLote, without
        /// the page loop.
        /// </summary>
        public static MemoryStream GeraPdf(
            ClienteFornecedorDTO cliente,
            PalletDaProducaoPackingDTO pallet,
            PackingHouseDTO packing,
            EmpresaDTO empresa,
            string importador,
            string classe = "")
        {
            var pdfBuilder = new EtiquetaDePalletPdfBuilder
            {
                cliente = cliente,
                pallet = pallet,
                packing = packing,
                empresa = empresa,
                ggn = empresa.NumeroGGN,
                importador = importador, // Passa o importador
                classe = classe ?? ""    // Passa a classe
            };

            pdfBuilder.inicializaDocumento();

            pdfBuilder.cabecalho();
            pdfBuilder.blocoPalletEDestino();
            pdfBuilder.blocoExporterImporter();
            pdfBuilder.gradeInferior();

            pdfBuilder.document.Close();
            return pdfBuilder.GetMemoryStream();
        }

        private void inicializaDocumento()
        {
            // MillimetersToPoints converts at 72/25.4 points per millimetre, so 190 × 98 mm
            // becomes about 538.6 × 277.8 points, with margins of about 5.7 points on every side.
            float larguraMm = 190f;
            float alturaMm = 98f;
            float margemMm = 2f;

            Rectangle pageSize = new Rectangle(
                Utilities.MillimetersToPoints(larguraMm),
                Utilities.MillimetersToPoints(alturaMm)
            );

            initDocument(
                pageSize,
                Utilities.MillimetersToPoints(margemMm),
                Utilities.MillimetersToPoints(margemMm),
                Utilities.MillimetersToPoints(margemMm),
                Utilities.MillimetersToPoints(margemMm)
            );

            // The document must be open before any block method adds a table to it.
            document.Open();
        }

        private void cabecalho()
        {
            table = criaTabela(new[] { 50, 50 });
            table.WidthPercentage = 100;
            table.SpacingBefore = 0;
            table.DefaultCell.BorderWidth = 1f;
            table.DefaultCell.Padding = 3;

            // The left cell's right border is 1.2 while the right cell's left border is 0, so the
            // shared divider is drawn once, at 1.2.
            var cellEsq = new PdfPCell { BorderWidth = 1f, Padding = 3 };
            cellEsq.BorderWidthRight = 1.2f;

            // A missing or unreadable logo gives null; a single-space phrase is added instead so
            // the cell still has content above the PRODUCE OF BRAZIL line.
            var logoImg = getImageSafe(empresa?.Logotipo);
            if (logoImg != null)
            {
                // ScaleToFit keeps the aspect ratio while fitting the logo inside an 18 × 12 mm
                // box.
                logoImg.ScaleToFit(Utilities.MillimetersToPoints(18f), Utilities.MillimetersToPoints(12f));
                logoImg.Alignment = Element.ALIGN_LEFT;
                cellEsq.AddElement(logoImg);
            }
            else
            {
                cellEsq.AddElement(new Phrase(" ", ARIAL_8_BOLD));
            }

            var produceText = new Paragraph("PRODUCE OF BRAZIL", ARIAL_10_BOLD)
            {
                Alignment = Element.ALIGN_LEFT,
                SpacingBefore = 2f
            };
            cellEsq.AddElement(produceText);

            table.AddCell(cellEsq);

            var cellDir = new PdfPCell { BorderWidth = 1f, Padding = 3 };
            cellDir.BorderWidthLeft = 0;

            var razaoSocial = new Paragraph(empresa?.RazaoSocial ?? "", ARIAL_10_BOLD)
            {
                Alignment = Element.ALIGN_RIGHT
            };
            // A null ggn concatenates as empty text, so the line prints just GGN:.
            var ggnParagraph = new Paragraph("GGN:" + ggn)
            {
                Alignment = Element.ALIGN_RIGHT,
                SpacingBefore = 2f
            };

            cellDir.AddElement(razaoSocial);
            cellDir.AddElement(ggnParagraph);

            table.AddCell(cellDir);

            document.Add(table);
        }

        private void blocoPalletEDestino()
        {
            table = criaTabela(new[] { 60, 40 });
            table.WidthPercentage = 100;
            table.SpacingBefore = 2f;
            table.DefaultCell.Padding = 4;
            table.DefaultCell.BorderWidth = 1.2f;

            var cellPallet = new PdfPCell { BorderWidth = 1.2f, Padding = 4 };
            cellPallet.AddElement(new Paragraph("PALLET NUMBER:", ARIAL_8_BOLD));

            var fontNum = iTextSharp.text.FontFactory.GetFont("Helvetica-Bold", 18);
            // The prefix is followed by the pallet number zero-padded to five digits: Sigla AB
            // with number 42 gives AB00042, a null number prints 00000, and a null packing drops
            // the prefix.
            string numPallet = $"{packing?.Sigla ?? ""}{pallet?.NumeroDoPallet ?? 0:D5}";
            cellPallet.AddElement(new Paragraph(numPallet, fontNum));

            table.AddCell(cellPallet);

            var cellDest = new PdfPCell { BorderWidth = 1.2f, Padding = 4, HorizontalAlignment = Element.ALIGN_CENTER };
            cellDest.AddElement(new Paragraph("DESTINATION:", ARIAL_8_BOLD));

            var fontDest = iTextSharp.text.FontFactory.GetFont("Helvetica-Bold", 18);
            // Alignment is set on the paragraph because a cell filled through AddElement takes
            // alignment from its elements rather than from the cell's HorizontalAlignment.
            cellDest.AddElement(new Paragraph(cliente?.Pais.CodigoIso ?? "", fontDest)
            {
                Alignment = Element.ALIGN_CENTER
            });

            table.AddCell(cellDest);

            document.Add(table);
        }

        private void blocoExporterImporter()
        {
            table = criaTabela(new[] { 50, 50 });
            table.WidthPercentage = 100;
            // With no spacing before it, this block sits directly under the pallet and destination
            // block.
            table.SpacingBefore = 0;
            table.DefaultCell.Padding = 4;
            table.DefaultCell.BorderWidth = 1.2f;

            var cellExp = new PdfPCell { BorderWidth = 1.2f, Padding = 4 };
            cellExp.AddElement(new Paragraph("EXPORTER:", ARIAL_8_BOLD));

            var fontEmpresa = iTextSharp.text.FontFactory.GetFont("Helvetica-Bold", 16);
            cellExp.AddElement(new Paragraph((empresa?.Nome ?? "").Trim(), fontEmpresa));

            table.AddCell(cellExp);

            var cellImp = new PdfPCell { BorderWidth = 1.2f, Padding = 4 };
            cellImp.AddElement(new Paragraph("IMPORTER:", ARIAL_8_BOLD));
            cellImp.AddElement(new Paragraph((importador ?? empresa?.Nome ?? "").Trim(), fontEmpresa));

            table.AddCell(cellImp);

            document.Add(table);
        }

        private void gradeInferior()
        {
            // Tabela de 6 colunas, incluindo a classe e o pack
            table = criaTabela(new[] { 15, 20, 20, 15, 10, 20 });
            // Column widths are relative weights summing to 100, so CLASS gets 10% of the row and
            // the other columns get 15% or 20%.
            table.WidthPercentage = 100;
            table.SpacingBefore = 2f;
            table.DefaultCell.Padding = 4;
            table.DefaultCell.BorderWidth = 1.2f;
            table.DefaultCell.HorizontalAlignment = HORIZONTAL_ALIGN_CENTER;

            // Cabeçalho
            AddCell("QTY BOX", HORIZONTAL_ALIGN_CENTER, ARIAL_8_BOLD);
            AddCell("VARIETY", HORIZONTAL_ALIGN_CENTER, ARIAL_8_BOLD);
            AddCell("BOX WEIGHT", HORIZONTAL_ALIGN_CENTER, ARIAL_8_BOLD);
            AddCell("COLOR/SIZE", HORIZONTAL_ALIGN_CENTER, ARIAL_8_BOLD);
            AddCell("CLASS", HORIZONTAL_ALIGN_CENTER, ARIAL_8_BOLD);
            AddCell("PACK", HORIZONTAL_ALIGN_CENTER, ARIAL_8_BOLD);

            // Dados
            currentFont = ARIAL_12_BOLD;

            // Six data cells follow the six headers and complete the second row, so any column
            // added here also needs a header and a width. A null Caixas prints empty, and a null
            // PesoDaFichaTecnica prints just KG.
            AddCell($"{pallet?.Caixas}", HORIZONTAL_ALIGN_CENTER);     // Qty Box
            AddCell($"{pallet?.Variedade ?? ""}", HORIZONTAL_ALIGN_CENTER); // Variety
            AddCell($"{pallet?.PesoDaFichaTecnica}KG", HORIZONTAL_ALIGN_CENTER); // Box Weight
            AddCell($"{pallet?.Cor ?? ""}", HORIZONTAL_ALIGN_CENTER);   // Color / Size
            AddCell($"{classe ?? ""}", HORIZONTAL_ALIGN_CENTER);             // Class
            AddCell($"{packing?.Nome ?? ""}", HORIZONTAL_ALIGN_CENTER); // Pack

            document.Add(table);
        }

        /// <summary>
        /// Returns null for null or empty bytes, or when both decoding attempts throw, so callers
        /// only need a null check.
        /// </summary>
        private static Image getImageSafe(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return null;
            try
            {
                return Image.GetInstance(bytes);
            }
            catch
            {
                try
                {
                    using (var ms = new MemoryStream(bytes))
                    using (var bitmap = SKBitmap.Decode(ms))
                    {
                        // Fallback for formats iTextSharp cannot read directly: the image is
                        // decoded with SkiaSharp and passed on as PNG.
                        return Image.GetInstance(bitmap, SKEncodedImageFormat.Png, 100);
                    }
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// The column count is taken from the widths array, so the two always agree; the spacing
        /// and border defaults set here are overridden by each caller where needed.
        /// </summary>
        private PdfPTable criaTabela(int[] largurasDasColunas)
        {
            var table = new PdfPTable(largurasDasColunas.Length)
            {
                HeaderRows = 0,
                WidthPercentage = 100,
                SpacingBefore = 3
            };
            table.SetWidths(largurasDasColunas);

            table.DefaultCell.BackgroundColor = BaseColor.White;
            table.DefaultCell.BorderColor = BaseColor.Black;
            table.DefaultCell.BorderWidth = 1;
            table.DefaultCell.VerticalAlignment = VERTICAL_ALIGN_CENTER;
            table.DefaultCell.HorizontalAlignment = HORIZONTAL_ALIGN_LEFT;

            // As a side effect this resets the inherited currentFont, so gradeInferior switches to
            // ARIAL_12_BOLD only after calling criaTabela.
            currentFont = ARIAL_8_NORMAL;
            return table;
        }
    }
}
