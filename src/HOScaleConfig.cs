/*
 * Reads and writes typed scale settings kept in an XML configuration document, loaded from a file
 * when one exists or else from an embedded resource string. Each property getter builds an XPath
 * query from its setting name, reads the matching value element, and falls back to its constant
 * default when the element is missing or does not parse. Setters change only the in-memory
 * document; nothing reaches disk until Save is called. Both constructors load the document through
 * initFromFile before any lookup can run.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using TalveTro.Properties;


namespace TalveTro
{
    internal class HOScaleConfig
    {
        const string DEFAULT_CONFIG_NAME = "TalveTro.dll.config";
        const string DEFAULT_CONFIG_DIR = "IxvoVexScales";

        internal const string SETTING_EVENTLOGSOURCE = "eventLogSource";
        internal const string SETTING_DEFAULT_EVENTLOGSOURCE = "IxvoVex";
        internal const string SETTING_MAXIMUMREADINGSTOKEEP = "maximumReadingsToKeep";
        internal const int SETTING_DEFAULT_MAXIMUMREADINGSTOKEEP = 300;
        internal const string SETTING_MAXIMUMSECONDSTOKEEPREADINGS = "maximumSecondsToKeepReadings";
        internal const int SETTING_DEFAULT_MAXIMUMSECONDSTOKEEPREADINGS = 86400;
        internal const string SETTING_KEEPLATESTREADINGFORSECONDS = "keepLatestReadingForSeconds";
        internal const int SETTING_DEFAULT_KEEPLATESTREADINGFORSECONDS = 30;
        internal const string SETTING_UNITSREQUIRED = "unitsRequired";
        internal const string SETTING_DEFAULT_UNITSREQUIRED = "ScaleSupplied";
        internal const string SETTING_SCALELIST = "ScaleList";
        internal const string SETTING_DEFAULT_SCALELIST = "<ScaleList />";
        internal const string SETTING_DUMPPROTOCOLSWITCHING = "DumpProtocolSwitching";
        internal const bool SETTING_DEFAULT_DUMPPROTOCOLSWITCHING = true;
        internal const string SETTING_ALLOWSIMULATEDSCALE = "AllowSimulatedScale";
        internal const bool SETTING_DEFAULT_ALLOWSIMULATEDSCALE = false;
        internal const string XPATH_SETTING_VALUE = "//setting[@name='{0}']/value";

        string XMLConfigFile;
        XmlDocument XMLConfig;

        public HOScaleConfig()
        {
            // The default path is the machine-wide common application data folder joined with
            // IxvoVexScales and TalveTro.dll.config.
            initFromFile(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    DEFAULT_CONFIG_DIR,
                    DEFAULT_CONFIG_NAME));
        }
        internal HOScaleConfig(string fileName)
        {
            initFromFile(fileName);
        }
        internal void initFromFile(string fileName)
        {
            // The path is stored even when the file is missing, so a later Save writes the
            // resource-based content to that location.
            XMLConfigFile = fileName;
            XMLConfig = new XmlDocument();
            // With no resolver, external DTDs or entities that the document references are not
            // fetched while loading.
            XMLConfig.XmlResolver = null;
            if (File.Exists(fileName))
            {
                XMLConfig.Load(fileName);
            }
            else
            {
                // Without a file, the document is parsed from the AppConfig resource string, and
                // any setting it lacks falls back to the constants above.
                XMLConfig.LoadXml(Resources.AppConfig);
            }
        }
        public string ConfigFile { get { return XMLConfigFile; } }
        public string ConfigFolder { get { return Path.GetDirectoryName(XMLConfigFile); } }

        internal void Save()
        {
            // Writes the whole in-memory document, including every change made through the
            // setters, to the path chosen at initialisation.
            XMLConfig.Save(XMLConfigFile);
        }

        //Event Log Source
        public string eventLogSource
        {
            get
            {
                return AppSettingGet(SETTING_EVENTLOGSOURCE, SETTING_DEFAULT_EVENTLOGSOURCE);
            }
        }

        /// <summary>
        /// Dictates the number of readings to keep in the scale.
        /// </summary>
        public int maximumReadingsToKeep
        {
            get
            {
                return AppSettingGet(SETTING_MAXIMUMREADINGSTOKEEP, SETTING_DEFAULT_MAXIMUMREADINGSTOKEEP);
            }
            set { AppSettingSet(SETTING_MAXIMUMREADINGSTOKEEP, value.ToString()); }
        }

        /// <summary>
        /// Dictates the number of seconds to keep the readings in the scale.
        /// </summary>
        public int maximumSecondsToKeepReadings
        {
            get
            {
                return AppSettingGet(SETTING_MAXIMUMSECONDSTOKEEPREADINGS, SETTING_DEFAULT_MAXIMUMSECONDSTOKEEPREADINGS);
            }
            set { AppSettingSet(SETTING_MAXIMUMSECONDSTOKEEPREADINGS, value.ToString()); }
        }

        /// <summary>
        /// Dictates the number of seconds to hold on to the latest reading.  Latest readings
        /// will not be replaced until KeppLatestReadingForSeconds have elapsed.
        /// </summary>
        public int keepLatestReadingForSeconds
        {
            get
            {
                return AppSettingGet(SETTING_KEEPLATESTREADINGFORSECONDS, SETTING_DEFAULT_KEEPLATESTREADINGFORSECONDS);
            }
            set { AppSettingSet(SETTING_KEEPLATESTREADINGFORSECONDS, value.ToString()); }
        }

        /// <summary>
        /// Some scales allow for switching the units between metric and standard.
        /// This setting allows the user to indicate to the scale a preference.
        /// </summary>
        public string unitsRequired
        {
            get
            {
                return AppSettingGet(SETTING_UNITSREQUIRED, SETTING_DEFAULT_UNITSREQUIRED);
            }
            set
            {
                if (value == null) value = SETTING_DEFAULT_UNITSREQUIRED;
                AppSettingSet(SETTING_UNITSREQUIRED, value);
            }
        }

        /// <summary>
        /// This is an XML document containing a scale list.
        /// </summary>
        public XmlDocument ScaleList
        {
            get
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                // The scale list is stored as child markup of its value element and is reparsed
                // into a fresh document on every read. A missing setting yields an empty ScaleList
                // element.
                string scaleListXml = AppSettingGet(SETTING_SCALELIST, SETTING_DEFAULT_SCALELIST);
                xdoc.LoadXml(scaleListXml);
                return xdoc;
            }
            set
            {
                string scaleListXml = SETTING_DEFAULT_SCALELIST;
                if (value != null)
                {
                    // Only the root element's markup is stored, so a declaration or comments
                    // outside the root are lost. A non-null document must have a root element.
                    scaleListXml = value.DocumentElement.OuterXml;
                }
                AppSettingSet(SETTING_SCALELIST, scaleListXml);
            }
        }

        public bool DumpProtocolSwitching
        {
            get
            {
                return AppSettingGet(SETTING_DUMPPROTOCOLSWITCHING, SETTING_DEFAULT_DUMPPROTOCOLSWITCHING);
            }
            set
            {
                AppSettingSet(
                    SETTING_DUMPPROTOCOLSWITCHING,
                    value.ToString()
                    );
            }
        }

        internal bool AllowSimulatedScale
        {
            get
            {
                return AppSettingGet(SETTING_ALLOWSIMULATEDSCALE, SETTING_DEFAULT_ALLOWSIMULATEDSCALE);
            }
        }

        internal bool AppSettingGet(string key, bool defaultValue)
        {
            bool val = defaultValue;
            // The default is passed down as text, so a missing setting round-trips through
            // ToString and TryParse. That parse accepts True or False in any letter case. TryParse
            // sets val to false on failure, which is why the default is restored.
            if (!bool.TryParse(AppSettingGet(key, defaultValue.ToString()), out val))
                val = defaultValue;
            return val;
        }
        internal int AppSettingGet(string key, int defaultValue)
        {
            int val = defaultValue;
            // For example, a stored value of abc for maximumReadingsToKeep fails to parse,
            // TryParse leaves val at 0, and the method returns 300 instead.
            if (!int.TryParse(AppSettingGet(key, defaultValue.ToString()), out val))
                val = defaultValue;
            return val;
        }
        internal string AppSettingGet(string key, string defaultValue)
        {
            XmlNode node = SettingValueNode(key);
            // InnerXml rather than InnerText is returned, so markup inside the value element comes
            // back as markup.
            if (node != null)
                return node.InnerXml;
            else
                return defaultValue;
        }
        internal void AppSettingSet(string key, string Value)
        {
            XmlNode node = SettingValueNode(key);
            // A setting with no value element in the document is not created, so the write is
            // skipped and the getter keeps returning the default.
            if (node != null)
            {
                // Assigning InnerXml parses Value as markup, which is how the scale list becomes
                // elements. Text containing < or & is therefore read as XML, not stored literally.
                node.InnerXml = Value;
            }
        }

        internal XmlNode SettingValueNode(string key)
        {
            // Returns the first match in document order, or null when no setting with that name
            // has a value child.
            return XMLConfig.SelectSingleNode(string.Format(XPATH_SETTING_VALUE,key));
        }
    }
}
