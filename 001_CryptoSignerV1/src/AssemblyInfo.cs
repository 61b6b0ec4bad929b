using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyVersion("2021.12.13.1")]
[assembly: ComVisible(true)]
[assembly: AssemblyCopyright("Copyright © 2021")]
