using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace MiteZo.Start
{
    /// <summary>
    /// The start: does the program's shell's part and no more, hosting the module's screens.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // WPF reads and shows numbers and dates in en-US unless the shell gives it the machine's culture.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            base.OnStartup(e);
        }
    }
}
