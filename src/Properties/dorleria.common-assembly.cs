using System;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

[assembly: System.Resources.NeutralResourcesLanguage("EN-US")]
[assembly: AssemblyTitle("DORLERIA.Common")]
[assembly: AssemblyDefaultAlias("DORLERIA.Common.dll")]
[assembly: AssemblyCompany("Northwind Labs")]
[assembly: AssemblyProduct("Articulate Object Notation (DORLERIA) Software Library")]
[assembly: AssemblyDescription("DORLERIA.COMMON_1.0.5252.3")]
[assembly: AssemblyCopyright("(C) Northwind Labs 1997-2025")]
[assembly: AssemblyTrademark("Sample City")]
[assembly: ComVisible(false)]
[assembly: SatelliteContractVersion("1.0.0.0")]
[assembly: AssemblyInformationalVersion("1.0.5252.3")]
[assembly: AssemblyVersion("1.0.5252.3")]
[assembly: AssemblyFileVersion("1.0.5252.3")]
[assembly: DORLERIA.Configuration.DORLERIAComponentManifest(typeof(DORLERIA.Configuration.Components.DORLERIA_COMMON_ComponentTypeSet))]
