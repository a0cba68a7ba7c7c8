/*
 * Drives a Windows cmd shell over a connection and keeps one current command. A new command is
 * handed to the current one while that is still executing; otherwise it becomes the new current
 * command.
 */
namespace CommandParser.Interp.Cmd
{
    using System;
    using CommandState = CommandParser.Interp.Command.CommandState;

    public class CmdShell: Interp
	{
		public CmdShell(Conn.Connection conn): base(conn, "VisualEmbedLinuxTools>")
        {
            // A fresh GUID in braces gives each shell a prompt string that is unlikely to appear
            // in program output.
            _prompt = "{" + Guid.NewGuid() + "}";
        }
		public override bool Initialize()
        {
            _conn.NotifyInfoString(this, "prompt " + _prompt + "\n");
            Command cmd = ExecuteCommand("prompt " + _prompt);
			// Initialize succeeds only if the prompt command finishes within the WaitFinish limit.
			return cmd.WaitFinish(5000000);
		}
        public override Command ExecuteCommand(string cmd)
        {
            // Both buffers are drained first so that leftover text is not read as output of the
            // new command.
            _conn.ReadErrorBuffer();
            _conn.ReadOutputBuffer();

            cmd = cmd.Trim();

            if (_command != null &&
               _command.State == CommandState.csExecute)
            {
                return _command.ExecuteCommand(cmd);
            }
            else
            {
                _command = new CmdCommand(this, cmd);
                _command.Execute();
                return _command;
            }
        }
    }
}
