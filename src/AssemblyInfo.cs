using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyTitle("Generic Log Viewer")]
[assembly: AssemblyDescription("Simple log viewer for various log files")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("https://logviewer.example/")]
[assembly: AssemblyProduct("Generic Log Viewer")]
[assembly: AssemblyCopyright("Copyright © Example Author 2005 - 2023")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: NeutralResourcesLanguage("en-US", UltimateResourceFallbackLocation.MainAssembly)]

[assembly: ComVisible(false)]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("6.4.*")]
[assembly: AssemblyFileVersion("6.4")]
