/*
 * Runs a local program with its standard input, output and error redirected, and passes whatever
 * it prints to the Connection base through Receive. Execute starts the process from the path and
 * argument given to the constructor. The parameterless constructor leaves both unset, and a
 * subclass can call the protected CreateProcess with its own values. Each output stream gets its
 * own background reader thread, so output and error text can arrive concurrently.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CommandParser.Conn
{
    /// <summary>
    /// A connection to a local program through its standard streams, such as the Windows shell:
    /// new ProcessConnection("cmd.exe", "").Execute(false).
    /// </summary>
    public class ProcessConnection : Connection
    {
        protected Process _process;

        string _path;
        string _arg;

        public ProcessConnection()
        {
        }

        public ProcessConnection(string path, string arg)
        {
            _path = path;
            _arg = arg;
        }

        public override bool Execute(bool visible)
        {
            return CreateProcess(_path, _arg, visible);
        }

        public override void SendString(string s)
        {
            _process.StandardInput.Write(s);
        }

        protected bool CreateProcess(string path, string arg, bool visible)
        {
            ProcessStartInfo info = new ProcessStartInfo(path, arg);
            info.UseShellExecute = false;
            info.CreateNoWindow = !visible;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            _process = Process.Start(info);
            // AutoFlush sends each SendString to the program at once instead of holding it in a
            // buffer.
            _process.StandardInput.AutoFlush = true;
            StartReader(_process.StandardOutput, false);
            StartReader(_process.StandardError, true);
            return true;
        }

        void StartReader(StreamReader reader, bool error)
        {
            Thread t = new Thread(() =>
            {
                char[] buf = new char[4096];
                int n;
                // Read returns 0 only at end of stream, which ends the thread. Chunks are passed
                // on as read, so one line can be split across two Receive calls.
                while ((n = reader.Read(buf, 0, buf.Length)) > 0)
                    Receive(new string(buf, 0, n), error);
            });
            t.IsBackground = true;
            t.Start();
        }
    }
}
