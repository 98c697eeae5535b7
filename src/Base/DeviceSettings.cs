using RALDARA.Conversion;
using RALDARA.Types;
using RALDARA.Utilities;

namespace LogUtils.Base
{
    /// <summary>
    /// Settings for the device that can be loaded in LogUtils
    /// </summary>
    public class DeviceSettings
    {
        /// <summary>
        /// Strings start empty rather than null, and TimeConverter starts null, so only
        /// TimeConverter needs a null check.
        /// </summary>
        public string MeterDesignation;
        public string SerialNumber;
        public string Location;
        public string MeterType;

        public TimeZoneConverter TimeConverter;

        /// <summary>
        /// Nominal Values to be used as base in calculation
        /// </summary>
        public NominalValues nominal;

        /// <summary>
        /// Full Scale values of the device
        /// </summary>
        public FullScales fullscale;

        #region classes and structures
        
        /// <summary>
        /// Defines the nominal values of the device
        /// </summary>		
        public struct NominalValues
        {
            /// <summary>
            /// Netural Nominal Voltage
            /// </summary>
            public double voltage;
            /// <summary>
            /// Nominal Current
            /// </summary>
            public double current;
            /// <summary>
            /// Nominal Frequency
            /// </summary>
            public double frequency;
        };

        /// <summary>
        /// Defines the Full Scales of the device
        /// </summary>		
        public struct FullScales
        {
            /// <summary>
            /// Full Scale Voltage
            /// </summary>
            public double voltage;
            /// <summary>
            /// Full Scale Current
            /// </summary>
            public double current;
            /// <summary>
            /// Full Scale Frequency
            /// </summary>
            public double frequency;
        };

        #endregion classes and structures
        
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceSettings()
        {
            // nominal and fullscale are structs left at their defaults, so all their values are
            // 0.0 until set. A ratio against an unset value gives Infinity or NaN.
            MeterDesignation = "";
            SerialNumber = "";
            Location = "";
            MeterType = "";
            TimeConverter = null;

        }
    }
}
