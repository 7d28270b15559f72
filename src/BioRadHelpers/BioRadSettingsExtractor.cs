/*
 * Loads the instrument software's application settings once per process and serves them by Setting
 * enum name. The Settings property creates the single instance on first use. Its constructor
 * decrypts the configuration file under the install folder, reads the attributes of its setting
 * elements into a table, and then looks up every Setting member. Static helpers also build paths
 * under the install folder and a temp folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using BioRad.Common;
using BioRad.Common.ApplicationExceptions;
using BioRad.Common.ApplicationStateData;
using BioRad.Common.Utilities;

namespace BioRadIQ5.BioRadHelpers
{
    public class BioRadSettingsExtractor
    {
        private const string c_AnalysisAppName = "AnalysisApp";
        private const string c_ApplicationSettingsConfigFileName = @"Config\applicationSettings.xml";
        private const string c_NUnitProcessNamePrefix = "NUnit";
        private const string c_OPDCheckAppName = "OPDCheck";
        private const string c_Setting = "setting";
        /// <summary>
        /// This install root is used by the config file path, GetFullPath and the temp folder
        /// fallback.
        /// </summary>
        private static string BioRadApplicationPath = @"C:\Program Files\Bio-Rad\iQ5";
        private static BioRadSettingsExtractor m_BioRadSettings = null;
        private string m_CurrentDataAcquisitionFileBeingAcquired;
        private string m_CurrentDataAnalysisFileBeingAnalyzed;
        private Hashtable m_Settings;

        public static string TempDirectory
        {
            get
            {
                // When the system temp path doesn't exist, a Temp folder under the install root is
                // used instead. A subfolder is then appended and created on demand, so callers get
                // a directory that exists.
                string pszDirectory = Path.GetTempPath();
                if (!Directory.Exists(pszDirectory))
                {
                    pszDirectory = Path.Combine(BioRadApplicationPath, "Temp");
                }
                pszDirectory = Path.Combine(pszDirectory, "iQ5");
                if (!Directory.Exists(pszDirectory))
                {
                    Directory.CreateDirectory(pszDirectory);
                }
                return pszDirectory;
            }
        }

        #region Methods

        public static string GetFullPath(string path)
        {
            // Path.Combine returns path itself when it is rooted, so absolute paths pass through
            // unchanged.
            return Path.Combine(BioRadApplicationPath, path);
        }

        #endregion
        static BioRadSettingsExtractor()
        {
            
        }


        private BioRadSettingsExtractor()
        {
            this.m_Settings = null;
            this.m_CurrentDataAnalysisFileBeingAnalyzed =
            this.m_CurrentDataAcquisitionFileBeingAcquired = null;
            this.GetApplicationSettings();
        }

        #region Properties

        public static BioRadSettingsExtractor Settings
        {
            get
            {
                // If the constructor throws, the field stays null, and the next access tries the
                // load again.
                if (BioRadSettingsExtractor.m_BioRadSettings == null)
                {
                    BioRadSettingsExtractor.m_BioRadSettings = new BioRadSettingsExtractor();
                }
                return BioRadSettingsExtractor.m_BioRadSettings;
            }
        }

        public string this[Setting applicationSetting]
        {
            get
            {
                // The key is the enum member's name. Both accessors throw ApplicationException for
                // a name not read from the file, so the setter can change existing values but
                // never add keys.
                string key = applicationSetting.ToString();
                if (!this.m_Settings.ContainsKey(key))
                {
                    throw new System.ApplicationException(
                        ApplicationExceptionsStrResNames.Instance.GetStringResourceValue(
                            ApplicationExceptionsStrResNames.Names.ApplicationSettigNotFound, new object[] { key }));
                }
                return (string)this.m_Settings[key];
            }
            set
            {
                string key = applicationSetting.ToString();
                if (!this.m_Settings.ContainsKey(key))
                {
                    throw new System.ApplicationException(
                        ApplicationExceptionsStrResNames.Instance.GetStringResourceValue(
                            ApplicationExceptionsStrResNames.Names.ApplicationSettigNotFound, new object[] { key }));
                }
                this.m_Settings[key] = value;
            }
        }

        #endregion

        #region GetApplicationSettings

        private void GetApplicationSettings()
        {
            string path = Path.Combine(BioRadApplicationPath, c_ApplicationSettingsConfigFileName);
            XmlTextReader reader = null;
            try
            {
                using (var stream = FileCryptor.GetInstance.DecryptFileContentsToStream(path))
                {
                    this.m_Settings = new Hashtable();
                    // The Element fragment type lets the decrypted stream be parsed as an XML
                    // fragment. The null XmlResolver keeps external references from being fetched.
                    XmlParserContext ctx = new XmlParserContext(null, null, string.Empty, XmlSpace.None);
                    reader = new XmlTextReader(stream, XmlNodeType.Element, ctx) {XmlResolver = null};
                    while (reader.Read())
                    {
                        if (StringUtility.StringMatch(reader.Name, c_Setting))
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                // Each attribute of a matching element becomes one entry, mapping
                                // name to value. When a name repeats, the first value read is
                                // kept.
                                if (!this.m_Settings.ContainsKey(reader.Name))
                                {
                                    this.m_Settings.Add(reader.Name, reader.Value);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                
                //check validity of the settings extracted from the signed config file...
                Setting[] values = (Setting[])Enum.GetValues(typeof(Setting));
                // The lookup results are discarded. The lookups exist only to make the indexer
                // throw ApplicationException for a Setting member missing from the file, which
                // fails construction. With no table read, the original error is left to surface.
                if (this.m_Settings != null)
                {
                    foreach (Setting applicationSetting in values)
                    {
                        string settingValue = this[applicationSetting];
                    }
                }
            }
        }
        #endregion
    }
}
