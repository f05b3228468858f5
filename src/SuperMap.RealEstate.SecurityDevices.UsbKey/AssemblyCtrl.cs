/*
 * Holds the assembly's version number as a compile-time constant string.
 */
namespace SuperMap.RealEstate
{
    class AssemblyCtrl
    {
        public const string Version = "4.0.14.68";

    }
}
