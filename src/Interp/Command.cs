using System;
using System.Threading;

namespace CommandParser.Interp
{
    /// <summary>
    /// Base of every command: the text it sends, its state, and an event that is set when the
    /// interpreter sees the command finish.
    /// </summary>
    public class Command
    {
        public enum CommandState
        {
            csReady,
            csExecute,
            csFinish
        }

        protected string _command;
        protected CommandState _state = CommandState.csReady;
        protected ManualResetEvent _event = new ManualResetEvent(false);
        protected bool _success = true;

        Interp _interp;

        public Command(Interp inter)
        {
            _interp = inter;
        }

        public Interp Interpreter
        {
            get { return _interp; }
        }

        public CommandState State
        {
            get { return _state; }
        }

        public bool Success
        {
            get { return _success; }
        }

        public virtual bool Execute()
        {
            _state = CommandState.csExecute;
            _event.Reset();
            Interpreter.Connection.SendString(_command + "\n");
            return true;
        }

        /// <summary>
        /// Called by the interpreter when its prompt comes back.
        /// </summary>
        public virtual void Finish()
        {
            _state = CommandState.csFinish;
            _event.Set();
        }

        public virtual bool ParseOutputLine(string s)
        {
            return true;
        }

        public virtual bool ParseErrorLine(string s)
        {
            return true;
        }

        public virtual bool WaitFinish(int ms)
        {
            return _event.WaitOne(ms);
        }

        /// <summary>
        /// A line given while this command still runs is input for it.
        /// </summary>
        public virtual Command ExecuteCommand(string cmd)
        {
            Interpreter.Connection.SendString(cmd + "\n");
            return this;
        }

        public virtual Command ExecuteCommand(Command cmd)
        {
            return ExecuteCommand(cmd._command);
        }

        /// <summary>
        /// "0x7ffff7fc5090" or "7ffff7fc5090" to its value.
        /// </summary>
        public static ulong HexStringToUlong(string s)
        {
            return Convert.ToUInt64(s, 16);
        }
    }
}
