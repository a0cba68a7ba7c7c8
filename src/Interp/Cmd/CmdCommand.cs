/*
 * Serves as the base for commands sent to a Windows cmd shell. Execute writes the command text and
 * resets the wait event. Output lines other than the echoed command are forwarded as info. Any
 * error line fails the command and is forwarded as an error.
 */
namespace CommandParser.Interp.Cmd
{
    public class CmdCommand : Command
    {
        public CmdCommand(Interp inter)
            : base(inter)
        {
        }

        public CmdCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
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
                Interpreter.Connection.NotifyInfoString(this, s + "\n");
            return true;
        }

        public override bool ParseErrorLine(string s)
        {
            _success = false;
            Interpreter.Connection.NotifyErrorString(this, s + "\n");
            return true;
        }
    }
}
