// Stand-in for the sales module's invoice form, which is not part of this module: it shows the
// note and takes the vehicle plate, and saves it through the server.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using GRBase;
using GRBase.generico;
using WebserviceClients.Rest;

namespace GRVendas.Views
{
    /// <summary>
    /// Shows an outgoing invoice and takes the vehicle plate; OK saves it through the server and
    /// writes the returned id and number back into the note. In consultation mode nothing is saved.
    /// </summary>
    public class NotaFiscalDeSaidaView : Form
    {
        private readonly NotaFiscalDeSaidaDTO nota;
        private readonly TextBox txtPlaca;

        public NotaFiscalDeSaidaView(NotaFiscalDeSaidaDTO nota, bool isModoConsulta)
        {
            this.nota = nota;
            txtPlaca = new TextBox { Text = nota.PlacaDoVeiculo, ReadOnly = isModoConsulta, CharacterCasing = CharacterCasing.Upper, Width = 120 };

            var itens = new ListBox { Dock = DockStyle.Fill };
            itens.Items.AddRange(nota.Itens.Select(i => $"{i.Quantidade:#,##0.##} {i.AbreviaturaDaUnidadeDeMedida} - {i.ItemDeEstoque?.Nome} {i.Especificacoes}").ToArray());
            var volumes = new ListBox { Dock = DockStyle.Fill };
            volumes.Items.AddRange(nota.Volumes.Select(v => $"{v.Quantidade} {v.Especie} - peso bruto {v.PesoBruto:#,##0.##} kg, líquido {v.PesoLiquido:#,##0.##} kg").ToArray());

            var campos = new TableLayoutPanel { ColumnCount = 2 };
            campos.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            campos.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            adicionaLinha(campos, "Empresa:", new Label { Text = nota.NomeDaEmpresa, AutoSize = true });
            adicionaLinha(campos, "Operação:", new Label { Text = nota.IdNaturezaDeOperacao.ToString(), AutoSize = true });
            adicionaLinha(campos, "Itens:", itens);
            adicionaLinha(campos, "Volumes:", volumes);
            adicionaLinha(campos, "Placa do veículo:", txtPlaca);
            campos.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            campos.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            campos.RowStyles.Add(new RowStyle(SizeType.Percent, 60));
            campos.RowStyles.Add(new RowStyle(SizeType.Percent, 40));

            DialogoForms.Monta(this, "Nota fiscal de saída", campos, new Size(560, 380), isModoConsulta ? null : salva);
        }

        private static void adicionaLinha(TableLayoutPanel campos, string rotulo, Control controle)
        {
            campos.Controls.Add(new Label { Text = rotulo, AutoSize = true });
            campos.Controls.Add(controle);
        }

        private bool salva()
        {
            var viewServices = new ViewServices();
            try
            {
                viewServices.ShowWaitCursor();
                nota.PlacaDoVeiculo = txtPlaca.Text.Trim();
                var identificador = RestClient.Post<IdentificadorDTO>("NotasFiscaisDeSaida/SalvaNotaFiscalDeSaida", nota);
                nota.Id = identificador.Id;
                // The server returns the note's number in Dados.
                nota.NumeroNotaFiscal = identificador.Dados;
                return true;
            }
            catch (Exception exception)
            {
                viewServices.ShowError(exception);
                return false;
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }
    }
}
