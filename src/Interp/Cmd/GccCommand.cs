/*
 * Runs gcc in the cmd shell and rewrites its 'file:line:col:' diagnostics into 'file(line): error
 * C2004:' or 'file(line): note N2005:' form. The column is dropped. Paths are left as printed, and
 * any other line passes through unchanged.
 */
namespace CommandParser.Interp.Cmd
{
    using System.Text.RegularExpressions;

    public class GccCommand : CmdCommand
    {
        public GccCommand(Interp inter, string cmd): base(inter, cmd)
        {
        }

        public override bool Execute()
        {
            _state = CommandState.csExecute;
            _event.Reset();
            Interpreter.Connection.SendString(_command + "\n");
            return true;
        }

		public override bool ParseOutputLine(string s)
        {			
            if (s != _command)
				Interpreter.Connection.NotifyInfoString(this, Translate(s) + "\n");
			return true;
        }
			
        public override bool ParseErrorLine(string s)
        {
            _success = false;
            Interpreter.Connection.NotifyErrorString(this, Translate(s) + "\n");
            return true;
        }
        private string Translate(string ln)
		{
			if (string.IsNullOrEmpty(ln)) return ln;
			// The greedy '.*' also lets 'fatal error:' and other text before ' error:' match, and
			// it runs to the last ' error:' on the line. For example, 'a.c:3:5: fatal error: x.h'
			// gives 'a.c(3): error C2004:  x.h'.
			Regex r = new Regex(":[0-9]+:[0-9]+:.* error:");

			Match m = r.Match(ln);
			if (m.Success)
            {
				string path = ln.Substring(0, m.Index);
				string sub = m.Value.Substring(1);
				int k = sub.IndexOf(":"); 
				string lineNo = sub.Substring(0, k);
				return path + "(" + lineNo + "): error C2004: " + ln.Substring(m.Index + m.Value.Length);
			}
			// A note matches only when ' note:' directly follows the column.
			r = new Regex(":[0-9]+:[0-9]+: note:");

			m = r.Match(ln);
			if (m.Success)
			{
				string path = ln.Substring(0, m.Index);
				string sub = m.Value.Substring(1);
				int k = sub.IndexOf(":"); 
				string lineNo = sub.Substring(0, k);
				return path + "(" + lineNo + "): note N2005: " + ln.Substring(m.Index + m.Value.Length);
			}
            else
            {
                return ln;
			}               
		}
     
	}
}
