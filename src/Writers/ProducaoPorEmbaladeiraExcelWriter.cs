/*
 * Exports per-packer production into an XLSX sheet with title rows, optional subtitle and filter
 * lines, a frozen header and data rows. The rowIndex field is shared by all steps and always holds
 * the last row written, so each step starts one row below the previous one and the steps must run
 * in the order used by Write. Group and summary rows use bold copies of the base styles and get a
 * blank row before them. The workbook is saved under a generated name and that path is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelUtility;
using MiteZo.ViewModels;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using static System.Math;

namespace MiteZo.Writers {
    public class ProducaoPorEmbaladeiraExcelWriter : BasicExcelWriter {
        private const int colCount = 8;
        private ICellStyle estiloId;
        private ICellStyle estiloNome;
        private ICellStyle estiloData;
        private ICellStyle estiloValor;
        private ICellStyle estiloIdGrupo;
        private ICellStyle estiloNomeGrupo;
        private ICellStyle estiloDataGrupo;
        private ICellStyle estiloValorGrupo;
        private int rowIndex;

        public string Write(ProducaoPorEmbaladeiraViewModel viewModel, string title, string subtitle, List<string> filtros) {
            workbook = new XSSFWorkbook();
            sheet = workbook.CreateSheet("Plan1");
            sheet.DisplayGridlines = false;

            // Titles are written before advancing, so with rowIndex at 0 the title lands on row 1
            // and row 0 stays empty.
            WriteTitle(title, ++rowIndex, colCount);
            if(subtitle != null)
                WriteTitle(subtitle, ++rowIndex, colCount);

            if(filtros != null && filtros.Any()) {
                // Filters start on the row after the titles, and rowIndex is then set to the
                // sheet's last row. For example, with a title on row 1, a subtitle on row 2 and
                // two filters on rows 3 and 4, rowIndex becomes 4.
                WriteFilters(filtros, rowIndex + 1, colCount);
                rowIndex = sheet.LastRowNum;
            }

            // Styles must exist before the header is written, because the header uses the bold
            // group styles.
            criaEstilos();

            int posicaoCabecalho = escreveCabecalho();
            // No columns are frozen, and the split sits just under the header row. A header on row
            // 5 freezes rows 0 to 5, so the titles, filters and header stay visible while
            // scrolling.
            sheet.CreateFreezePane(0, posicaoCabecalho + 1);
            escreveItens(viewModel);
            ajustaLarguraDasColunas();

            // FileMode.Create overwrites any existing file with the generated name, and the caller
            // receives that path to open it.
            var fileName = new ExcelFileNameGenerator().Name();
            var stream = new FileStream(fileName, FileMode.Create);
            workbook.Write(stream, false);

            return fileName;
        }

        /// <summary>
        /// All four base styles share a thin border and the grey-25% indexed colour, and differ
        /// only in alignment and number format: dates use "dd/mm/yyyy" and values use "#,##0.00".
        /// </summary>
        private void criaEstilos() {
            estiloId = CreateCellStyle(HorizontalAlignment.Center, BorderStyle.Thin, IndexedColors.Grey25Percent.Index, null);
            estiloNome = CreateCellStyle(HorizontalAlignment.Left, BorderStyle.Thin, IndexedColors.Grey25Percent.Index, null);
            estiloData = CreateCellStyle(HorizontalAlignment.Center, BorderStyle.Thin, IndexedColors.Grey25Percent.Index, "dd/mm/yyyy");
            estiloValor = CreateCellStyle(HorizontalAlignment.Right, BorderStyle.Thin, IndexedColors.Grey25Percent.Index, "#,##0.00");
            estiloIdGrupo = criaEstiloNegrito(estiloId);
            estiloNomeGrupo = criaEstiloNegrito(estiloNome);
            estiloDataGrupo = criaEstiloNegrito(estiloData);
            estiloValorGrupo = criaEstiloNegrito(estiloValor);
        }

        /// <summary>
        /// The base style is cloned rather than changed, so normal and bold cells keep separate
        /// styles that differ only in font.
        /// </summary>
        private ICellStyle criaEstiloNegrito(ICellStyle estiloBase) {
            ICellStyle novoEstilo = workbook.CreateCellStyle();
            novoEstilo.CloneStyleFrom(estiloBase);
            novoEstilo.SetFont(BoldFont);
            return novoEstilo;
        }

        /// <summary>
        /// Writes the eight column titles in bold on the next row, in the same order as the item
        /// cells, and returns that row's number for the freeze pane.
        /// </summary>
        private int escreveCabecalho() {
            int colIndex = 0;
            IRow row = sheet.CreateRow(++rowIndex);
            WriteCellValue("Id", row, colIndex++, estiloIdGrupo);
            WriteCellValue("Nome da Embaladeira", row, colIndex++, estiloNomeGrupo);
            WriteCellValue("Data Ref.", row, colIndex++, estiloDataGrupo);
            WriteCellValue("Meta (Kg)", row, colIndex++, estiloValorGrupo);
            WriteCellValue("Produção (kg)", row, colIndex++, estiloValorGrupo);
            WriteCellValue("Acima da Meta (Kg)", row, colIndex++, estiloValorGrupo);
            WriteCellValue("Prêmio por Kg (R$)", row, colIndex++, estiloValorGrupo);
            WriteCellValue("Prêmio Total (R$)", row, colIndex++, estiloValorGrupo);
            return row.RowNum;
        }

        private void escreveItens(ProducaoPorEmbaladeiraViewModel viewModel) {
            bool primeiraLinha = true;
            foreach(var vm in viewModel.Itens) {
                // GrupoVM is matched by exact type, so its subclasses count as normal rows, while
                // SumarioVM is matched with is, so its subclasses also count as group rows.
                bool linhaDeGrupo = vm.GetType() == typeof(ProducaoPorEmbaladeiraViewModel.GrupoVM) || vm is ProducaoPorEmbaladeiraViewModel.SumarioVM;
                // Leaves one empty row before every group or summary row except the first item.
                // For example, after data on rows 6 and 7, a group row goes to row 9 and row 8
                // stays blank.
                if(linhaDeGrupo && !primeiraLinha)
                    rowIndex++;

                int colIndex = 0;
                IRow row = sheet.CreateRow(++rowIndex);

                var estiloCelulaId = linhaDeGrupo ? estiloIdGrupo : estiloId;
                var estiloCelulaNome = linhaDeGrupo ? estiloNomeGrupo : estiloNome;
                var estiloCelulaData = linhaDeGrupo ? estiloDataGrupo : estiloData;
                var estiloCelulaValor = linhaDeGrupo ? estiloValorGrupo : estiloValor;

                // The eight cells here must stay in step with the header columns and colCount.
                WriteCellValue(vm.IdEmbaladeira, row, colIndex++, estiloCelulaId);
                WriteCellValue(vm.NomeDaEmbaladeira, row, colIndex++, estiloCelulaNome);
                WriteCellValue(vm.DataDeReferencia, row, colIndex++, estiloCelulaData);
                WriteCellValue(vm.MetaProducaoKg, row, colIndex++, estiloCelulaValor);
                WriteCellValue(vm.ProducaoKg, row, colIndex++, estiloCelulaValor);
                WriteCellValue(vm.ProducaoAcimaDaMetaKg, row, colIndex++, estiloCelulaValor);
                WriteCellValue(vm.ValorPremioPorKg, row, colIndex++, estiloCelulaValor);
                WriteCellValue(vm.ValorPremioTotal, row, colIndex++, estiloCelulaValor);

                primeiraLinha = false;
            }
        }

        private void ajustaLarguraDasColunas() {
            // Columns 0 through colCount are sized, inclusive. Each width is the autosized width
            // plus 768 units, which is three characters at 1/256 of a character per unit, with a
            // floor of 2560, which is ten characters. For example, 2000 becomes 2768 and 1000
            // becomes 2560.
            for (int index = 0; index <= colCount; index++) {
                sheet.AutoSizeColumn(index);
                double width = sheet.GetColumnWidth(index) + 768;
                sheet.SetColumnWidth(index, (int)Max(width, 2560));
                GC.Collect();
            }
        }

    }
}
