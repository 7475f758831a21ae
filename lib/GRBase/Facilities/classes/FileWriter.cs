using System;
using System.IO;

namespace Facilities.classes
{
    public static class FileWriter
    {
        /// <summary>Writes the PDF in the stream to a new file in the temp folder and returns its path.</summary>
        public static string Write(MemoryStream stream)
        {
            var caminho = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(caminho, stream.ToArray());
            return caminho;
        }
    }
}
