/*
 * Lays out packer labels as a PDF of 100 × 17 mm pages, each carrying two labels side by side.
 * Each label holds a Code128 barcode, a zero-padded human-readable code and the packer's name.
 * GeraPdfLote validates the counts, then walks the packers in list order and takes numbers from
 * `numeros` sequentially, two per page. BuildEtiquetaTable builds each label as a nested
 * one-column table that the page table places in its outer columns. The returned stream is left
 * open and rewound to the start.
 */
using System;
using System.IO;
using DataTransfer.DTO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Collections.Generic;

namespace MiteZo.Builders
{
    public static class EtiquetaDeEmbaladeiraPdfBuilder
    {
        
        public static MemoryStream GeraPdfLote(IList<int> numeros, IList<EmbaladeiraDTO> embaladeiras)
        {
            if (numeros == null || numeros.Count == 0)
                throw new ArgumentException("A lista de números não pode ser vazia.");
            if (embaladeiras == null || embaladeiras.Count == 0)
                throw new ArgumentException("A lista de embaladeiras não pode ser vazia.");
            // Numbers are split evenly across packers. For example, 5 packers and 10 numbers give
            // 2 labels each, while 7 numbers for 2 packers are rejected here.
            if ((numeros.Count % embaladeiras.Count) != 0)
                throw new ArgumentException("A quantidade de números deve ser múltipla da quantidade de embaladeiras (ex.: 5 embaladeiras * 2 etiquetas = 10 números).");
            if ((numeros.Count % 2) != 0)
                throw new ArgumentException("A quantidade total de números deve ser PAR (duas etiquetas por página).");

            // Each packer's share must also be even because a page never mixes packers. For
            // example, 6 numbers for 2 packers pass the two checks above but give 3 each, so they
            // are rejected.
            int totalPorEmb = numeros.Count / embaladeiras.Count; // precisa ser par, pois por página usaremos 2
            if ((totalPorEmb % 2) != 0)
                throw new ArgumentException("A quantidade de etiquetas por embaladeira deve ser par");

            float pageW = Utilities.MillimetersToPoints(100f);
            float pageH = Utilities.MillimetersToPoints(17f);
            float colGap = Utilities.MillimetersToPoints(1f);
            
            float sidePad    = Utilities.MillimetersToPoints(0.85f);
            float raiseTop   = Utilities.MillimetersToPoints(1.5f);
            float innerPadLR = Utilities.MillimetersToPoints(0.3f);

            
            // Each label column is (100 − 1) / 2 = 49.5 mm wide, so the two labels and the gap
            // fill the whole page width.
            float labelOuterW = (pageW - colGap) / 2f;

            var ms = new MemoryStream();
            var doc = new Document(new Rectangle(pageW, pageH), 0f, 0f, 0f, 0f);
            var writer = PdfWriter.GetInstance(doc, ms);
            // Without this, closing the document would also close `ms` and the caller could not
            // read it.
            writer.CloseStream = false;

            doc.Open();

            var fonteCodigo = FontFactory.GetFont("Helvetica-Bold", 8, BaseColor.Black);
            var fonteNome   = FontFactory.GetFont("Helvetica-Bold", 7, BaseColor.Black);

            float barcodeHeight       = Utilities.MillimetersToPoints(5f);
            float padVerticalBarcode  = Utilities.MillimetersToPoints(0.2f); // padding entre barcode e código
            float padVerticalTexto    = Utilities.MillimetersToPoints(0.5f);
            // Usable label width after the side padding on both edges: 49.5 − 2 × 0.85 = 47.8 mm.
            float labelContentW       = labelOuterW - sidePad * 2; 

            {
                int indexAtual = 0;
                int totalAEmitir = numeros.Count;

                foreach (var emb in embaladeiras)
                {
                    // Consumes this packer's `totalPorEmb` numbers two at a time, in list order.
                    // With numbers [1, 2, 3, 4] and packers A then B, A gets the page (1, 2) and B
                    // gets (3, 4).
                    for (int emitidas = 0; emitidas < totalPorEmb; emitidas += 2)
                    {
                        if (indexAtual + 1 >= totalAEmitir)
                            throw new ArgumentException("Lista de números inconsistente: faltam números para completar o par da página.");

                        int numeroEsq = numeros[indexAtual++];
                        int numeroDir = numeros[indexAtual++];
                        
                        var etiquetaEsq = BuildEtiquetaTable(
                            emb, numeroEsq, writer,
                            labelContentW, barcodeHeight, padVerticalBarcode, padVerticalTexto, 
                            innerPadLR,
                            fonteCodigo, fonteNome
                        );
                        var etiquetaDir = BuildEtiquetaTable(
                            emb, numeroDir, writer, 
                            labelContentW, barcodeHeight, padVerticalBarcode, padVerticalTexto, innerPadLR, fonteCodigo, fonteNome
                        );
                        
                        // Three columns: left label, empty gap, right label. SplitRows = false and
                        // KeepTogether = true keep the pair from being split across pages.
                        var paginaDuasEtiquetas = new PdfPTable(3)
                        {
                            SplitRows = false,
                            KeepTogether = true
                        };
                        // Absolute widths locked to 49.5 + 1 + 49.5 mm, matching the page width
                        // because the document margins are zero.
                        paginaDuasEtiquetas.SetTotalWidth(new float[] { labelOuterW, colGap, labelOuterW });
                        paginaDuasEtiquetas.LockedWidth = true;
                        paginaDuasEtiquetas.DefaultCell.Border = PdfPCell.NO_BORDER;
                        paginaDuasEtiquetas.SpacingBefore = 0f;
                        paginaDuasEtiquetas.SpacingAfter  = 0f;
                        
                        // `raiseTop` pads every label down from the top edge. The outer side gets
                        // the full `sidePad` and the inner side half of it; the right cell mirrors
                        // this.
                        paginaDuasEtiquetas.AddCell(new PdfPCell(etiquetaEsq)
                        {
                            Border = PdfPCell.NO_BORDER, 
                            PaddingTop = raiseTop,  
                            PaddingBottom = 0f,
                            PaddingLeft = sidePad,
                            PaddingRight = sidePad / 2, 
                            HorizontalAlignment = Element.ALIGN_CENTER,
                            VerticalAlignment = Element.ALIGN_TOP
                        });

                        // Empty borderless cell that occupies the 1 mm gap column.
                        paginaDuasEtiquetas.AddCell(new PdfPCell()
                        {
                            Border = PdfPCell.NO_BORDER, 
                            Padding = 0, FixedHeight = 0f, MinimumHeight = 0f
                        });

                        paginaDuasEtiquetas.AddCell(new PdfPCell(etiquetaDir)
                        {
                            Border = PdfPCell.NO_BORDER, 
                            PaddingTop = raiseTop, 
                            PaddingBottom = 0f, 
                            PaddingLeft = sidePad / 2, 
                            PaddingRight = sidePad, 
                            HorizontalAlignment = Element.ALIGN_CENTER, 
                            VerticalAlignment = Element.ALIGN_TOP
                        });
                        
                        doc.Add(paginaDuasEtiquetas);
                        
                        // A new page starts only while numbers remain, so no blank page follows
                        // the last pair.
                        if (indexAtual < totalAEmitir)
                            doc.NewPage();
                    }
                }
            }

            doc.Close();
            ms.Position = 0;
            return ms;
        }

        private static PdfPTable BuildEtiquetaTable(EmbaladeiraDTO emb,
            int numero, PdfWriter writer, 
            float labelContentW, 
            float hBarcode, float padBottom, float padTop, float innerPaddingLR, Font fonteCodigo, Font fonteNome)
        {
            // The barcode encodes the unpadded values while the printed text pads each part to
            // three digits. For example, packer 7 and number 42 encode "7-42" and print "007-042".
            string codigoConteudo = $"{emb.Id}-{numero}";
            string codigoVisivel = $"{emb.Id:000}-{numero:000}";

            // Barcode CODE128
            var barcode = new Barcode128();
            barcode.Code = codigoConteudo;
            // Start/stop text and extended mode are off. With Font null no text is drawn under the
            // bars, because the readable code is printed in its own cell below.
            barcode.StartStopText = false;
            barcode.Extended = false;
            barcode.Font = null; // desabilita a fonte humanreadable
            barcode.BarHeight = hBarcode;
            // Module (narrowest bar) width of 0.9 pt before the image is scaled.
            barcode.X = 0.9f;     

            // Criar imagem do código de barras e ajustar à largura útil
            var imgBar = barcode.CreateImageWithBarcode(writer.DirectContent, BaseColor.Black, BaseColor.Black);
            // Width left for the bars after the inner padding, floored at 1 pt. ScaleToFit keeps
            // the aspect ratio, so the barcode ends up limited by whichever of this width or
            // `hBarcode` is reached first.
            float maxBarWidth = Math.Max(1f, labelContentW - innerPaddingLR * 2f);
            imgBar.ScaleToFit(maxBarWidth, hBarcode);

            var mini = new PdfPTable(1);
            mini.WidthPercentage = 100f;
            mini.SplitRows = false;
            mini.KeepTogether = true;
            mini.SpacingBefore = 0f;
            mini.SpacingAfter = 0f;
            mini.DefaultCell.Border = PdfPCell.NO_BORDER;
            mini.DefaultCell.Padding = 0;

            // Passing `false` keeps the image at its scaled size instead of stretching it to the
            // cell. GeraPdfLote passes the 0.5 mm value as `padTop` and the 0.2 mm value as
            // `padBottom`, so the bars sit 0.5 mm below the top and 0.2 mm above the code.
            var cellBarcode = new PdfPCell(imgBar, false)
            {
                Border = PdfPCell.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_MIDDLE,
                PaddingTop = padTop,
                PaddingBottom = padBottom,
                PaddingLeft = innerPaddingLR,
                PaddingRight = innerPaddingLR
            };
            mini.AddCell(cellBarcode);

            var cellCodigo = new PdfPCell(new Phrase(codigoVisivel, fonteCodigo))
            {
                Border = PdfPCell.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_CENTER,
                PaddingTop = 0f,
                PaddingBottom = padBottom,
                PaddingLeft = innerPaddingLR,
                PaddingRight = innerPaddingLR
            };
            mini.AddCell(cellCodigo);

            // A blank or whitespace-only name prints as an em dash, so the label keeps its third
            // line.
            var nomeTexto = string.IsNullOrWhiteSpace(emb.Nome) ? "—" : emb.Nome.Trim();
            var cellNome = new PdfPCell(new Phrase(nomeTexto, fonteNome))
            {
                Border = PdfPCell.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_CENTER,
                PaddingTop = 0f,
                PaddingBottom = 0f,
                PaddingLeft = innerPaddingLR,
                PaddingRight = innerPaddingLR
            };
            mini.AddCell(cellNome);

            return mini;
        }
    }
}
