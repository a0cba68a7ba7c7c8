/*
 * Runs a Python interpreter session over a connection. PythonShell sets sys.ps1 to a new GUID in
 * braces as its prompt and sends each command as a PythonCommand, or passes the text to a command
 * that is still executing. PythonCommand sends its text with a newline appended and accepts output
 * and error lines without using them.
 */
using System;
using CommandParser.Conn;
using CommandParser.Interp.Bash;

namespace CommandParser.Interp.Python
{
    public class PythonCommand : Command
    {
        public PythonCommand(Interp inter)
            : base(inter)
        {

        }

        public PythonCommand(Interp inter, string cmd)
            :base(inter)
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

        /// <summary>
        /// Lines are accepted and discarded; returning true marks each one as handled.
        /// </summary>
        public override bool ParseOutputLine(string s)
        {
            return true;
            
        }

        public override bool ParseErrorLine(string s)
        {
            return true;
        }
    }

    public class PythonShell : Interp
    {
        public PythonShell(Connection conn)
            :base(conn, "VisualEmbedLinuxTools>")
        {
            _prompt = "{" + Guid.NewGuid() + "}";
        }

        public override bool Initialize()
        {
            var cmd = ExecuteCommand("import sys; sys.ps1=\"" + _prompt + "\"\r\n");

            return cmd.WaitFinish(5000000);
        }


        public override Command ExecuteCommand(string cmd)
        {
            // A command still in csExecute receives the text through its own ExecuteCommand, and
            // no new PythonCommand is created.
            if (_command != null && _command.State == Command.CommandState.csExecute)
            {
                return _command.ExecuteCommand(cmd);
            }
            else
            {
                _command = new PythonCommand(this, cmd);
                _command.Execute();
                return _command;
            }
        }
    }
}
