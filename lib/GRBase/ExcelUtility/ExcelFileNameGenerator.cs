using System;
using System.IO;

namespace ExcelUtility
{
    public class ExcelFileNameGenerator
    {
        /// <summary>A new .xlsx path under the temp folder.</summary>
        public string Name()
        {
            return Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.xlsx");
        }
    }
}
