/*
 * Runs a gcc command line through the interpreter's connection and rewrites gcc diagnostics into
 * the 'path(line): error C2004:' or 'warning W2004:' form. It also maps the Linux source paths
 * back to Windows paths. Execute sends the command. Output lines then go to ParseOutputLine and
 * error lines to ParseErrorLine, and both pass the text through Translate before notifying it.
 * Translate clears _success for errors, so an error that arrives as an output line still marks the
 * command failed.
 */
namespace CommandParser.Interp.Bash
{   
	using System.Text.RegularExpressions;
    using Conn;
    public class GccCommand : BashCommand
    {
		/// <summary>
		/// ToWinPath rewrites only when both paths are non-empty. If either is unset, paths pass
		/// through exactly as gcc printed them.
		/// </summary>
		private string _wpath = null;   // windows path
		private string _lpath = null;   // linux path
		
        public GccCommand(Interp inter, string cmd, string wpath, string lpath) : base(inter, cmd)
        {
			_wpath = wpath;
            _lpath = lpath;
		}

        public override bool Execute()
        {
            // The command is marked running and its wait event is reset before sending, so a
            // waiter blocks until the command is finished. The trailing newline submits the line
            // to the shell.
            _state = CommandState.csExecute;
            _event.Reset();
            Interpreter.Connection.SendString(_command + "\n");
            return true;
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Replace(" \r", ""); // remove invisible character
            // A line equal to the command itself after trimming is the shell's echo, so it is not
            // reported.
            if (s.Trim() != _command.Trim())
                Interpreter.Connection.NotifyInfoString(this, Translate(s) + "\n");
            return true;
        }

        public override bool ParseErrorLine(string s)
        {
            // Any line on the error channel fails the command, whatever Translate makes of it, so
            // warnings that arrive here also clear _success.
            _success = false;
            Interpreter.Connection.NotifyErrorString(this, Translate(s) + "\n");
            return true;
        }
        private string Translate(string ln)
        {
            if (string.IsNullOrEmpty(ln)) return ln;
            if (ln.IndexOf("gcc: no input files") != -1)
            {
                return ln + ", 请检查‘主机共享目录’的配置";
            }
            // Patterns are tried from most to least specific. The column form must come before the
            // bare form. Neither form matches 'fatal error:', because 'error' must follow the
            // colon and space directly, so fatal errors fall through to their own branch.
            Regex r = new Regex(":[0-9]+:[0-9]+: [eE]rror:");
            Match m = r.Match(ln);
            if (m.Success)
            {
                // Everything before the match is the file name. For example, '/src/a.c:12:5:
                // error: x' gives the path '/src/a.c'.
                string path = ln.Substring(0, m.Index);
                path = ToWinPath(path);
                // For example, m.Value ":12:5: error:" gives sub "12:5: error:" and lineNo "12".
                // The column is dropped.
                string sub = m.Value.Substring(1);
                int k = sub.IndexOf(":"); 
                string lineNo = sub.Substring(0, k);
                _success = false;
                // The message keeps the text after the matched tag, including its leading space.
                return path + "(" + lineNo + "): error C2004: " + ln.Substring(m.Index + m.Value.Length);
            }
            r = new Regex(":[0-9]+: [eE]rror:");
            m = r.Match(ln);
            if (m.Success)
            {
                string path = ln.Substring(0, m.Index);
                path = ToWinPath(path);
                string sub = m.Value.Substring(1);
                int k = sub.IndexOf(":");
                string lineNo = sub.Substring(0, k);
                _success = false;
                return path + "(" + lineNo + "): error C2004: " + ln.Substring(m.Index + m.Value.Length);
            }
			// gcc warning translation, with or without the column, which is dropped
			r = new Regex(":[0-9]+(:[0-9]+)?: warning:");
            m = r.Match(ln);
            if (m.Success)
            {
				string path = ln.Substring(0, m.Index);
				path = ToWinPath(path);
				string sub = m.Value.Substring(1);
				int k = sub.IndexOf(":"); 
				string lineNo = sub.Substring(0, k);
				return path + "(" + lineNo + "): warning W2004: " + ln.Substring(m.Index + m.Value.Length);
			}
            // gcc fatal error translation, with or without the column, which is dropped
			r = new Regex(":[0-9]+(:[0-9]+)?: fatal error:");
            m = r.Match(ln);
            if (m.Success)
            {
				string path = ln.Substring(0, m.Index);
				path = ToWinPath(path);
				string sub = m.Value.Substring(1);
				int k = sub.IndexOf(":"); 
				string lineNo = sub.Substring(0, k);
				_success = false;
				return path + "(" + lineNo + "): error C2004: " + ln.Substring(m.Index + m.Value.Length);
			}
			// cc1 error translation
			r = new Regex("cc1: error: .*:");
            m = r.Match(ln);
            if (m.Success)
            {
				_success = false;
				return ln;
			}
			return ln;
        }
		/// <summary>
		/// Example: with _lpath '/mnt/share' and _wpath 'D:\share', '/mnt/share/a.c' becomes
		/// 'D:\share/a.c' and then 'D:\share\a.c'. Every other forward slash is turned as well.
		/// </summary>
		private string ToWinPath(string s)
        {
            if (!string.IsNullOrEmpty(_wpath) && !string.IsNullOrEmpty(_lpath))
                return s.Replace(_lpath, _wpath).Replace('/', '\\');
            return s;
        }
    }
}
