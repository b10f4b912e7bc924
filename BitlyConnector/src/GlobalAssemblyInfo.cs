using System.Reflection;
using System.Resources;

[assembly: AssemblyCompany("LanriNix\u00ae International")]
[assembly: AssemblyTrademark("Garvovex\u00ae")]
[assembly: NeutralResourcesLanguage("en-US")]
[assembly: AssemblyVersion("1.1.0.30074")]
[assembly: AssemblyFileVersionAttribute("1.1.0.30074")]
