using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("MiteZo")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("MiteZo")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]

[assembly: AssemblyVersion("1.1.31.18192")]
[assembly: AssemblyFileVersion("1.1.31.18192")]
