/*
 * Carries a snapshot of configuration values as event arguments. SaveConfig tells the handler
 * whether those values should be persisted.
 */
using System.Xml;

namespace TalveTro
{
    /// <summary>
    /// This class holds the arguments that are passed to the SaveConfigHandler
    /// delegate when the scale emulator raises that event.
    /// </summary>
    internal class SaveConfigHandlerArgs
    {
        int _maximumReadingsToKeep;
        int _maximumSecondsToKeepReadings;
        int _keepLatestReadingForSeconds;
        /// <summary>
        /// The initializer keeps units at ScaleSupplied under the parameterless constructor, while
        /// the integer fields stay 0 and the scale list stays null.
        /// </summary>
        ScaleUnits _unitsRequired = ScaleUnits.ScaleSupplied;
        XmlDocument _scaleList;
        bool _saveConfig;

        internal SaveConfigHandlerArgs() { } // used when config changes are not to be saved

        internal SaveConfigHandlerArgs(
            int MaximumReadingsToKeep,
            int MaximumSecondsToKeepReadings,
            int KeepLatestReadingForSeconds,
            ScaleUnits UnitsRequired,
            XmlDocument ScaleList)
        {
            _maximumReadingsToKeep = MaximumReadingsToKeep;
            _maximumSecondsToKeepReadings = MaximumSecondsToKeepReadings;
            _keepLatestReadingForSeconds = KeepLatestReadingForSeconds;
            _unitsRequired = UnitsRequired;
            _scaleList = ScaleList;
            // Only this constructor sets the flag, so arguments built with the parameterless
            // constructor always report SaveConfig as false.
            _saveConfig = true;
        }

        public int maximumReadingsToKeep { get { return _maximumReadingsToKeep; } }

        public int maximumSecondsToKeepReadings { get { return _maximumSecondsToKeepReadings; } }

        public int keepLatestReadingForSeconds { get { return _keepLatestReadingForSeconds; } }

        public ScaleUnits unitsRequired { get { return _unitsRequired; } }

        public XmlDocument ScaleList { get { return _scaleList; } }

        public bool SaveConfig { get { return _saveConfig; } }
    }
}
