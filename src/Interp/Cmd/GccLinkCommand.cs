/*
 * Runs the gcc link step in the cmd shell. Linker lines of the form 'file:line: message' become
 * 'file(line): error C2007: message', with the slashes in the path turned to backslashes.
 */
namespace CommandParser.Interp.Cmd
{
    using System.Text.RegularExpressions;

    public class GccLinkCommand : CmdCommand
    {
         public GccLinkCommand(Interp inter, string cmd): base(inter, cmd)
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
			string result = ln;
			if (string.IsNullOrEmpty(ln)) return result;
            // Lines already tagged ': error:' are returned unchanged.
            if (ln.IndexOf(": error:") != -1) return result;

			// The first ':digits:' splits the path from the line number. For example, 'src/a.c:12:
			// undefined reference' becomes 'src\a.c(12): error C2007:  undefined reference'. Lines
			// without it pass through.
			Regex r = new Regex(":[0-9]+:");

			Match m = r.Match(ln);
			if (m.Success)
			{
				string path = ln.Substring(0, m.Index);
				path = path.Replace("/", "\\");
				string sub = m.Value.Substring(1);
				int k = sub.IndexOf(":"); 
				string lineNo = sub.Substring(0, k);
				result = path + "(" + lineNo + "): error C2007: " + ln.Substring(m.Index + m.Value.Length);
			}
			return result;
		}    
	}
}
