/*
 * Wraps one connection for the tests. It logs in or starts the local shell, asserts each setup
 * step, and collects all info and error text the connection raises into two locked buffers. Cmd,
 * Login and Ssh are the factories. Login also records the connection in a static list, and the
 * process-exit handler walks that list to send quit and exit. Root is found by walking up from the
 * test binary's folder to the first folder that contains stubs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CommandParser.Conn;
using CommandParser.Interp.Bash;
using CommandParser.Interp.Cmd;
using Xunit;

namespace CommandParser.Tests
{
    /// <summary>
    /// A connection to the hosts that stubs/start-hosts starts, with what it tells its listeners.
    /// </summary>
    class Session
    {
        public const string User = "cptest";
        public const string Pwd = "cptest-pw";
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);
        /// <summary>
        /// The list is guarded by its own lock, because logins and the exit handler may touch it
        /// from different threads.
        /// </summary>
        static readonly List<Connection> LoggedIn = new List<Connection>();

        /// <summary>
        /// Ends the remote sessions when the tests end; putty stays otherwise.
        /// </summary>
        static Session()
        {
            AppDomain.CurrentDomain.ProcessExit += (o, e) =>
            {
                lock (LoggedIn)
                    foreach (Connection conn in LoggedIn)
                        conn.SendString("quit\nexit\n");
            };
        }

        public readonly Connection Conn;
        readonly StringBuilder _info = new StringBuilder();
        readonly StringBuilder _error = new StringBuilder();

        public Session(Connection conn)
        {
            Conn = conn;
            // Listeners can fire from reader threads while a test reads Info or Error, so appends
            // and reads share each builder's lock.
            conn.OnInfoString += (s, t) => { lock (_info) _info.Append(t); };
            conn.OnErrorString += (s, t) => { lock (_error) _error.Append(t); };
        }

        public string Info
        {
            get { lock (_info) return _info.ToString(); }
        }

        public string Error
        {
            get { lock (_error) return _error.ToString(); }
        }

        public BashShell Bash
        {
            get { return (BashShell)Conn.Interpreter; }
        }

        public static Session Cmd()
        {
            Session s = new Session(new ProcessConnection(Path.Combine(Root, "stubs", "cmd"), ""));
            Assert.True(s.Conn.Execute(false));
            // Cmd attaches and initializes CmdShell itself, whereas Login expects the login to
            // have left a BashShell in place.
            s.Conn.Interpreter = new CmdShell(s.Conn);
            Assert.True(s.Conn.Interpreter.Initialize());
            return s;
        }

        public static Session Login(Connection conn)
        {
            Session s = new Session(conn);
            Assert.True(conn.Execute(false));
            lock (LoggedIn)
                LoggedIn.Add(conn);
            Assert.IsType<BashShell>(conn.Interpreter);
            Assert.True(conn.Interpreter.Initialize());
            return s;
        }

        public static Session Ssh()
        {
            return Login(new SshConnection("127.0.0.1", User, Pwd));
        }

        /// <summary>
        /// A new folder that the test user can read and write: in /tmp, as TMPDIR may name one that
        /// the test user can't reach.
        /// </summary>
        public static string NewDir()
        {
            // A GUID without hyphens gives each call a fresh name, and mode 0777 lets the remote
            // test user write into a folder created by the test process.
            string dir = Path.Combine("/tmp", "cp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.SetUnixFileMode(dir, (UnixFileMode)511 /* 0777 */);
            return dir;
        }

        static string FindRoot(string dir)
        {
            // Each step moves to the parent folder. If no folder on the way contains stubs,
            // GetDirectoryName returns null at the filesystem root and Path.Combine then throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
