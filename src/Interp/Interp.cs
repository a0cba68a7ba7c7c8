using CommandParser.Conn;

namespace CommandParser.Interp
{
    /// <summary>
    /// Base of the shells: runs one command at a time over a connection and finishes it when the
    /// shell's prompt comes back.
    /// </summary>
    public abstract class Interp
    {
        protected Connection _conn;
        protected string _prompt;
        protected Command _command;

        /// <summary>
        /// The running command once a line other than a bare prompt has reached it.
        /// </summary>
        Command _lineSeen;

        public Interp(Connection conn, string prompt)
        {
            _conn = conn;
            _prompt = prompt;
        }

        public Connection Connection
        {
            get { return _conn; }
        }

        public string Prompt
        {
            get { return _prompt; }
        }

        public abstract bool Initialize();

        public abstract Command ExecuteCommand(string cmd);

        /// <summary>
        /// Runs a command that the caller built: a running command gets it, else it becomes the
        /// current command.
        /// </summary>
        public virtual Command ExecuteCommand(Command cmd)
        {
            if (_command != null && _command.State == Command.CommandState.csExecute)
                return _command.ExecuteCommand(cmd);
            _command = cmd;
            cmd.Execute();
            return cmd;
        }

        public virtual bool ProcessOutputLine(string ln)
        {
            Command cmd = _command;
            if (cmd == null || cmd.State != Command.CommandState.csExecute)
                return false;
            if (ln.EndsWith(_prompt))
            {
                // The first line is the echo of the command, which may end with the prompt that it
                // sets; a bare prompt before it was left by an earlier line.
                if (_lineSeen == cmd)
                {
                    cmd.Finish();
                    return true;
                }
                if (ln == _prompt)
                    return true;
            }
            _lineSeen = cmd;
            return cmd.ParseOutputLine(ln);
        }

        public virtual bool ProcessErrorLine(string ln)
        {
            Command cmd = _command;
            if (cmd == null || cmd.State != Command.CommandState.csExecute)
                return false;
            return cmd.ParseErrorLine(ln);
        }
    }
}
