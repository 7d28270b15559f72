/*
 * Reads the instrument program's files. A plate-setup file holds a serialized PlateSetup; the
 * assembly resolver is active while it is read, so the names of the program's libraries that the
 * file records resolve to the ones loaded here.
 */
using System.Runtime.Serialization.Formatters.Binary;
using BioRad.Common.Utilities;
using BioRad.PCR.Common.PlateSetups;

namespace BioRadIQ5.BioRadHelpers
{
    public static class BioRadFilePersistUtility
    {
        public static PlateSetup ReadPlateSetupFile(string path)
        {
            BioRadAssembliesResolver.BeginResolve();
            try
            {
                using (var stream = FileCryptor.GetInstance.DecryptFileContentsToStream(path))
                    return (PlateSetup)new BinaryFormatter().Deserialize(stream);
            }
            finally
            {
                BioRadAssembliesResolver.EndResolve();
            }
        }
    }
}
