/*
 * Logs in over telnet by running putty.exe and answering the prompts itself. Execute waits for
 * "login:", sends the user name, waits for "Password:", sends the password, and then waits for a
 * prompt. It then feeds a made-up "Last login:" line to ProcessOutputLine, which moves the state
 * to Free, creates a BashShell as _interp and sets _loginFinished. While logging in, a "[putty
 * error]" or "Login incorrect" line sets the event with failure instead.
 */
using System;
using System.Diagnostics;
using CommandParser.Interp.Bash;
using System.Threading;

namespace CommandParser.Conn
{
    /// <summary>
    /// putty.exe -telnet localhost
    /// </summary>
    public class TelnetConnection : PuttyConnection
    {
        string _user;
        string _pwd;
        string _ip;

        /// <summary>
        /// Login routes lines to the login checks below; any other state hands them to _interp.
        /// </summary>
        ConnectionState _state = ConnectionState.Login;

        bool _loginSuccess = false;
        /// <summary>
        /// Execute resets this before the process starts, so a signal left from an earlier run
        /// cannot end the new wait.
        /// </summary>
        ManualResetEvent _loginFinished = new ManualResetEvent(false);


        public TelnetConnection(string ip, string user, string pwd)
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
            string arg = "-telnet " + _ip;

            _loginSuccess = false;
            _loginFinished.Reset();
            _state = ConnectionState.Login;

            bool ret;

            ret = CreateProcess(arg, visible);
            if (!ret)
                return false;

            string msg;

            // Each Expect step allows 5 s; an empty or null result ends Execute with false before
            // anything more is sent.
            msg = Expect("login:", 5000);
            if (String.IsNullOrEmpty(msg))
                return false;

            NotifyInfoString(this, msg);
            SendString(_user + "\n");
            msg = Expect("Password:", 5000);
            if (String.IsNullOrEmpty(msg))
                return false;

            NotifyInfoString(this, msg);
            SendString(_pwd + "\n");
            // A run of #, ], [ or > characters is taken as the shell prompt.
            msg = Expect(@"[#\]\[\>]+", 5000);
            if (String.IsNullOrEmpty(msg))
                return false;

            // Feeds in the line that ProcessOutputLine treats as success, so the state, the
            // interpreter and the event are set the same way as in the SSH login.
            ProcessOutputLine("Last login: xxx");
            NotifyInfoString(this, msg);

            // If a failure line already set the event, this returns at once; otherwise it waits up
            // to 15 s.
            ret = _loginFinished.WaitOne(15000);
            if (!ret)
                return false;

            return _loginSuccess;
        }

        protected override bool ProcessErrorLine(string ln)
        {
            if (_state == ConnectionState.Login)
            {
                // Error lines are forwarded as error text only during login; after that they go to
                // _interp.
                NotifyErrorString(this, ln + "\n");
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
                // Besides the putty error marker, the text "Login incorrect" also counts as
                // failure.
                if (ln.IndexOf("[putty error]") != -1 || ln.IndexOf("Login incorrect") != -1)
                {
                    _loginSuccess = false;
                    _loginFinished.Set();
                    return true;
                }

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
            }


            return false;
        }
    }
}
