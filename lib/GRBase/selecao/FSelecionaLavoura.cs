using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.Proxy;
using GRBase.generico;

namespace GRBase.selecao
{
    /// <summary>Picks one field from a list; LavouraSelecionada is set only on OK.</summary>
    public class FSelecionaLavoura : Form
    {
        public LavouraProxy LavouraSelecionada { get; private set; }

        public FSelecionaLavoura(List<LavouraProxy> lavouras)
        {
            var lista = new ListBox();
            lista.Items.AddRange(lavouras.Select(l => $"{l.AnoESafra} - {l.NomeDaFazenda} - {l.CodigoENomeDoTalhao}").ToArray());
            DialogoForms.Monta(this, "Seleção de lavoura", lista, new Size(400, 400), () =>
            {
                if (lista.SelectedIndex < 0)
                {
                    return false;
                }
                LavouraSelecionada = lavouras[lista.SelectedIndex];
                return true;
            });
        }
    }
}
