using System.Reflection;

[assembly: AssemblyTitle("MelbeZa")]
[assembly: AssemblyCopyright("Copyright © MelbeZa")]
[assembly: AssemblyVersion("1.0.0.0")]
