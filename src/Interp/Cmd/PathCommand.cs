/*
 * Prepends a directory to PATH in the cmd shell by sending 'PATH=dir;%PATH%', using the inherited
 * Execute. Output and errors are forwarded unchanged.
 */
using CommandParser.Conn;
namespace CommandParser.Interp.Cmd
{
    public class PathCommand: CmdCommand
	{
         string _dir;
        public PathCommand(Interp inter, string dir): base(inter)
        {
			_dir = dir;
			_command = "PATH=" + dir + ";%PATH%";
		}
		/// <summary>
		/// This returns the directory as it was passed in, without the 'PATH=' wrapper.
		/// </summary>
		public string Path
        {
            get { return _dir; }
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
            return ln;
        }
    }
}
