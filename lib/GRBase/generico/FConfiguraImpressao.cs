using System.Drawing;
using System.Windows.Forms;

namespace GRBase.generico
{
    /// <summary>Print setup: paper size and orientation.</summary>
    public class FConfiguraImpressao : Form
    {
        // The paper order is the one WpfPdfBuilder reads by index.
        public ComboBox cbPapel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        public ComboBox cbOrientacao = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };

        public FConfiguraImpressao()
        {
            cbPapel.Items.AddRange(new object[] { "A4", "Carta", "Ofício" });
            cbPapel.SelectedIndex = 0;
            cbOrientacao.Items.AddRange(new object[] { "Retrato", "Paisagem" });
            cbOrientacao.SelectedIndex = 0;

            var campos = new TableLayoutPanel { ColumnCount = 2 };
            campos.Controls.Add(new Label { Text = "Papel:", AutoSize = true, Anchor = AnchorStyles.Left });
            campos.Controls.Add(cbPapel);
            campos.Controls.Add(new Label { Text = "Orientação:", AutoSize = true, Anchor = AnchorStyles.Left });
            campos.Controls.Add(cbOrientacao);
            DialogoForms.Monta(this, "Configurar impressão", campos, new Size(300, 120));
        }
    }
}
