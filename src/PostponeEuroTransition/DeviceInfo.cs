using System;

namespace Telbetec.PostponeEuroTransition
{

    /// <summary>
    /// Represents a cash-register device information object.
    /// </summary>
    internal class DeviceInfo
    {
        /// <summary>
        /// Initializes a DeviceInfo object with an array of strings containing response values. Normally called by CashRegister.
        /// </summary>
        /// <param name="response">Response strings from a "GETDEVINFO" command.</param>
        public DeviceInfo(String[] response)
        {
            // Fields are read by position, so a response with fewer than six values throws
            // IndexOutOfRangeException.
            DeviceType = response[0];
            CountryCode = response[1];
            SoftwareVersion = response[2];
            ProtocolVersion = response[3];
            FiscalType = response[4];
            SerialNumber = response[5];
        }

        /// <summary>
        /// Gets the device type. (Type + Functionality)
        /// </summary>
        public String DeviceType { get; private set; }

        /// <summary>
        /// Gets the two-letter code that represents the country where the device operates.
        /// </summary>
        public String CountryCode { get; private set; }

        /// <summary>
        /// Gets the version number of the firmware. (alphanumeric)
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public String SoftwareVersion { get; private set; }

        /// <summary>
        /// Gets the version number of the utilized ECR protocol. (numeric, dot separated, version-format)
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public String ProtocolVersion { get; private set; }

        /// <summary>
        /// Gets the type of fiscal state on the device. (open, locked)
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public String FiscalType { get; private set; }

        /// <summary>
        /// Gets the unique serial number of the device. (8 hexadigit characters)
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public String SerialNumber { get; private set; }

        /// <summary>
        /// Returns the device type and the country code, separated by white space.
        /// </summary>
        /// <returns>A string of form "{DeviceType} {CountryCode}"</returns>
        public override String ToString()
        {
            // Formats as "{DeviceType} {CountryCode}", for example "E50TE HU".
            return DeviceType + " " + CountryCode;
        }
    }
}
