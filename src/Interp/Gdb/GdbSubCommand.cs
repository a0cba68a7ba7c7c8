/*
 * Provides the base class for GDB/MI commands and the commands built on it. GdbSubCommand.Execute
 * sends the command text, echoes it as '[info]' and resets the wait event. Each subclass's
 * ParseOutputLine then appends gdb's lines to _message and usually keeps the ^done record, and for
 * some also the ^error record, as Obj. Finish marks the command done, sets the event and reports
 * the collected text. ShellLsCommand and InfoSharedLibraryCommand read plain text lines instead,
 * to get a file time and an address range.
 */
namespace CommandParser.Interp.Gdb
{
    using System;

    public class GdbSubCommand : Command
    {
        /// <summary>
        /// This grows by one line per parsed output line and is reported in full by Finish.
        /// </summary>
        protected string _message = "";
        /// <summary>
        /// Subclasses that read an error message, such as BreakInsertCommand, set this. Otherwise
        /// it stays empty.
        /// </summary>
        protected string _errorMsg = "";
        public GdbSubCommand(Interp inter) : base(inter)
        {
        }
        public override bool Execute()
        {
            _state = CommandState.csExecute;
            // The event is reset before sending, so a waiter blocks until Finish sets it.
            _event.Reset();
            Interpreter.Connection.SendString(_command + "\n");
            Interpreter.Connection.NotifyInfoString(this, "[info]" + _command + "\n");
            return true;
        }

        public string Message
        {
            get { return _message; }
        }

        public string ErrorMsg
        {
            get { return _errorMsg; }
        }

        public override void Finish()
        {
            // State is set before the event, so a waiter woken by Set sees csFinish. _message
            // already ends each line with a newline, so none is added here.
            _state = CommandState.csFinish;
            _event.Set();
            Interpreter.Connection.NotifyInfoString(this, "[info]" + _message);
        }
    }
	
	public class DataEvaluateExpressionCommand : GdbSubCommand
	{
        public GdbObject Obj = null;
        public DataEvaluateExpressionCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }
	
        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();			    
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // Both outcomes are kept, with the last one winning. Callers tell success from failure
            // by Obj.ObjectType, because _success is not changed on ^error.
            if (obj.ObjectType == "^done" || obj.ObjectType == "^error")
            {
                Obj = obj;
            }
            return true;
        }
	}

    public class DataDisassembleCommand : GdbSubCommand
    {
        public GdbObject Obj = null;
        public DataDisassembleCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // This uses the same handling as DataEvaluateExpressionCommand: the last ^done or
            // ^error record is kept.
            if (obj.ObjectType == "^done" || obj.ObjectType == "^error")
            {
                Obj = obj;
            }
            return true;
        }
    }
	
	public class ExecFinishCommand : GdbSubCommand
	{
		public GdbObject Obj;
        /// <summary>
        /// This field hides the inherited ErrorMsg property. Code holding an ExecFinishCommand
        /// reference reads this field, which comes from the ^error record's 'msg'. The base
        /// property keeps returning _errorMsg, which this class never sets.
        /// </summary>
        public string ErrorMsg;

		public ExecFinishCommand(Interp inter, string cmd) : base(inter)
        {
            _command = cmd;
        }
	
        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            if (obj.ObjectType == "^done")
            {
				Obj = obj;
			}
            else if (obj.ObjectType == "^error")
            {
				Obj = obj;
				ErrorMsg = obj.Props["msg"];
			}
            return true;
        }
	}
	public class SetCommand : GdbSubCommand
	{
		public GdbObject Obj;
        public SetCommand(Interp inter, string cmd) : base(inter)
        {
            _command = cmd;
        }
	
        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // Only ^done is kept. An ^error reply leaves Obj null and _success unchanged, so a
            // null Obj is the only sign of failure.
            if (obj.ObjectType == "^done")
            {
				Obj = obj;
			}
            return true;
        }
	}	
    public class BreakDeleteCommand : GdbSubCommand
    {
        public GdbObject Obj = null;
        public BreakDeleteCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // As in SetCommand, a null Obj after the reply means no ^done record arrived.
            if (obj.ObjectType == "^done")
            {
                Obj = obj;
            }
            return true;
        }
   }
    public class ExecContinueCommand : GdbSubCommand
    {
        public GdbObject Obj = null;
        public ExecContinueCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // Only a ^done record is kept. Every other record type is only added to _message.
            if (obj.ObjectType == "^done")
            {
                Obj = obj;
            }
            return true;
        }
    }
    public class ShellLsCommand : GdbSubCommand
    {
        string _fname;
        public ulong FileTime = 0;
        public ShellLsCommand(Interp inter, string fname)
            : base(inter)
        {
            _fname = fname;
            // Single quotes keep the shell from interpreting the name, and each embedded quote is
            // closed, escaped and reopened. For example, a'b becomes 'a'\''b'.
            _command = "shell ls -l --full-time '" + fname.Replace("'", "'\\''") + "'";
        }
        public override bool ParseOutputLine(string line)
        {
            _message = _message + line + "\n";
            line = line.Trim();
            // Lines shorter than three characters cannot be a listing and are skipped.
            if (line.Length < 3) return true;

            // The echoed command also contains the file name, so it is excluded first. Any line
            // without the name is not this file's listing.
            if (line.IndexOf(_command)!= -1 ||
                line.IndexOf(_fname)== -1)
                return true;

            // Fields 5 and 6 of the space-split line are read as the date and time in the
            // --full-time layout. A failed parse leaves FileTime as it was.
            string[] s = line.Split(' ');
            DateTime time;
            if (DateTime.TryParse(s[5] + " " + s[6], out time))
                FileTime = (ulong)time.ToFileTime();
            return true;
        }
    }
    public class QuitCommand : GdbSubCommand
    {
        public GdbObject Obj = null;
        public QuitCommand(Interp inter)
            : base(inter)
        {
            _command = "quit";
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // The command finishes itself when gdb reports that the thread group exited, not on a
            // ^done reply.
            if (obj.ObjectType == "=thread-group-exited")
            {
                Obj = obj;
                this.Finish();
            }
            return true;
        }
    }
    public class ExecStepCommand : GdbSubCommand
    {
        public GdbObject Obj = null;
        public ExecStepCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // As in ExecContinueCommand, only ^done is kept.
            if (obj.ObjectType == "^done")
            {
                Obj = obj;
            }
            return true;
        }
    }
    public class ExecNextCommand : GdbSubCommand
    {
        public GdbObject Obj = null;
        public ExecNextCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // As with stepping, only ^done is kept.
            if (obj.ObjectType == "^done")
            {
                Obj = obj;
            }
            return true;
        }
    }
    public class StackListVariablesCommand : GdbSubCommand
    {
        public GdbObject Obj = null;
        public StackListVariablesCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // Unlike the exec commands, an ^error reply here also clears _success, while Obj stays
            // null.
            if (obj.ObjectType == "^done")
            {
                Obj = obj;
            }
            else if(obj.ObjectType == "^error")
            {
                _success = false;
            }
            return true;
        }
    }
    public class StackInfoFrameCommand : GdbSubCommand
    {
        public GdbObject Obj = null;
        public StackInfoFrameCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // This uses the same ^done and ^error split as StackListVariablesCommand.
            if (obj.ObjectType == "^done")
            {
                Obj = obj;
            }
            else if(obj.ObjectType == "^error")
            {
                _success = false;
            }
            return true;
        }
    }
    public class VarListChildrenCommand : GdbSubCommand
    {
        public GdbObject Obj = null;
        public VarListChildrenCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // The ^done record is kept, and an ^error reply fails the command.
            if (obj.ObjectType == "^done")
            {
                Obj = obj;
            }
            else if(obj.ObjectType == "^error")
            {
                _success = false;
            }
            return true;
        }
    }
    public class VarCreateCommand : GdbSubCommand
    {
        public GdbObject Obj = null;
        public VarCreateCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // The ^done record is kept, and an ^error reply fails the command.
            if (obj.ObjectType == "^done")
            {
                Obj = obj;
            }
            else if(obj.ObjectType == "^error")
            {
                _success = false;
            }
            return true;
        }
    }
    public class StackListFramesCommand : GdbSubCommand
    {
        public GdbObject Obj = null;
        public StackListFramesCommand(Interp inter)
            : base(inter)
        {
            // The command text is fixed, so the constructor takes no arguments.
            _command = "-stack-list-frames";
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            if (obj.ObjectType == "^done")
            {
                Obj = obj;
            }
            return true;
        }
    }
    public class ThreadSelectCommand : GdbSubCommand
    {
        /// <summary>
        /// Unlike the other Obj fields this one is private, so callers see only _success and
        /// Message.
        /// </summary>
        GdbObject Obj = null;
        public ThreadSelectCommand(Interp inter, int id)
            : base(inter)
        {
            // For example, id 3 gives '-thread-select 3'.
            _command = "-thread-select " + id.ToString();
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            if (obj.ObjectType == "^done")
            { Obj = obj;}
            else if (obj.ObjectType == "^error")
            {
                _success = false;
            }

            return true;
        }
    }
    public class InfoSharedLibraryCommand: GdbSubCommand
    {
        public ulong StartAddr = 0;
        public ulong EndAddr = 0;
        public InfoSharedLibraryCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }
        public override bool ParseOutputLine(string line)
        {
            _message = _message + line + "\n";
            line = line.Trim();
            // Dropping the first two characters and the last one strips a GDB/MI console record
            // down to its quoted text. For example, ~"0x1000 0x2000 Yes /lib/a.so" leaves '0x1000
            // 0x2000 Yes /lib/a.so'.
            if (line.Length < 3) return true;
            string s = line.Substring(2, line.Length - 3);
            if (s.Substring(0, 2) == "0x")
            {
                s = s.Trim();
                // The first space-separated token is the start address and the next one is the end
                // address, so the example gives 0x1000 and 0x2000.
                int k = s.IndexOf(" ");
                string v = s.Substring(0, k);
                StartAddr = Command.HexStringToUlong(v);
                s = s.Substring(k).Trim();
                k = s.IndexOf(" ");
                v = s.Substring(0, k);
                // Each matching row overwrites both addresses, so the last library row listed is
                // the one kept.
                EndAddr = Command.HexStringToUlong(v);
            }
            return true;
        }
    }
}
