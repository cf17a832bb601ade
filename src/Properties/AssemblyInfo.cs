using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("WMClient")]
[assembly: AssemblyVersion("1.0.0.3")]
[assembly: InternalsVisibleTo("WMClient.Tests")]
