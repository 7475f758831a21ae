/*
 * Builds an A4 PDF listing the boxes scanned onto a production pallet: a centered title block with
 * the pallet number, a block with the scan date and box count, then a two-column table of boxes
 * with the packer's name and id. GeraPdf is the only entry point and fixes the call order. The
 * footer is set first, the document is opened, the three tables are added top to bottom, and the
 * document is closed before the stream is taken. The steps share the inherited `table` and
 * `currentFont` fields, so each step replaces `table` with a new table before adding it to the
 * document.
 */
using DataTransfer.DTO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Linq;
using PdfUtility;
using System.IO;

namespace MiteZo.Builders
{
    public class BipagemDeCaixasPdfBuilder : BasicPdfWriter
    {
        PalletDaProducaoPackingDTO pallet;

        public static MemoryStream GeraPdf(PalletDaProducaoPackingDTO pallet)
        {
            // A null pallet is rejected with ArgumentException, not ArgumentNullException.
            if (pallet == null) throw new ArgumentException("O pallet não pode ser nulo.");

            var pdfBuilder = new BipagemDeCaixasPdfBuilder { pallet = pallet };
            pdfBuilder.initDocument(PageSize.A4, 20, 20, 20, 20);
            // The footer is assigned before `document.Open()` so that it is already in place for
            // the first page.
            pdfBuilder.montaRodape();
            pdfBuilder.document.Open();
            pdfBuilder.montaTitulo();
            pdfBuilder.montaCabecalho();
            pdfBuilder.montaCaixas();
            pdfBuilder.document.Close();
            return pdfBuilder.GetMemoryStream();
        }

        private void montaTitulo()
        {
            // Single full-width column; the two cells below form one framed block because the
            // title drops its bottom border and the pallet line drops its top border.
            table = new PdfPTable(1);
            table.SetWidths(new int[] { 100 });
            table.HeaderRows = 0;
            table.WidthPercentage = 100f;

            var titulo = new PdfPCell(new Phrase($"Bipagem de caixas", ARIAL_10_BOLD ));
            titulo.PaddingTop = 10f;
            titulo.DisableBorderSide(Rectangle.BOTTOM_BORDER);
            titulo.HorizontalAlignment = HORIZONTAL_ALIGN_CENTER;
            table.AddCell(titulo);

            var numeroDoPallet = new PdfPCell(new Phrase($"Pallet Número {this.pallet.NumeroDoPallet}", ARIAL_10_BOLD ));
            numeroDoPallet.PaddingBottom = 10f;
            numeroDoPallet.DisableBorderSide(Rectangle.TOP_BORDER);
            numeroDoPallet.HorizontalAlignment = HORIZONTAL_ALIGN_CENTER;
            table.AddCell(numeroDoPallet);

            document.Add(table);
        }
        private void montaCabecalho()
        {
            table = criaTabela(new int[] { 100 });
            table.DefaultCell.PaddingTop = 6f;
            table.DefaultCell.PaddingBottom = 6f;
            var dadosCaixas = new List<string>();
            dadosCaixas.Add($"Data da bipagem: {pallet.DataDaBipagem:dd/MM/yyyy HH:mm}");
            dadosCaixas.Add($"Caixas: {pallet.Caixas}");
            AddCell(dadosCaixas);
            document.Add(table);
        }
        private void montaCaixas()
        {
            // Relative widths 20:80, so on a full-width table the box column takes one fifth of
            // the width.
            table = criaTabela(new int[] { 20, 80 });
            // The first row ("Caixa" / "Embaladeira") is the header row and repeats if the table
            // breaks across pages.
            table.HeaderRows = 1;
            currentFont = ARIAL_8_BOLD;
            AddCell("Caixa", HORIZONTAL_ALIGN_CENTER);
            AddCell("Embaladeira", HORIZONTAL_ALIGN_LEFT);
            currentFont = ARIAL_8_NORMAL;
            // With top and bottom borders off on the default cell, rows added through it show only
            // side borders, so the list reads as one continuous block.
            table.DefaultCell.DisableBorderSide(Rectangle.TOP_BORDER);
            table.DefaultCell.DisableBorderSide(Rectangle.BOTTOM_BORDER);
            // Boxes are sorted by Id. An empty list produces only the header row.
            var caixas = pallet.CaixasDetalhadas.OrderBy(c => c.Id).ToList();
            for ( var i = 0; i < caixas.Count; i++)
            {
                var caixa = caixas[i];

                // Only the last row turns the bottom border back on, which closes the block under
                // the final box.
                if (i == caixas.Count - 1)
                {
                    table.DefaultCell.EnableBorderSide(Rectangle.BOTTOM_BORDER);
                }

                AddCell(caixa.Id.ToString(), HORIZONTAL_ALIGN_CENTER);
                AddCell($"{caixa.NomeDaEmbaladeira} ({caixa.IdEmbaladeira})", HORIZONTAL_ALIGN_LEFT);
            }
            document.Add(table);
        }
        private void montaRodape()
        {
            // The `true` argument makes iText append the page number after the phrase, giving text
            // such as "dd/MM/yyyy HH:mm - Página 2" in local time.
            var footer = new HeaderFooter(new Phrase( $"{DateTime.Now:dd/MM/yyyy HH:mm} - Página ", ARIAL_8_NORMAL), true);
            footer.Alignment = Element.ALIGN_CENTER;
            footer.BorderWidth = 0;
            document.Footer = footer;
        }
        /// <summary>
        /// Creates a full-width table with one column per entry in `largurasDasColunas`, treated as
        /// relative widths. It also resets `currentFont` to 8pt normal as a side effect.
        /// </summary>
        private PdfPTable criaTabela(int[] largurasDasColunas)
        {
            var tabela = new PdfPTable(largurasDasColunas.Length) { HeaderRows = 0, WidthPercentage = 100f };
            tabela.SetWidths(largurasDasColunas);
            tabela.DefaultCell.BackgroundColor = TABLE_HEADER_BACKGROUND_COLOR;
            tabela.DefaultCell.BorderColor = BaseColor.Black;
            tabela.DefaultCell.BorderWidth = 0.5F;
            tabela.DefaultCell.VerticalAlignment = VERTICAL_ALIGN_CENTER;
            tabela.DefaultCell.HorizontalAlignment = HORIZONTAL_ALIGN_LEFT;
            tabela.SpacingBefore = 4;
            currentFont = ARIAL_8_NORMAL;
            return tabela;
        }
    }
}
