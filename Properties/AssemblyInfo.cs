using System.Reflection;

[assembly: AssemblyTitle("Midador Search - Office Edition")]
[assembly: AssemblyDescription(@"http://www.vendor.example")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Vendor Software")]
[assembly: AssemblyProduct("Midador Search")]
[assembly: AssemblyCopyright("Vendor Software")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyVersion("3.0.3012.26921")]

[assembly: AssemblyDelaySign(false)]
[assembly: AssemblyKeyName("")]
