using System.Reflection;

[assembly: AssemblyTitle("PrinterSpool")]
[assembly: AssemblyVersion("1.0.0.0")]
