/*
 * Changes the working directory in a Windows cmd shell, switching drives first when the target
 * starts with a drive letter. For such a target the command runs in two rounds. Execute first
 * sends just the drive, such as 'D:'. Finish then swaps in 'cd D:\dir' and executes again, and
 * only the second Finish signals completion.
 */
using CommandParser.Conn;
namespace CommandParser.Interp.Cmd
{
    public class CdCommand : CmdCommand
    {
        string _dir;
        string _drive;
        public CdCommand(Interp inter, string dir)
            : base(inter)
        {
            _dir = dir;
            // The 'Length > 2' test excludes a bare 'D:', which is sent as plain 'cd D:' rather
            // than as a drive switch.
            if (dir.Length > 2 && dir[1] == ':')
            {
                _drive = dir.Substring(0, 2);
                _command = _drive;
            }
            else
            {
                _command = "cd " + dir;
            }
        }
        public override bool Execute()
        {
            _state = CommandState.csExecute;
            _event.Reset();
            Interpreter.Connection.SendString(_command + "\n");
            return true;
        }

        public override void Finish()
        {
            if (string.IsNullOrEmpty(_drive))
            {
                _state = CommandState.csFinish;
                _event.Set();
            }
            else
            {
                // Clearing _drive makes the next Finish take the completing branch.
                _drive = "";
                _command = "cd " + _dir;
                Execute();
            }
        }


        public override bool ParseOutputLine(string s)
        {
            // This skips the echoed command line.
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
