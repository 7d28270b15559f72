/*
 * Stand-in for the instrument program's common library (BioRad.Common, BioRad.Persistence.Versions,
 * BioRad.Masks): file access, settings names and messages, written from the driver's callers. The
 * stand-in keeps its files unencrypted, so FileCryptor only reads them.
 */
using System;
using System.IO;

namespace BioRad.Common.ApplicationStateData
{
    /// <summary>The names of the settings that Config/applicationSettings.xml must hold.</summary>
    public enum Setting
    {
        DataFolder,
        InstrumentName,
    }
}

namespace BioRad.Common.Utilities
{
    public class FileCryptor
    {
        public static FileCryptor GetInstance { get; } = new FileCryptor();

        public Stream DecryptFileContentsToStream(string path)
        {
            return new MemoryStream(File.ReadAllBytes(path));
        }
    }

    public static class StringUtility
    {
        public static bool StringMatch(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace BioRad.Common.ApplicationExceptions
{
    public class ApplicationExceptionsStrResNames
    {
        public enum Names { ApplicationSettigNotFound }

        public static ApplicationExceptionsStrResNames Instance { get; } = new ApplicationExceptionsStrResNames();

        public string GetStringResourceValue(Names name, object[] args)
        {
            switch (name)
            {
                case Names.ApplicationSettigNotFound:
                    return string.Format("The application setting '{0}' was not found.", args);
                default:
                    return name.ToString();
            }
        }
    }
}

namespace BioRad.Persistence.Versions.Common
{
    [Serializable]
    public enum TemperatureTypeProxy { Celsius }
}

namespace BioRad.Masks
{
    [Serializable]
    public class Mask
    {
    }
}
