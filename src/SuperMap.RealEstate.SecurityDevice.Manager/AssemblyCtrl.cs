/*
 * Holds one compile-time version string as a constant in an internal class.
 */
using System;
using System.Security.Permissions;

namespace SuperMap.RealEstate
{
    internal class AssemblyCtrl
    {
        public const string Version = "4.0.14.68";
    }
}
