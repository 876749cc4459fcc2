using System;

namespace ChromiumConcept.BusinessLayer.Constants
{
    /// <summary>
    /// Summary description for PresetDefaultValuesConstants.
    /// </summary>
    public class PresetDefaultValuesConstants
    {
        /// <summary>
        /// These are const, so callers in other assemblies embed the values when they are built.
        /// </summary>
        public const Int32 PresetQuality = 90;
        public const String PresetName = "";
    }
}
