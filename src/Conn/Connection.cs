using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CommandParser.Conn
{
    /// <summary>
    /// Base of the connections: splits what the other side prints into lines for the interpreter,
    /// keeps text not yet ended by a newline for Expect, and tells listeners what to show.
    /// </summary>
    public abstract class Connection
    {
        protected Interp.Interp _interp;

        StringBuilder _output = new StringBuilder();
        StringBuilder _error = new StringBuilder();
        object _locker = new object();

        public event EventHandler<string> OnInfoString;
        public event EventHandler<string> OnErrorString;

        public Interp.Interp Interpreter
        {
            get { return _interp; }
            set { _interp = value; }
        }

        public abstract bool Execute(bool visible);

        public virtual void Break()
        {
        }

        public abstract void SendString(string s);

        /// <summary>
        /// Waits up to ms for the buffered text to match pattern; returns the text through the
        /// match and keeps the rest, or null on time-out.
        /// </summary>
        public string Expect(string pattern, int ms)
        {
            Regex r = new Regex(pattern);
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            lock (_locker)
            {
                while (true)
                {
                    Match m = r.Match(_output.ToString());
                    if (m.Success)
                        return Take(_output, m.Index + m.Length);
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0 || !Monitor.Wait(_locker, left))
                        return null;
                }
            }
        }

        public string ReadOutputBuffer()
        {
            lock (_locker)
                return Take(_output, _output.Length);
        }

        public string ReadErrorBuffer()
        {
            lock (_locker)
                return Take(_error, _error.Length);
        }

        static string Take(StringBuilder sb, int len)
        {
            string s = sb.ToString(0, len);
            sb.Remove(0, len);
            return s;
        }

        protected virtual bool ProcessOutputLine(string ln)
        {
            if (_interp != null)
                return _interp.ProcessOutputLine(ln);
            NotifyInfoString(this, ln + "\n");
            return false;
        }

        protected virtual bool ProcessErrorLine(string ln)
        {
            if (_interp != null)
                return _interp.ProcessErrorLine(ln);
            NotifyErrorString(this, ln + "\n");
            return false;
        }

        /// <summary>
        /// Takes what the other side printed: each complete line, without its line end, goes to
        /// ProcessOutputLine or ProcessErrorLine before Expect sees the text after it; output that
        /// ends with the interpreter's prompt, which has no newline, goes to ProcessOutputLine too.
        /// </summary>
        protected void Receive(string text, bool error)
        {
            StringBuilder buf = error ? _error : _output;
            string prompt = null;
            lock (_locker)
            {
                buf.Append(text);
                string lines = Take(buf, buf.ToString().LastIndexOf('\n') + 1);
                if (lines.Length > 0)
                {
                    foreach (string line in lines.Substring(0, lines.Length - 1).Split('\n'))
                    {
                        string ln = line.EndsWith("\r") ? line.Substring(0, line.Length - 1) : line;
                        if (error)
                            ProcessErrorLine(ln);
                        else
                            ProcessOutputLine(ln);
                    }
                }
                if (!error && _interp != null && buf.ToString().EndsWith(_interp.Prompt))
                    prompt = Take(buf, buf.Length);
                Monitor.PulseAll(_locker);
            }
            if (prompt != null)
            {
                // The error stream is read on a thread of its own: give it the moment it needs to
                // hand on what the program wrote there before its prompt.
                Thread.Sleep(50);
                ProcessOutputLine(prompt);
            }
        }

        public void NotifyInfoString(object sender, string s)
        {
            if (!String.IsNullOrEmpty(s) && OnInfoString != null)
                OnInfoString(sender, s);
        }

        public void NotifyErrorString(object sender, string s)
        {
            if (!String.IsNullOrEmpty(s) && OnErrorString != null)
                OnErrorString(sender, s);
        }
    }
}
