using System;

using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Globalization;

namespace Telbetec.PostponeEuroTransition
{

    /// <summary>
    /// Encapsulates the protocol of the ECR devices. Every command throw CommunicationException on failure.
    /// </summary>
    /// <example>
    /// using (CashRegister register = new CashRegister("COM1"))
    /// {
    ///     DeviceInfo info = register.GetDeviceInfo();
    ///     Console.WriteLine("Device: {0}", info);
    ///     register.Close();
    /// }
    /// </example>
    /// <remarks>
    /// If a command succeed you should use the Close method to finish the session. If secure close fail you can also use the dispose of this class.
    /// </remarks>
    internal sealed class CashRegister : IDisposable
    {
        /// <summary>
        /// One shared empty array for commands without arguments. It is also handed back as an
        /// empty response, so callers must not write into it.
        /// </summary>
        private static readonly String[] noParameters = new String[0];

        private readonly SerialPort port;
        private Boolean connected;

        /// <summary>
        /// Initializes with the name of the serial port to use.
        /// </summary>
        public CashRegister(String portName)
        {
            // Every command and response is sent as ASCII text. Lines are tab separated and end in
            // '\n'.
            port = new SerialPort(portName);
            connected = false;
            port.Encoding = Encoding.ASCII;
        }

        /// <summary>
        /// Gets the device information.
        /// </summary>
        /// <returns>The device information.</returns>
        public DeviceInfo GetDeviceInfo()
        {
            Int32 result = SendCommand("GETDEVINFO", noParameters, out String[] response);
            if (result != 0) {
                throw new CommunicationException(result);
            }
            return new DeviceInfo(response);
        }

        /// <summary>
        /// The first call opens the port and sends CONNECT by calling itself. connected is set
        /// before that call so the nested call skips this block. When CONNECT returns a non-zero
        /// code, that code is returned with a null response and the requested command is never
        /// sent.
        /// </summary>
        private Int32 SendCommand(String command, String[] arguments, out String[] response)
        {
            if (!connected) {
                //open
                port.Open();
                connected = true;

                //connect
                Int32 resultC = SendCommand("CONNECT", noParameters, out String[] respC);
                // When CONNECT answers with this code it is sent once more. Whatever the second
                // attempt returns is then used.
                if (resultC == unchecked((Int32)0x8007000A)) //Resend connect!!!
                {
                    resultC = SendCommand("CONNECT", noParameters, out respC);
                }
                if (resultC != 0) {
                    response = null;
                    return resultC;
                }
            }

            //format
            String commandLine = FormatCommandString(command, arguments);

            //send
            port.Write(commandLine);
            // Waits briefly after writing before ReadLine. A missing reply makes ReadLine throw
            // TimeoutException after 2500 ms, which is reported as the time-out below.
            Thread.Sleep(50);

            //receive
            port.ReadTimeout = 2500;
            try {
                commandLine = port.ReadLine();
            } catch (TimeoutException) {
                commandLine = null;
            }

            //interpret
            if (String.IsNullOrEmpty(commandLine)) {
                throw new CommunicationException(Properties.Resources.timeOut);
            }

            // A reply has the form "<command>\tRSP\t<code>[\t<value>...]". The 5 removed below is
            // the length of "\tRSP\t".
            if (!commandLine.StartsWith(command + "\tRSP\t", StringComparison.Ordinal)) {
                throw new CommunicationException(Properties.Resources.incorrectResponse);
            }

            // truncate the prefix from the command line
            commandLine = commandLine.Substring(command.Length + 5);

            String resultStr;
            Int32 seperatorPos = commandLine.IndexOf('\t');
            if (seperatorPos < 0) {
                resultStr = commandLine;
                response = noParameters;
            } else {
                resultStr = commandLine.Substring(0, seperatorPos);
                response = commandLine.Substring(seperatorPos + 1).Split('\t');
            }

            // The code is parsed as a signed decimal. A value of 0 means success, and the error
            // codes come back as negative numbers.
            if (Int32.TryParse(resultStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out Int32 result)) {
                return result;
            }

            throw new CommunicationException(Properties.Resources.incorrectResponse);
        }

        private static String FormatCommandString(String command, String[] arguments)
        {
            StringBuilder builder = new StringBuilder(128);
            builder.Append(command).Append("\tREQ");
            foreach (String param in arguments) {
                builder.Append("\t").Append(param);
            }

            builder.Append('\n');
            return builder.ToString();
        }

        /// <summary>
        /// Closes connection with cash-register in cases, when an error occures. Tries to send "DISCONNECT", if it succeeds.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Can not fall to system!")]
        public void Dispose()
        {
            // Does nothing unless SendCommand opened the port. Any error from DISCONNECT is
            // swallowed so that disposing never throws.
            if (!connected) {
                return;
            }

            try {
                SendCommand("DISCONNECT", noParameters, out String[] _);
            } catch (Exception) {
                // closing a port no matter what happens
            }

            port.Close();
            connected = false;
        }

        /// <summary>
        /// Gets current header of a table.
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <returns>An array of string containing header values</returns>
        public String[] GetHeader(String tableName)
        {
            String[] parameters = new String[] { tableName };
            Int32 result = SendCommand("GETHEAD", parameters, out String[] response);
            if (result != 0) {
                throw new CommunicationException(result);
            }
            return response;
        }

        /// <summary>
        /// Sets header of a table.
        /// </summary>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="firstColumn">The first column value.</param>
        /// <param name="additionalColumns">The other column values.</param>
        public void SetHeader(String tableName, String firstColumn, params String[] additionalColumns)
        {
            // The device receives the table name, the first column and then any further columns,
            // in that order.
            String[] parameters = new String[2 + additionalColumns.Length];
            parameters[0] = tableName;
            parameters[1] = firstColumn;
            for (Int32 i = 0; i < additionalColumns.Length; ++i) {
                parameters[i + 2] = additionalColumns[i];
            }

            Int32 result = SendCommand("SETHEAD", parameters, out String[] _);
            if (result != 0) {
                throw new CommunicationException(result);
            }
        }

        /// <summary>
        /// Gets a record of a table.
        /// </summary>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="index">The zero based index of a table.</param>
        /// <returns>The column values of a record as an array of strings.</returns>
        public String[] GetRecord(String tableName, Int32 index)
        {
            String[] parameters = new String[2];
            parameters[0] = tableName;
            parameters[1] = index.ToString(CultureInfo.InvariantCulture);
            Int32 result = SendCommand("GETREC", parameters, out String[] response);
            if (result != 0) {
                throw new CommunicationException(result);
            }
            return response;
        }

        /// <summary>
        /// Sets a record of a table.
        /// </summary>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="index">The zero based index of the record.</param>
        /// <param name="values">Array of column values.</param>
        public void SetRecord(String tableName, Int32 index, String[] values)
        {
            String[] parameters = new String[2 + values.Length];
            parameters[0] = tableName;
            parameters[1] = index.ToString(CultureInfo.InvariantCulture);
            for (Int32 i = 0; i < values.Length; ++i) {
                parameters[i + 2] = values[i];
            }

            Int32 result = SendCommand("SETREC", parameters, out String[] _);
            if (result != 0) {
                throw new CommunicationException(result);
            }
        }

        /// <summary>
        /// Safely closes the conection with cash-register.
        /// </summary>
        public void Close()
        {
            // The port is closed and connected cleared even if DISCONNECT throws. That way a later
            // Dispose does not send DISCONNECT again.
            try {
                SendCommand("DISCONNECT", noParameters, out String[] _);
            } finally {
                port.Close();
                connected = false;
            }
        }
    }
}
