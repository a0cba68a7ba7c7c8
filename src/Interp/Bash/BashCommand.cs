namespace CommandParser.Interp.Bash
{
    /// <summary>
    /// Base for bash commands: sends one line and forwards its output as info, without the
    /// terminal's echo of the line.
    /// </summary>
    public class BashCommand : Command
    {
        public BashCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        public override bool ParseOutputLine(string s)
        {
            if (s.Trim() != _command.Trim())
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
