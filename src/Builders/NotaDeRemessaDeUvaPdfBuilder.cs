/*
 * Produces a grape delivery note on a 210 × 130 mm page with 6 mm margins. It contains a header
 * with the company logo, name and optional GGN, rows of labelled fields for client, date, shipment
 * number and destination, an item table with a totals row, and three signature blocks. GeraPdf
 * runs the steps in a fixed order: inicializaDocumento opens the document and must come first, and
 * the document is closed only after the signatures. The small helpers at the bottom each build one
 * kind of cell, and most of them use 6pt padding and full borders. They share the font fields
 * declared at the top.
 */
using System.IO;
using SkiaSharp;
using DataTransfer.DTO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfUtility;

namespace MiteZo.Builders {
    public class NotaDeRemessaDeUvaPdfBuilder : BasicPdfWriter {
        /// <summary>
        /// Despite the ARIAL names, these fonts are Helvetica and Helvetica Bold at the given
        /// sizes.
        /// </summary>
        private readonly Font ARIAL_8 = FontFactory.GetFont(FontFactory.HELVETICA, 8, Font.NORMAL, BaseColor.Black);
        private readonly Font ARIAL_8_B = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 8, BaseColor.Black);
        private readonly Font ARIAL_9_B = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 9, BaseColor.Black);
        private readonly Font ARIAL_10_B = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 10, BaseColor.Black);
        private readonly Font ARIAL_14_B = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 14, BaseColor.Black);
        readonly NotaDeRemessaDeUvaDTO nota;
        public NotaDeRemessaDeUvaPdfBuilder(NotaDeRemessaDeUvaDTO nota) {
            this.nota = nota;
        }
        public static MemoryStream GeraPdf(NotaDeRemessaDeUvaDTO nota) {
            var pdfBuilder = new NotaDeRemessaDeUvaPdfBuilder(nota);
            pdfBuilder.inicializaDocumento();
            pdfBuilder.escreveCabecalho();
            pdfBuilder.escreveCamposPrincipais();
            pdfBuilder.escreveItensDaNota();
            pdfBuilder.incluiCamposParaAssinaturas();
            pdfBuilder.document.Close();
            return pdfBuilder.GetMemoryStream();
        }
        private void inicializaDocumento() {
            // Page is 210 mm wide and 130 mm tall; each margin is converted from 6 mm to points.
            var rect = new Rectangle(Utilities.MillimetersToPoints(210), Utilities.MillimetersToPoints(130));
            initDocument(rect, Utilities.MillimetersToPoints(6), Utilities.MillimetersToPoints(6), Utilities.MillimetersToPoints(6), Utilities.MillimetersToPoints(6));
            document.Open();
        }
        private void escreveCabecalho() {
            // Tabela 2 colunas: logo | textos centrais
            PdfPTable headerTable = new PdfPTable(2) { WidthPercentage = 100 };
            // Relative widths: the logo column takes 20% of the width and the text column 80%.
            headerTable.SetWidths(new float[] { 20f, 80f });

            // ==== Célula 1 — LOGO (ocupa exatamente a quadra esquerda) ====
            PdfPCell logoCell = new PdfPCell() {
                Border = PdfPCell.BOTTOM_BORDER | PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER,
                Padding = 6f,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_MIDDLE
            };

            // With no logo bytes, or bytes that cannot be decoded, a single space keeps the logo
            // cell present and bordered.
            var logo = getImageSafe(nota.Empresa.Logotipo);
            if (logo == null) {
                logoCell.AddElement(new Phrase(" ", ARIAL_8));
            } else {
                // dimensionar para caber na "área da logo"
                logo.ScaleToFit(Utilities.MillimetersToPoints(18), Utilities.MillimetersToPoints(12));
                logo.Alignment = Element.ALIGN_CENTER;
                logoCell.AddElement(logo);
            }
            headerTable.AddCell(logoCell);

            // ==== Célula 2 — TÍTULO + EMPRESA + GGN ====
            PdfPCell midCell = new PdfPCell() {
                Border = PdfPCell.BOTTOM_BORDER | PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER,
                Padding = 6f
            };

            var paragrafoTitulo = new Paragraph("NOTA DE REMESSA DE UVA", ARIAL_14_B) {
                Alignment = Element.ALIGN_CENTER,
                SpacingAfter = 4f
            };
            midCell.AddElement(paragrafoTitulo);

            var razao = new Paragraph(nota.Empresa.RazaoSocial, ARIAL_10_B) {
                Alignment = Element.ALIGN_CENTER
            };
            midCell.AddElement(razao);

            // The certification line is added only when a GGN number is present.
            if (!string.IsNullOrWhiteSpace(nota.Empresa.NumeroGGN)) {
                var ggn = new Paragraph($"UVA CERTIFICADA GLOBAL G.A.P. – GGN: {nota.Empresa.NumeroGGN}", ARIAL_8) {
                    Alignment = Element.ALIGN_CENTER,
                    SpacingBefore = 2f
                };
                midCell.AddElement(ggn);
            }

            headerTable.AddCell(midCell);

            document.Add(headerTable);
        }
        private void escreveCamposPrincipais() {
            // === Linha 1 — 6 colunas: rótulo/valor pairs ===
            PdfPTable row1 = new PdfPTable(6) { WidthPercentage = 100, SpacingBefore = 6f };
            // Three label/value pairs across six columns whose relative widths add up to 100.
            row1.SetWidths(new float[] { 12f, 38f, 10f, 12f, 12f, 16f });

            addRotuloCampo(row1, "Cliente:");
            addCampo(row1, nota.NomeDoCliente);

            addRotuloCampo(row1, "Data:");
            // The emission date and time share one cell as two stacked lines.
            addCampoMultilinha(row1, nota.DataDeEmissao.ToString("dd/MM/yyyy"), nota.DataDeEmissao.ToString("HH:mm"), PdfPCell.ALIGN_LEFT);

            addRotuloCampo(row1, "REMESSA N°:");
            string remessa = nota.IdExpedicao.ToString();
            addCampo(row1, remessa, PdfPCell.ALIGN_RIGHT);

            document.Add(row1);

            // === Linha 2 — 4 colunas: rótulo/valor pairs ===
            PdfPTable row2 = new PdfPTable(4) { WidthPercentage = 100, SpacingBefore = 2f };
            // Two label/value pairs: destination name, then destination address.
            row2.SetWidths(new float[] { 12f, 38f, 16f, 34f });

            addRotuloCampo(row2, "Local destino:");
            addCampo(row2, nota.NomeDoArmazemDeDestino);

            addRotuloCampo(row2, "Endereço destino:");
            addCampo(row2, nota.EnderecoDoArmazemDeDestino);
            document.Add(row2);
        }
        private void escreveItensDaNota() {
            var tbl = new PdfPTable(5) { WidthPercentage = 100, SpacingBefore = 8f };
            // Relative widths add up to 116, so the description column gets 52/116, about 45% of
            // the width.
            tbl.SetWidths(new float[] { 52, 16, 16, 16, 16 });
            addHeader(tbl, "DESCRIÇÃO");
            addHeader(tbl, "PARCELA");
            addHeader(tbl, "PESO DA CAIXA KG");
            addHeader(tbl, "QUANT. TOTAL CAIXAS");
            addHeader(tbl, "QUANT. TOTAL PESO KG");
            // Each item adds one five-cell row. Formats use the current culture: a box weight of
            // 8.5 prints with two decimals, and counts and volume print with thousands grouping
            // and no decimals.
            foreach(var it in nota.Itens) {
                addCell(tbl, it.DescricaoDoProduto);
                addCell(tbl, it.NomeDaParcelaDeOrigem);
                addCell(tbl, $"{it.PesoDaCaixa:0.00}", PdfPCell.ALIGN_CENTER);
                addCell(tbl, $"{it.NumeroDeCaixas:#,##0}", PdfPCell.ALIGN_CENTER);
                addCell(tbl, $"{it.Volume:#,##0}", PdfPCell.ALIGN_RIGHT);
            }
            // "TOTAL" spans the first three columns so the two totals line up under the box-count
            // and weight columns. The totals come from `nota.Sumario` and are not summed from the
            // items here.
            addCell(tbl, "TOTAL", PdfPCell.ALIGN_RIGHT, bold: true, colspan: 3);
            addCell(tbl, $"{nota.Sumario.NumeroDeCaixas:#,##0}", PdfPCell.ALIGN_CENTER, bold: true);
            addCell(tbl, $"{nota.Sumario.Volume:#,##0}", PdfPCell.ALIGN_RIGHT, bold: true);
            document.Add(tbl);
        }
        private void incluiCamposParaAssinaturas() {
            // Three signature columns separated by two narrow spacers, with widths 31 × 3 + 3.5 ×
            // 2 = 100. The 34pt spacing above leaves room for the signatures.
            var sigTable = new PdfPTable(5) { WidthPercentage = 100, SpacingBefore = 34f };
            sigTable.SetWidths(new float[] { 31f, 3.5f, 31f, 3.5f, 31f });

            // Linha 1: apenas a linha de assinatura
            addLinhaAssinatura(sigTable);
            // Cells fill the 5-column table row by row, so these five calls make the line row and
            // the next five make the label row.
            addEspacador(sigTable);
            addLinhaAssinatura(sigTable);
            addEspacador(sigTable);
            addLinhaAssinatura(sigTable);

            // Linha 2: apenas o texto centralizado abaixo da linha
            addRotuloAssinatura(sigTable, "Responsável pelo Embarque");
            addEspacador(sigTable);
            addRotuloAssinatura(sigTable, "Responsável pelo Recebimento");
            addEspacador(sigTable);
            addRotuloAssinatura(sigTable, "Responsável pelo Transporte");

            document.Add(sigTable);
        }
        /// <summary>
        /// Tries the bytes as a direct PDF image first, then decodes them with SkiaSharp and
        /// converts them to PNG; returns null if both attempts fail or there are no bytes.
        /// </summary>
        private Image getImageSafe(byte[] bytes) {
            if (bytes == null || bytes.Length == 0)
                return null;

            try {
                return Image.GetInstance(bytes);
            } catch {
                try {
                    // The image is converted before the stream and the bitmap are disposed, so the
                    // returned object depends on neither.
                    using (var ms = new MemoryStream(bytes))
                    using (var img = SKBitmap.Decode(ms)) {
                        return Image.GetInstance(img, SKEncodedImageFormat.Png, 100);
                    }
                } catch {
                    return null;
                }
            }
        }
        private void addHeader(PdfPTable t, string text) {
            var cell = new PdfPCell(new Phrase(text, ARIAL_8_B)) {
                BackgroundColor = BaseColor.White,
                Border = PdfPCell.BOTTOM_BORDER | PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER,
                Padding = 6f,
                HorizontalAlignment = Element.ALIGN_CENTER
            };
            t.AddCell(cell);
        }
        /// <summary>
        /// Bold cells switch to 9pt bold. Colspan is set only above 1, and null text prints as
        /// empty.
        /// </summary>
        private void addCell(PdfPTable t, string text, int align = Element.ALIGN_LEFT, bool bold = false, int colspan = 1) {
            var f = bold ? ARIAL_9_B : ARIAL_8;
            var cell = new PdfPCell(new Phrase(text ?? "", f)) {
                Border = PdfPCell.BOTTOM_BORDER | PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER,
                Padding = 6f,
                HorizontalAlignment = align,
                VerticalAlignment = Element.ALIGN_MIDDLE
            };
            if (colspan > 1)
                cell.Colspan = colspan;
            t.AddCell(cell);
        }
        private void addLinhaAssinatura(PdfPTable t) {
            // Only the top border is drawn, 1pt thick, on a 2pt cell with no padding, so the row
            // shows as a signature line.
            var cell = new PdfPCell() {
                Border = Rectangle.TOP_BORDER,
                BorderWidthTop = 1f,
                FixedHeight = 2f,
                Padding = 0f,
                MinimumHeight = 2f
            };
            // Mantém a célula completamente “vazia” exceto pela borda superior
            cell.Phrase = new Phrase("");
            t.AddCell(cell);
        }
        private void addEspacador(PdfPTable t) {
            // Borderless cell that fills a spacer column. The space phrase gives it content of one
            // 8pt line.
            var cell = new PdfPCell() { Border = PdfPCell.NO_BORDER };
            cell.AddElement(new Phrase(" ", ARIAL_8));
            t.AddCell(cell);
        }
        private void addRotuloAssinatura(PdfPTable t, string texto) {
            // The negative top padding pulls the label up toward the signature line above it.
            var cell = new PdfPCell(new Phrase(texto, ARIAL_8)) {
                Border = PdfPCell.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_CENTER,
                PaddingTop = -3,
                PaddingBottom =0f,
            };
            t.AddCell(cell);
        }
        private void addRotuloCampo(PdfPTable t, string rotulo) {
            var cell = new PdfPCell(new Phrase(rotulo, ARIAL_8_B)) {
                Border = PdfPCell.BOTTOM_BORDER | PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER,
                Padding = 6f,
                HorizontalAlignment = Element.ALIGN_LEFT,
                VerticalAlignment = Element.ALIGN_MIDDLE
            };
            t.AddCell(cell);
        }
        private void addCampoMultilinha(PdfPTable t, string linha1, string linha2,
                                int align = PdfPCell.ALIGN_LEFT) {
            var paragrafo = new Paragraph {
                Alignment = align
            };
            // Leading of 1 × font size, so the two 8pt lines sit 8pt apart.
            paragrafo.SetLeading(0f, 1f);
            paragrafo.Add(new Chunk(linha1 ?? "", ARIAL_8));
            paragrafo.Add(Chunk.Newline);
            paragrafo.Add(new Chunk(linha2 ?? "", ARIAL_8));

            // The paragraph is added with AddElement, so its own Alignment positions the text;
            // that is why `align` is also set on the paragraph above.
            var cell = new PdfPCell {
                Border = PdfPCell.BOTTOM_BORDER | PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER,
                Padding = 6f,
                HorizontalAlignment = align,
                VerticalAlignment = Element.ALIGN_MIDDLE
            };
            cell.AddElement(paragrafo);

            t.AddCell(cell);
        }

        /// <summary>
        /// Null values print as an empty bordered cell, which keeps the column count of the row
        /// intact.
        /// </summary>
        private void addCampo(PdfPTable t, string valor, int align = PdfPCell.ALIGN_LEFT) {
            var cell = new PdfPCell(new Phrase(valor ?? "", ARIAL_8)) {
                Border = PdfPCell.BOTTOM_BORDER | PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER,
                Padding = 6f,
                HorizontalAlignment = align,
                VerticalAlignment = Element.ALIGN_MIDDLE
            };
            t.AddCell(cell);
        }


    }
}
