using System.Reflection;

[assembly: AssemblyVersion(SuperMap.RealEstate.AssemblyCtrl.Version)]
[assembly: AssemblyFileVersion(SuperMap.RealEstate.AssemblyCtrl.Version)]
