using System.Diagnostics;

namespace PdfUtility
{
    public static class PdfViewer
    {
        /// <summary>Opens the file with the system's default program.</summary>
        public static void View(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
