/*
 * Builds an .xlsx from what a WPF DataGrid shows: title and filter rows, then a frozen header row,
 * one row per grid item and auto-sized columns. DataGridConteudo supplies columns and cell texts,
 * and the inherited workbook and sheet fields hold the workbook being built.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using PdfUtility;

namespace ExcelUtility
{
    /// <summary>Writes a WPF DataGrid's visible columns and rows, under a title and the filters, to a new workbook.</summary>
    public class WpfDataGridExcelWriter : BasicExcelWriter
    {
        /// <summary>
        /// Returns the saved file's path. subtitle, sheetName and fileName may be null: no
        /// subtitle row, sheet "Plan1", a new file under the temp folder.
        /// </summary>
        public string Write(DataGrid grid, string title, string subtitle, string sheetName, string fileName, List<string> filtros)
        {
            var colunas = DataGridConteudo.Colunas(grid);
            workbook = new XSSFWorkbook();
            sheet = workbook.CreateSheet(WorkbookUtil.CreateSafeSheetName(sheetName ?? "Plan1"));

            var rowIndex = 0;
            WriteTitle(title, rowIndex++, colunas.Count);
            if (subtitle != null)
            {
                WriteTitle(subtitle, rowIndex++, colunas.Count);
            }
            if (filtros != null && filtros.Any())
            {
                WriteFilters(filtros, rowIndex, colunas.Count);
                rowIndex += filtros.Count;
            }

            var estiloCabecalho = CreateCellStyle(HorizontalAlignment.Center, BorderStyle.Thin, IndexedColors.Grey25Percent.Index, null);
            estiloCabecalho.SetFont(BoldFont);
            var estiloCelula = CreateCellStyle(HorizontalAlignment.Left, BorderStyle.Thin, IndexedColors.Grey25Percent.Index, null);

            // Example: with a subtitle and two filters, the title is row 0, the subtitle row 1 and
            // the filters rows 2 and 3. Row 4 stays blank and the header is row 5.
            var cabecalho = sheet.CreateRow(++rowIndex);
            for (var i = 0; i < colunas.Count; i++)
            {
                WriteCellValue(DataGridConteudo.Cabecalho(colunas[i]), cabecalho, i, estiloCabecalho);
            }
            // rowIndex + 1 is the first row below the header, so every row down to the header
            // stays in view while scrolling.
            sheet.CreateFreezePane(0, rowIndex + 1);
            foreach (var item in DataGridConteudo.Linhas(grid))
            {
                var row = sheet.CreateRow(++rowIndex);
                for (var i = 0; i < colunas.Count; i++)
                {
                    WriteCellValue(DataGridConteudo.Texto(colunas[i], item), row, i, estiloCelula);
                }
            }
            // Sizing runs after all rows are written, so each width fits its longest text, header
            // included.
            for (var i = 0; i < colunas.Count; i++)
            {
                sheet.AutoSizeColumn(i);
            }

            // FileMode.Create replaces any file already at the path, and the using block closes it
            // before the path is returned.
            var caminho = fileName ?? new ExcelFileNameGenerator().Name();
            using (var stream = new FileStream(caminho, FileMode.Create))
            {
                workbook.Write(stream, false);
            }
            return caminho;
        }
    }
}
