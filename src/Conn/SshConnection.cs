/*
 * Logs in over SSH by running putty.exe with the password on its command line, then hands the
 * session to a bash interpreter. Execute starts the process and blocks until a line handler sets
 * _loginFinished. While in Login state, the handlers treat a "[putty error]" line as failure and a
 * "Last login:" line as success. Success moves the state to Free and creates a BashShell as
 * _interp, and every later line is routed to that interpreter.
 */
using System;
using System.Diagnostics;
using CommandParser.Interp.Bash;
using System.Threading;

namespace CommandParser.Conn
{
    public class SshConnection : PuttyConnection
    {
        string _user;
        string _pwd;
        string _ip;

        /// <summary>
        /// In Login, lines go through the login checks below; in any other state they are routed to
        /// _interp.
        /// </summary>
        ConnectionState _state = ConnectionState.Login;

        bool _loginSuccess = false;
        /// <summary>
        /// Execute resets this before starting the process, so a signal left from an earlier run
        /// cannot end the new wait.
        /// </summary>
        ManualResetEvent _loginFinished = new ManualResetEvent(false);

        public SshConnection(string ip, string user, string pwd)
        {
            Debug.Assert(!String.IsNullOrEmpty(user));
            Debug.Assert(!String.IsNullOrEmpty(pwd));

            _user = user;
            _pwd = pwd;
            _ip = ip;
        }

        enum ConnectionState
        {
            Login,
            ExecCommand,
            Free
        }


        public override bool Execute(bool visible)
        {
            // Quoting and escaping inner quotes keeps the password a single argument. For example,
            // a"b becomes "a\"b".
            string pwdArg = "\"" + (_pwd ?? String.Empty).Replace("\"", "\\\"") + "\"";
            string arg = "-ssh -X -pw " + pwdArg + " " + _user + "@" + _ip;

            _loginSuccess = false;
            _loginFinished.Reset();
            _state = ConnectionState.Login;

            bool ret;

            ret = CreateProcess(arg, visible);
            if (!ret)
                return false;

            // Waits up to 15 s for a success or failure line; a timeout returns false even though
            // the process was started.
            ret = _loginFinished.WaitOne(15000);
            if (!ret)
                return false;

            string msg;

            // Then looks for up to 200 ms for a run of #, ] or $ characters as the prompt, and
            // forwards it together with whatever output and error text has built up.
            msg = Expect("[#\\]\\$]+", 200);
            if (!String.IsNullOrEmpty(msg))
            {
                NotifyInfoString(this, msg);
                System.Threading.Thread.Sleep(100);
                NotifyInfoString(this, ReadOutputBuffer());
                NotifyErrorString(this, ReadErrorBuffer());
            }

            // The result comes from the line handler, not from whether a prompt was found.
            return _loginSuccess;
        }

        protected override bool ProcessErrorLine(string ln)
        {
            if (_state == ConnectionState.Login)
            {
                if (ln.IndexOf("[putty error]") != -1)
                {
                    _loginSuccess = false;
                    _loginFinished.Set();
                    return true;
                }
            }
            else
            {
                if (_interp != null)
                {
                    return _interp.ProcessErrorLine(ln);
                }
            }

            return false;
        }

        protected override bool ProcessOutputLine(string ln)
        {
            if (_state == ConnectionState.Login)
            {
                NotifyInfoString(this, ln + "\n");
                if (ln.IndexOf("[putty error]") != -1)
                {
                    _loginSuccess = false;
                    _loginFinished.Set();
                    return true;
                }

                // The BashShell is created before the event is set, so _interp is already in place
                // when Execute returns true.
                if (ln.IndexOf("Last login:") != -1)
                {
                    _state = ConnectionState.Free;
                    _interp = new BashShell(this);

                    _loginSuccess = true;
                    _loginFinished.Set();
                    return true;
                }
            }
            else
            {
                if (_interp != null)
                {
                    return _interp.ProcessOutputLine(ln);
                }
                else
                {
                    NotifyInfoString(this, ln + "\n");
                }
            }

            return false;
        }
    }
}
