namespace CommandParser.Interp.Bash
{
    using System;
    using Conn;

    /// <summary>
    /// bash on the terminal of a putty connection: output and errors come merged, and the terminal
    /// echoes each command.
    /// </summary>
    public class BashShell : Interp
    {
        public BashShell(Connection conn) : base(conn, "VisualEmbedLinuxTools>")
        {
            _prompt = "{" + Guid.NewGuid() + "}";
        }

        /// <summary>
        /// PS1 spells the prompt's "{" as \173 so that the echo of this line is no prompt. A dumb
        /// terminal gets no colours or bracketed-paste codes, and the wide one no wrapped echoes.
        /// </summary>
        public override bool Initialize()
        {
            Command cmd = ExecuteCommand("PS1='\\173" + _prompt.Substring(1) + "'; export TERM=dumb; stty cols 4096");
            return cmd.WaitFinish(10000);
        }

        public override Command ExecuteCommand(string cmd)
        {
            // Drains leftover output so it is not attributed to the new command.
            _conn.ReadErrorBuffer();
            _conn.ReadOutputBuffer();

            if (_command != null && _command.State == Command.CommandState.csExecute)
                return _command.ExecuteCommand(cmd);
            _command = new BashCommand(this, cmd);
            _command.Execute();
            return _command;
        }
    }
}
