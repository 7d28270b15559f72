/*
 * Redirects the runtime's requests for three assembly names to assemblies already referenced here,
 * for as long as any caller needs it. A static counter lets nested users share one handler: the
 * first BeginResolve attaches it, and the EndResolve that drops the count from one to zero
 * detaches it, so calls must be paired.
 */
using System.Reflection;
using BioRad.Persistence.Versions.Common;
using BioRad.Persistence.Versions;

namespace BioRadIQ5.BioRadHelpers
{
    public class BioRadAssembliesResolver
    {
        private static int resolveRequestCount = 0;
        public static void BeginResolve()
        {
            if (resolveRequestCount == 0)
            {
                System.AppDomain.CurrentDomain.AssemblyResolve +=
                    new System.ResolveEventHandler(CurrentDomain_AssemblyResolve);
            }
            resolveRequestCount++;
        }
        public static void EndResolve()
        {
            // For example, Begin and Begin give a count of two with one handler attached; the
            // first End leaves it attached and the second removes it. An End at zero changes
            // nothing.
            if (resolveRequestCount == 1)
            {
                System.AppDomain.CurrentDomain.AssemblyResolve -=
                    new System.ResolveEventHandler(CurrentDomain_AssemblyResolve);
            }
            if (resolveRequestCount > 0)
            {
                resolveRequestCount--;
            }
        }

        static Assembly CurrentDomain_AssemblyResolve(object sender, System.ResolveEventArgs args)
        {
            // Only the simple name is compared, so a request for any version or key of these names
            // gets the loaded assembly. Two names map to the same assembly, and returning null for
            // any other name lets normal resolution continue.
            AssemblyName requestedAssembly = new AssemblyName(args.Name);
            if (requestedAssembly.Name == "BioRad.Common")
            {
                return Assembly.GetAssembly(typeof(TemperatureTypeProxy));
            }
            else if (requestedAssembly.Name == "BioRad.Persistence.Versions")
            {
                return Assembly.GetAssembly(typeof(TemperatureTypeProxy));
            }
            else if (requestedAssembly.Name == "BioRad.Masks")
            {
                return Assembly.GetAssembly(typeof(BioRad.Masks.Mask));
            }
            return null;
        }
    }
}
