using System.Windows;

namespace MiteZo.Start
{
    /// <summary>
    /// The start: does the program's shell's part and no more, hosting the module's screens.
    /// </summary>
    public partial class App : Application
    {
    }
}
