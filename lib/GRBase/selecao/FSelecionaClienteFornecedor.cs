using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using GRBase.generico;

namespace GRBase.selecao
{
    /// <summary>Picks one client or supplier from a list; ClienteFornecedorSelecionado is set only on OK.</summary>
    public class FSelecionaClienteFornecedor : Form
    {
        public ClienteFornecedorDTO ClienteFornecedorSelecionado { get; private set; }

        public FSelecionaClienteFornecedor(List<ClienteFornecedorDTO> clientes)
        {
            var lista = new ListBox();
            lista.Items.AddRange(clientes.Select(c => c.Nome).ToArray());
            DialogoForms.Monta(this, "Seleção de cliente / fornecedor", lista, new Size(400, 400), () =>
            {
                if (lista.SelectedIndex < 0)
                {
                    return false;
                }
                ClienteFornecedorSelecionado = clientes[lista.SelectedIndex];
                return true;
            });
        }
    }
}
