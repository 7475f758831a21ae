using System.Drawing;
using System.Windows.Forms;

namespace GRBase.generico.Views
{
    /// <summary>Edits a whole number within a range; Numero holds it after OK.</summary>
    public class EdicaoDeNumeroInteiroView : Form
    {
        private readonly NumericUpDown campo;

        public int Numero => (int)campo.Value;

        public EdicaoDeNumeroInteiroView(string titulo, int numero, int minimo, int maximo)
        {
            campo = new NumericUpDown { Minimum = minimo, Maximum = maximo, Value = System.Math.Max(minimo, System.Math.Min(maximo, numero)) };
            DialogoForms.Monta(this, titulo, campo, new Size(260, 70));
        }
    }
}
