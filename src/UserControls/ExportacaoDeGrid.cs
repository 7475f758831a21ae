using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using ExcelUtility;
using Facilities.classes;
using GRBase.generico;
using GRBase.Interfaces;
using PdfUtility;
using WinForms = System.Windows.Forms;

namespace MiteZo.UserControls
{
    /// <summary>
    /// The export menus of the list screens: the grid's visible columns and rows, with the search
    /// text as a filter, written to Excel or PDF and then opened.
    /// </summary>
    internal static class ExportacaoDeGrid
    {
        public static void ParaExcel(DataGrid grid, string titulo, string textoDaBusca, IViewServices viewServices)
        {
            try
            {
                viewServices.ShowWaitCursor();
                var filtros = new List<string>();
                if (!string.IsNullOrWhiteSpace(textoDaBusca))
                    filtros.Add($"Pesquisa: {textoDaBusca}");
                Process.Start(new WpfDataGridExcelWriter().Write(grid, titulo, null, null, null, filtros));
            }
            catch (Exception exception)
            {
                viewServices.ShowError(exception);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        public static void ParaPdf(DataGrid grid, string titulo, string textoDaBusca, IViewServices viewServices)
        {
            try
            {
                using var fconfig = new FConfiguraImpressao();
                if (fconfig.ShowDialog() != WinForms.DialogResult.OK)
                    return;

                viewServices.ShowWaitCursor();
                var cabecalho = new Dictionary<string, string>();
                if (!string.IsNullOrWhiteSpace(textoDaBusca))
                    cabecalho["Pesquisa"] = textoDaBusca;
                var pdfStream = WpfPdfBuilder.Build(fconfig.cbPapel.SelectedIndex, grid, titulo, cabecalho,
                    Presentation.Infra.Context.Context.NomeDoAplicativo, fconfig.cbOrientacao.Text == "Paisagem");
                PdfViewer.View(FileWriter.Write(pdfStream));
            }
            catch (Exception exception)
            {
                viewServices.ShowError(exception);
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }
    }
}
