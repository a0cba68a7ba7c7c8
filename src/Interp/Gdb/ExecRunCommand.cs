/*
 * Defines GDB/MI commands that read the records gdb prints after a command and keep the parsed
 * values in public fields. ExecRunCommand collects the thread group, process id, thread ids and
 * stop record as they arrive. BreakInsertCommand copies the breakpoint's fields from a ^done
 * reply, or keeps the message of an ^error reply. Each output line is trimmed, appended to
 * _message and parsed into a GdbObject, whose ObjectType and Props decide what is stored.
 */
namespace CommandParser.Interp.Gdb
{
    using System;
    using System.Collections.Generic;
    using Conn;

    public class ExecRunCommand : GdbSubCommand
    {
        public string GroupId = "";
        public int Pid = -1;
        public List<int> ThreadId = new List<int>();
        public GdbObject StopObject = null;

        public ExecRunCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // Several records arrive for one run. Each branch updates only its own fields, so
            // values build up across lines.
            if (obj.ObjectType == "=thread-group-started")
            {
                // An out argument is always written, so a record lacking 'id' still overwrites the
                // initial empty GroupId. Likewise, an unparsable pid sets Pid to 0 rather than -1,
                // because int.TryParse writes 0 on failure.
                obj.Props.TryGetValue("id", out GroupId);
                string pidStr;
                if (obj.Props.TryGetValue("pid", out pidStr))
                    int.TryParse(pidStr, out Pid);
            }
            else if (obj.ObjectType == "=thread-created")
            {
                string tidStr;
                if (obj.Props.TryGetValue("id", out tidStr))
                {
                    int tid = -1;
                    if (int.TryParse(tidStr, out tid))
                    {
                        // Each created thread is appended, so ids keep their arrival order.
                        // Duplicates are not filtered.
                        ThreadId.Add(tid);
                    }
                }
            }
            else if (obj.ObjectType == "*stopped")
            {
                // A stop record without a reason is stored as a received signal, so readers of
                // StopObject can always find the 'reason' key.
                if (!obj.Props.ContainsKey("reason"))
                    obj.Props["reason"] = "signal-received";
                this.StopObject = obj;
            }
            return true;
        }
    }
    public class BreakInsertCommand : GdbSubCommand
    {
        private GdbObject _object;
        public int Number = -1;
        public string Type = "";
        public string Disp = "";
        public ulong Addr = 0;
        public bool Enabled = true;
        public string Func = "";
        public string File = "";
        public string Fullname = "";
        public int Line = -1;
        public int Times = 0;
        public string OriginalLocation = "";
        public string Pending = "";

        public BreakInsertCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }
        public GdbObject Obj
        {
            get { return _object; }
        }

        public override bool ParseOutputLine(string s)
        {
            s = s.Trim();
            _message = _message + s + "\n";
            GdbObject obj = new GdbObject(s);
            // An error reply fails the command and keeps its 'msg'. Returning here leaves every
            // breakpoint field at its default.
            if (obj.ObjectType == "^error")
            {
                _success = false;
                _errorMsg = obj.Props["msg"];
                _object = obj;
                return true;
            }
            // Only a ^done reply with a 'bkpt' child fills the fields. Other records are only
            // added to _message.
            if (obj.ObjectType == "^done" && obj.ChildMap.ContainsKey("bkpt"))
            {
                _object = obj;
                GdbObject bkpt = obj.ChildMap["bkpt"];
                string numberStr;
                // As with the run fields, a missing key still overwrites a string field through
                // the out argument, and a failed int parse leaves 0.
                if (bkpt.Props.TryGetValue("number", out numberStr))
                    int.TryParse(numberStr, out Number);
                bkpt.Props.TryGetValue("type", out Type);
                bkpt.Props.TryGetValue("disp", out Disp);
                string enabled;
                if (bkpt.Props.TryGetValue("enabled", out enabled))
                {
                    // Any value other than 'y' counts as disabled.
                    if (enabled == "y")
                        Enabled = true;
                    else
                        Enabled = false;
                }
                string addrStr;
                if (bkpt.Props.TryGetValue("addr", out addrStr))
                {
                    // A pending breakpoint has no address yet, so Addr stays 0.
                    if (addrStr == "<PENDING>")
                        Addr = 0;
                    else
                        Addr = Command.HexStringToUlong(addrStr);

                }
                bkpt.Props.TryGetValue("func", out Func);
                bkpt.Props.TryGetValue("file", out File);
                bkpt.Props.TryGetValue("fullname", out Fullname);
                bkpt.Props.TryGetValue("pending", out Pending);
                bkpt.Props.TryGetValue("original-location", out OriginalLocation);

                string lineStr;
                if (bkpt.Props.TryGetValue("line", out lineStr))
                    int.TryParse(lineStr, out Line);
                string timesStr;
                if (bkpt.Props.TryGetValue("times", out timesStr))
                    int.TryParse(timesStr, out Times);

            }
            return true;
        }

        public override bool ParseErrorLine(string s)
        {
            // Unlike output parsing, an error line sets the event at once, which releases any
            // waiter before Finish runs.
            _success = false;
            Interpreter.Connection.NotifyErrorString(this, s + "\n");
            _event.Set();
            return true;
        }
    }

    public class GdbLibraryInfo
    {
        public string Id;
        public string TargetName;
        public string HostName;
        public bool SymbolsLoaded;
        public string ThreadGroup;
    }
}
