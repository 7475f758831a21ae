using System;
using System.Collections.Generic;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace ExcelUtility
{
    /// <summary>Base of the Excel writers: the workbook and sheet being written, with title, filter, style and cell helpers.</summary>
    public class BasicExcelWriter
    {
        protected IWorkbook workbook;
        protected ISheet sheet;

        private IFont boldFont;

        protected IFont BoldFont
        {
            get
            {
                if (boldFont == null)
                {
                    boldFont = workbook.CreateFont();
                    boldFont.IsBold = true;
                }
                return boldFont;
            }
        }

        /// <summary>A bold title in the first cell of the row, merged across colCount columns.</summary>
        protected void WriteTitle(string title, int rowIndex, int colCount)
        {
            var fonte = workbook.CreateFont();
            fonte.IsBold = true;
            fonte.FontHeightInPoints = 14;
            var estilo = workbook.CreateCellStyle();
            estilo.SetFont(fonte);
            writeMergedRow(title, rowIndex, colCount, estilo);
        }

        /// <summary>One merged row per filter, starting at rowIndex.</summary>
        protected void WriteFilters(List<string> filtros, int rowIndex, int colCount)
        {
            var estilo = workbook.CreateCellStyle();
            foreach (var filtro in filtros)
            {
                writeMergedRow(filtro, rowIndex++, colCount, estilo);
            }
        }

        /// <summary>A style with the alignment, a border of the given style and colour on every side, and an optional number format.</summary>
        protected ICellStyle CreateCellStyle(HorizontalAlignment alignment, BorderStyle border, short borderColor, string format)
        {
            var estilo = workbook.CreateCellStyle();
            estilo.Alignment = alignment;
            estilo.BorderTop = estilo.BorderBottom = estilo.BorderLeft = estilo.BorderRight = border;
            estilo.TopBorderColor = estilo.BottomBorderColor = estilo.LeftBorderColor = estilo.RightBorderColor = borderColor;
            if (format != null)
            {
                estilo.DataFormat = workbook.CreateDataFormat().GetFormat(format);
            }
            return estilo;
        }

        /// <summary>Writes numbers and dates as such and anything else as text; null leaves the cell blank but styled.</summary>
        protected void WriteCellValue(object value, IRow row, int colIndex, ICellStyle style)
        {
            var cell = row.CreateCell(colIndex);
            cell.CellStyle = style;
            switch (value)
            {
                case null:
                    break;
                case DateTime data:
                    cell.SetCellValue(data);
                    break;
                case int _:
                case long _:
                case decimal _:
                case double _:
                case float _:
                    cell.SetCellValue(Convert.ToDouble(value));
                    break;
                default:
                    cell.SetCellValue(value.ToString());
                    break;
            }
        }

        private void writeMergedRow(string texto, int rowIndex, int colCount, ICellStyle estilo)
        {
            var cell = sheet.CreateRow(rowIndex).CreateCell(0);
            cell.SetCellValue(texto);
            cell.CellStyle = estilo;
            if (colCount > 1)
            {
                sheet.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, 0, colCount - 1));
            }
        }
    }
}
