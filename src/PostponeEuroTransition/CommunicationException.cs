/*
 * Carries the errors raised by CashRegister: either a numeric result code from the device or a
 * ready-made text such as a time-out or malformed-reply message. The code constructor turns the
 * code into a localized message through FormatMessage before the base constructor runs, and keeps
 * the raw code in Result. An instance built from a text leaves Result at its default of zero.
 */
using System;
using System.Globalization;

namespace Telbetec.PostponeEuroTransition
{

    /// <summary>
    /// The exception that is thrown when some error occures during CashRegister operations.
    /// </summary>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification = "not needed")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic", Justification = "not needed")]
    internal class CommunicationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CommunicationException class with cash-register error code.
        /// </summary>
        /// <param name="result">The cash-register error code.</param>
        public CommunicationException(Int32 result) : base(FormatMessage(result))
        {
            // Only this constructor sets Result, so a nonzero Result marks an exception that came
            // from a device result code rather than from a text.
            Result = result;
        }

        /// <summary>
        /// Maps a result code to a resource message; it is static because it must run inside the
        /// base-constructor call, before the instance exists.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static String FormatMessage(Int32 result)
        {
            // The code is switched on as UInt32 because hex literals such as 0x80060012 exceed
            // Int32's range and are typed as uint in C#, so they can only be case labels of an
            // unsigned switch.
            switch (unchecked((UInt32)result)) {
                // Several codes share one message. Most of the messages start with the generic
                // "cannot set value" text and put a more specific reason on a second line after
                // "\n".
                case 0x80060012:
                case 0x80060013:
                case 0x810100F7:
                    return Properties.Resources.canNotSetValue + "\n" + Properties.Resources.reportRequired;
                case 0x80060014:
                    return Properties.Resources.canNotSetValue;
                case 0x80070009:
                    return Properties.Resources.canNotSetValue + "\n" + Properties.Resources.busy;
                case 0x810100C9:
                    return Properties.Resources.coverOpen;
                case 0x810100CA:
                case 0x810100CB:
                    return Properties.Resources.missingPaper;
                case 0x810100DB:
                    return Properties.Resources.canNotSetValue + "\n" + Properties.Resources.invalidDate;
                case 0x810100E1:
                    return Properties.Resources.canNotSetValue + "\n" + Properties.Resources.dayEndRequired;
                case 0x810100E3:
                    return Properties.Resources.canNotSetValue + "\n" + Properties.Resources.personalisationRequired;
                case 0x810100E4:
                    return Properties.Resources.canNotSetValue + "\n" + Properties.Resources.printerLostPower;
                case 0x81010209:
                case 0x82020007:
                    return Properties.Resources.canNotSetValue + "\n" + Properties.Resources.fcuBusy;
                case 0x82010008:
                    return Properties.Resources.canNotSetValue + "\n" + Properties.Resources.fcuTimedOut;
                case 0x82010009:
                    return Properties.Resources.canNotSetValue + "\n" + Properties.Resources.rcuBusy;
                case 0x8101020C:
                case 0xC102000B:
                    return Properties.Resources.canNotSetValue + "\n" + Properties.Resources.serverLockedFcu;
                case 0x8101020D:
                case 0xC102000C:
                    return Properties.Resources.canNotSetValue + "\n" + Properties.Resources.fcuLockedError;
                default:
                    // Unrecognised codes go into the unknownError format string as their unsigned
                    // value, so a negative Int32 result shows up as the same large positive number
                    // that the hex labels above use.
                    return String.Format(CultureInfo.CurrentCulture, Properties.Resources.unknownError, unchecked((UInt32)result));
            }
        }

        /// <summary>
        /// Initializes a new instance of the CommunicationException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public CommunicationException(String message) : base(message) { }

        /// <summary>
        /// Gets a cash-register error code. The code is introduced in ECR protocol's documentation.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Int32 Result { get; private set; }
    }
}
