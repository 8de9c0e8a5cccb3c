// Stand-in for the cash register (ECR) that the tool drives over a serial port. It is no
// emulation of a real device: it answers the tool's line protocol from the little state it keeps
// (its identity and the EUROTRANSDATE table) on a pseudo-terminal linked at a serial port name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Telbetec.PostponeEuroTransition.Stubs
{
    /// <summary>
    /// Usage: EcrStandIn.exe [--port /dev/ttyUSB-ECR] [--type E50TE] [--country HU]
    /// [--protocol 1.1] [--date 251231] [--header DATE[,COLUMN...]] [--fail COMMAND=CODE ...]
    /// [--silent COMMAND].
    /// Prints each request and reply; Enter, the end of its input or Ctrl+C stops it.
    /// </summary>
    internal static class EcrStandIn
    {
        private const String tableName = "EUROTRANSDATE";
        private const Int32 readWriteNoControllingTerminal = 0x2 | 0x100;
        /// <summary>
        /// The code answered to an unknown command, table or record.
        /// </summary>
        private const Int32 unknownCode = -1;

        private static readonly Dictionary<String, String> options = new Dictionary<String, String> {
            { "--port", "/dev/ttyUSB-ECR" }, { "--type", "E50TE" }, { "--country", "HU" },
            { "--protocol", "1.1" }, { "--date", "251231" }, { "--header", "DATE" }
        };
        private static readonly Dictionary<String, Int32> failures = new Dictionary<String, Int32>();
        private static readonly Dictionary<Int32, String[]> records = new Dictionary<Int32, String[]>();
        private static String[] header;

        private static Int32 Main(String[] args)
        {
            for (Int32 i = 0; i + 1 < args.Length; i += 2) {
                if (args[i] == "--fail") {
                    String[] failure = args[i + 1].Split('=');
                    failures[failure[0]] = failure[1].StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                        ? unchecked((Int32)UInt32.Parse(failure[1].Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture))
                        : Int32.Parse(failure[1], CultureInfo.InvariantCulture);
                } else {
                    options[args[i]] = args[i + 1];
                }
            }
            header = options["--header"].Split(',');
            records[1] = new String[] { options["--date"] };

            Int32 master = posix_openpt(readWriteNoControllingTerminal);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0) {
                Console.Error.WriteLine("Cannot create a pseudo-terminal.");
                return 1;
            }
            String slaveName = Marshal.PtrToStringAnsi(ptsname(master));
            // The slave side stays open here, so the line outlives the tool's Close. It is raw,
            // like a serial line: no echo and no line editing.
            Int32 slave = open(slaveName, readWriteNoControllingTerminal);
            Byte[] attributes = new Byte[256];
            tcgetattr(slave, attributes);
            cfmakeraw(attributes);
            tcsetattr(slave, 0, attributes);

            String port = options["--port"];
            unlink(port);
            if (symlink(slaveName, port) != 0) {
                Console.Error.WriteLine("Cannot link {0} (error {1}).", port, Marshal.GetLastWin32Error());
                return 1;
            }
            Console.CancelKeyPress += (sender, e) => unlink(port);
            Console.WriteLine("ECR stand-in on {0} ({1}); press Enter to stop.", port, slaveName);

            new Thread(() => Serve(master)) { IsBackground = true }.Start();
            Console.In.ReadLine();
            unlink(port);
            return 0;
        }

        /// <summary>
        /// Reads the requests line by line from the master side and writes each reply back.
        /// </summary>
        private static void Serve(Int32 master)
        {
            Byte[] buffer = new Byte[4096];
            StringBuilder line = new StringBuilder();
            while (true) {
                Int32 count = read(master, buffer, (IntPtr)buffer.Length).ToInt32();
                if (count <= 0) {
                    Thread.Sleep(50);
                    continue;
                }
                for (Int32 i = 0; i < count; ++i) {
                    if (buffer[i] != '\n') {
                        line.Append((Char)buffer[i]);
                        continue;
                    }
                    String[] request = line.ToString().Split('\t');
                    Console.WriteLine("> " + line);
                    line.Clear();
                    // The command named by --silent gets no reply, as from a device that does not answer.
                    if (options.TryGetValue("--silent", out String silent) && silent == request[0]) {
                        continue;
                    }
                    String reply = request[0] + "\tRSP\t" + Execute(request);
                    Console.WriteLine("< " + reply);
                    Byte[] bytes = Encoding.ASCII.GetBytes(reply + "\n");
                    write(master, bytes, (IntPtr)bytes.Length);
                }
            }
        }

        /// <summary>
        /// Carries out one request "COMMAND\tREQ[\targument...]" and returns the code with any
        /// values, tab separated.
        /// </summary>
        private static String Execute(String[] request)
        {
            if (request.Length < 2 || request[1] != "REQ") {
                return Answer(unknownCode);
            }
            if (failures.TryGetValue(request[0], out Int32 code)) {
                return Answer(code);
            }
            switch (request[0]) {
                case "CONNECT":
                case "DISCONNECT":
                    return Answer(0);
                case "GETDEVINFO":
                    return Answer(0, options["--type"], options["--country"], "1.0", options["--protocol"], "open", "0000ECR1");
            }
            if (request.Length < 3 || request[2] != tableName) {
                return Answer(unknownCode);
            }
            switch (request[0]) {
                case "GETHEAD":
                    return Answer(0, header);
                case "SETHEAD":
                    header = Values(request, 3);
                    return Answer(0);
            }
            if (request.Length < 4 || !Int32.TryParse(request[3], out Int32 index) || !records.ContainsKey(index)) {
                return Answer(unknownCode);
            }
            switch (request[0]) {
                case "GETREC":
                    return Answer(0, records[index]);
                case "SETREC":
                    records[index] = Values(request, 4);
                    return Answer(0);
            }
            return Answer(unknownCode);
        }

        private static String[] Values(String[] request, Int32 first)
        {
            String[] values = new String[request.Length - first];
            Array.Copy(request, first, values, 0, values.Length);
            return values;
        }

        private static String Answer(Int32 code, params String[] values)
        {
            String result = code.ToString(CultureInfo.InvariantCulture);
            return values.Length == 0 ? result : result + "\t" + String.Join("\t", values);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern Int32 posix_openpt(Int32 flags);
        [DllImport("libc", SetLastError = true)]
        private static extern Int32 grantpt(Int32 fd);
        [DllImport("libc", SetLastError = true)]
        private static extern Int32 unlockpt(Int32 fd);
        [DllImport("libc")]
        private static extern IntPtr ptsname(Int32 fd);
        [DllImport("libc", SetLastError = true)]
        private static extern Int32 open(String path, Int32 flags);
        [DllImport("libc")]
        private static extern Int32 tcgetattr(Int32 fd, Byte[] attributes);
        [DllImport("libc")]
        private static extern void cfmakeraw(Byte[] attributes);
        [DllImport("libc")]
        private static extern Int32 tcsetattr(Int32 fd, Int32 when, Byte[] attributes);
        [DllImport("libc", SetLastError = true)]
        private static extern Int32 symlink(String target, String link);
        [DllImport("libc", SetLastError = true)]
        private static extern Int32 unlink(String path);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(Int32 fd, Byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(Int32 fd, Byte[] buffer, IntPtr count);
    }
}
