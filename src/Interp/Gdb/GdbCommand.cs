/*
 * Drives a gdb session whose output is parsed as GDB/MI records. GdbCommand sends its start text
 * and then receives every output line. A "(gdb)" prompt finishes the pending sub-command, or
 * reports a recorded stop through OnStopped, and marks gdb idle. Other lines go to the pending
 * sub-command, or GdbObject parses them to raise library, thread-exit and stop events.
 * ExecuteCommand sends later commands, and _locker keeps them in step with the line handler.
 * GdbObject turns one record into a type, props and nested children with a character state machine
 * over ParseStatus, and throws on any character its current state does not accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CommandParser.Interp.Bash;
using CommandParser.Conn;

namespace CommandParser.Interp.Gdb
{
    /// <summary>
    /// Starting lasts until the first "(gdb)" prompt. Each later prompt sets WaitCommand, and each
    /// command sent through ExecuteCommand sets Running.
    /// </summary>
    public enum GdbState
    {
        Starting,
        WaitCommand,
        Running,
    }

    /// <summary>
    /// https://sourceware.org/gdb/onlinedocs/gdb/GDB_002fMI-Output-Syntax.html
    /// </summary>
    public class GdbCommand : Command
    {
        /// <summary>
        /// Sub-command whose output currently owns incoming lines; null when text was sent raw or
        /// nothing is pending. Written under _locker by callers and by ParseOutputLine, which
        /// also reads it under _locker.
        /// </summary>
        private Command _gdbCommand = null;
        /// <summary>
        /// Written only under _locker, but read without it by State, by WaitFinish and by the
        /// Starting test in ParseOutputLine.
        /// </summary>
        GdbState _gdbState = GdbState.Starting;


        public GdbState State
        {
            get { return _gdbState; }
        }
        
        public Version GdbVersion;

        /// <summary>
        /// Set at every "(gdb)" prompt; WaitFinish waits on it for the first prompt and, once a
        /// command is sent, for the prompt that ends its reply.
        /// </summary>
        ManualResetEvent _waitEvent = new ManualResetEvent(false);

        /// <summary>
        /// Held while a sub-command is stored and started, while an output line is routed and while
        /// a prompt finishes the owner, so ownership cannot change while a line is being routed.
        /// </summary>
        object _locker = new object(); // 采用异步执行方式，需要加锁
        /// <summary>
        /// cmd is the start text, which Execute sends with a newline appended.
        /// </summary>
        public GdbCommand(Interp inter, string cmd)
            : base(inter)
        {
            _command = cmd;
        }

        /// <summary>
        /// Resets _event before sending, so WaitFinish cannot see a signal left by an earlier error
        /// line. Returns true as soon as the text is sent, without waiting for gdb.
        /// </summary>
        public override bool Execute()
        {
            _state = CommandState.csExecute;            
            _event.Reset(); 
            Interpreter.Connection.SendString(_command + "\n");
            return true;
        }

        /// <summary>
        /// Only one sub-command may own the output at a time. If the previous one is still
        /// executing after a 1 s wait, the previous command is returned and cmd is neither sent nor
        /// stored, so callers must check which object came back. The wait is outside _locker, so
        /// the reader can take it to finish the previous command.
        /// </summary>
        public override Command ExecuteCommand(Command cmd)
        {
            // The field is read once into a local outside _locker, so the null check and the wait
            // use the same object even if a prompt clears the field in the meantime.
            Command previous = _gdbCommand;
            if (previous != null && previous.State == CommandState.csExecute)
            {
                bool ret = previous.WaitFinish(1000);
                if (!ret)
                {
                    return previous;
                }
            }
            // Ownership is stored and _waitEvent is reset before cmd.Execute sends anything. The
            // reader handles lines under this same lock, so every reply line and the closing
            // prompt are matched to cmd and not to an earlier command.
            lock (_locker)
            {
                _gdbCommand = cmd;
                _gdbState = GdbState.Running;
                _waitEvent.Reset();
                cmd.Execute();
            }
            return cmd;
        }

        /// <summary>
        /// Sends text with no owner: reply lines are parsed by ParseLine and echoed as info. The
        /// object returned is this GdbCommand, whose WaitFinish then waits for the next prompt or
        /// for _event.
        /// </summary>
        public override Command ExecuteCommand(string cmd)
        {
            lock (_locker)
            {
                _gdbState = GdbState.Running;
                _waitEvent.Reset();
                _gdbCommand = null;
            }

            // The send comes after _locker is released; by then the state is Running and
            // _waitEvent is reset, so the prompt that ends the reply still sets the event.
            Interpreter.Connection.SendString(cmd + "\n");
            return this;
        }

        #region 输出信息解析
        /// <summary>
        /// Each line is trimmed first, so surrounding spaces do not stop a prompt from matching.
        /// Every path returns true, so the line counts as handled, though ParseLine can throw from
        /// GdbObject on a malformed record.
        /// </summary>
        public override bool ParseOutputLine(String s)
        {         
            s = s.Trim();
            if (s == "(gdb)")
            {
                lock (_locker)
                {
                    // For example, after ExecuteCommand(cmd) the reply lines went to cmd. This
                    // prompt calls cmd.Finish, drops ownership, sets WaitCommand and releases
                    // WaitFinish through _waitEvent.
                    if (_gdbCommand != null)
                    {
                        _gdbCommand.Finish();

                        _gdbCommand = null;
                        _gdbState = GdbState.WaitCommand;
                         _waitEvent.Set();
                    }
                    else if(_stopObject != null)
                    {
                        _gdbState = GdbState.WaitCommand;
                        _waitEvent.Set();
                        // OnStopped is raised once per stop, after the state becomes WaitCommand,
                        // and while _locker is held.
                        if (OnStopped != null)
                            OnStopped(this, _stopObject);
                        _stopObject = null;
                    }
                    else
                    {
                        // A prompt with nothing pending and no stop simply marks gdb idle; if the
                        // state was Starting, this ends it.
                        _gdbState = GdbState.WaitCommand;
                        _waitEvent.Set();                      
                    }
                }
                // Echoed after _locker is released on every branch, so the prompt reaches the info
                // stream like other lines.
                Interpreter.Connection.NotifyInfoString(this, s + "\n");
                return true;            
            }

            // While Starting, lines are neither echoed nor parsed as MI records. They are only
            // searched for the version banner and for shell errors showing that gdb did not start.
            if (_gdbState == GdbState.Starting)
            {
                //检查Gdb版本信息，放在命令行首解析
                Regex r = new Regex(@"GNU gdb \(GDB\) [0-9]+\.[0-9]+\.[0-9]+");
                // For example, "GNU gdb (GDB) 8.2.1" matches; Substring(13) yields " 8.2.1",
                // trimmed to "8.2.1". Only this banner form sets GdbVersion; else it stays null.
                Match m = r.Match(s);
                if (m.Success)
                {
                    GdbVersion = new Version(m.Value.Substring(13).Trim());
                }

                //错误消息：-bash: gdb: command not found
                if (s.Length > 6 && s.Substring(0, 6) == "-bash:")
                {
                    _success = false;
                }

                if (s.Length > 4 && s.Substring(0, 4) == "-sh:")
                {
                    _success = false;
                }
            }
            else
            {
                lock (_locker)
                {
                     // An owning sub-command gets the line alone and does its own reporting;
                     // otherwise the line is scanned for events and echoed as info.
                     if (_gdbCommand != null)
                        _gdbCommand.ParseOutputLine(s);
                    else
                    {
                        ParseLine(s);
                        Interpreter.Connection.NotifyInfoString(this, s + "\n");
                    }
                }
                
            }

            return true;
        }

        /// <summary>
        /// Raised while _locker is held: OnLibraryLoaded and OnThreadExited as their records are
        /// parsed, and OnStopped at the prompt after a stop.
        /// </summary>
        public event EventHandler<GdbLibraryInfo> OnLibraryLoaded;
        public event EventHandler<GdbObject> OnStopped;
        public event EventHandler<GdbObject> OnThreadExited;

        /// <summary>
        /// Latest "*stopped" record, kept only when no sub-command owns output. A second stop
        /// before the next prompt replaces the first, so only the last one is reported.
        /// </summary>
        GdbObject _stopObject;

        /// <summary>
        /// Builds a GdbObject from the line and dispatches on its ObjectType;
        /// "=breakpoint-modified" and every type not listed raise no event.
        /// </summary>
        void ParseLine(string s)
        {
            GdbObject gdbObject = new GdbObject(s);

            if (gdbObject.ObjectType == "=library-loaded")
            {
                // Each TryGetValue leaves its field null when the key is absent. SymbolsLoaded is
                // assigned only when its key exists, with "0" meaning false and any other text
                // true.
                GdbLibraryInfo li = new GdbLibraryInfo();
                gdbObject.Props.TryGetValue("id", out li.Id);
                gdbObject.Props.TryGetValue("target-name", out li.TargetName);
                gdbObject.Props.TryGetValue("host-name", out li.HostName);

                string symbolsLoaded;
                if (gdbObject.Props.TryGetValue("symbols-loaded", out symbolsLoaded))
                {
                    if (symbolsLoaded == "0")
                        li.SymbolsLoaded = false;
                    else
                        li.SymbolsLoaded = true;
                }
                gdbObject.Props.TryGetValue("thread-group", out li.ThreadGroup);

                if (OnLibraryLoaded != null)
                {
                    OnLibraryLoaded(this, li);
                }
            }
            else if (gdbObject.ObjectType == "=thread-exited")
            {
                if (OnThreadExited != null)
                {
                    OnThreadExited(this, gdbObject);
                }
            }
            else if (gdbObject.ObjectType == "=breakpoint-modified")
            {
                return;
            }
            else if (gdbObject.ObjectType == "*stopped")
            {
                _stopObject = gdbObject;
            }
        }


        #endregion

        #region 错误信息解析
        /// <summary>
        /// Any error line counts as failure: it is reported, and _event is set so that a WaitFinish
        /// waiting outside Starting returns true. Later WaitFinish calls then return false unless
        /// gdb is at a prompt.
        /// </summary>
        public override bool ParseErrorLine(String s)
        {
            _success = false;            
            Interpreter.Connection.NotifyErrorString(this, s + "\n");
            _event.Set();
            return true;
        }
        #endregion

        /// <summary>
        /// Check order matters: an idle session reports finished even after an error line; a failed
        /// start returns false without waiting; while Starting the wait is for the first prompt,
        /// otherwise for the next prompt or for _event, which Execute resets, ParseErrorLine sets
        /// and the shell's prompt sets once gdb has exited.
        /// </summary>
        public override bool WaitFinish(int ms)
        {
            if (_gdbState == GdbState.WaitCommand)
                return true;

            //exec-file不存在导致错误
            if (!_success)
                return false;

            if (_gdbState == GdbState.Starting)
            {
                return _waitEvent.WaitOne(ms);
            }

            // For example, WaitFinish(1000) right after ExecuteCommand returns true if the reply's
            // prompt or an error line arrives within 1 s, and false otherwise.
            return WaitHandle.WaitAny(new WaitHandle[] { _waitEvent, _event }, ms) != WaitHandle.WaitTimeout;
        }
    }


    /// <summary>
    ///  变量：~"Already connected to a remote target.  Disconnect.\n"
    ///  函数：exec-file-mismatch=[{original-file=\"/home/user/app\",full-name=\"/home/user/app\"}]
    /// </summary>
    public class GdbObject
    {       
        /// <summary>
        /// Parses one GDB/MI line in a single character pass into ObjectType, Value, Props and
        /// nested children. For example, *stopped,reason="exited",frame={func="main"} gives
        /// ObjectType "*stopped", Props["reason"] = "exited", and ChildMap["frame"] whose
        /// Props["func"] = "main".
        /// </summary>
        private string _objectType;
        /// <summary>
        /// Key most recently read at this level; a child map or list that closes later is filed in
        /// this node's ChildMap under it.
        /// </summary>
        private string _name;
        /// <summary>
        /// Holds the whole line for text that is not recognised, the unescaped text of a stream
        /// record, the last quoted value read at this level, or the text of a list string.
        /// </summary>
        private string _value;

        private string _sourceString;

        /// <summary>
        /// Quoted values by key; a key repeated at one level keeps its last value.
        /// </summary>
        private Dictionary<string, string> _props = new Dictionary<string, string>();

        private Dictionary<string, GdbObject> _childMap = new Dictionary<string, GdbObject>();
        /// <summary>
        /// Items of a list in order: each quoted string as a node with only Value set, and each map
        /// as its own node.
        /// </summary>
        private List<GdbObject> _childList = new List<GdbObject>();

        /// <summary>
        /// Null for the root; a closing '}' or ']' climbs through it.
        /// </summary>
        private GdbObject _parent = null;


        public string ObjectType { get { return _objectType; } }
        public string Value { get { return _value; } }
        public string SourceString { get { return _sourceString; } }
        public Dictionary<string, string> Props { get { return _props; } }
        public Dictionary<string, GdbObject> ChildMap { get { return _childMap; } }
        public List<GdbObject> ChildList { get { return _childList; } }
        public GdbObject Parent { get { return _parent; } }


        /// <summary>
        /// Child nodes keep no source string; only the public constructor parses.
        /// </summary>
        private GdbObject(GdbObject parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Throws Exception("error status") at the first character the current state does not
        /// accept. A line that ends inside a value keeps only what was stored so far.
        /// </summary>
        public GdbObject(string s)
        {
            _sourceString = s;
            ParseStatus status = ParseStatus.Free;
            // Each token (type, name or value) is collected here, and none is longer than the line.
            char[] token = new char[s.Length + 1];
            int tokenLen = 0;
            char[] cs = s.ToArray();
            int len = s.Length;

            // Receives names and values; moves down when '{' or '[' opens a child and back up when
            // '}' or ']' closes one.
            GdbObject curNode = this;
            for (int i = 0; i < len; i++)
            {
                switch (status)
                {
                    // Leading spaces are skipped. Any other first character not listed makes the
                    // whole line the Value and leaves ObjectType null, so "hello" gives Value
                    // "hello".
                    case ParseStatus.Free:
                        {
                            char c = cs[i];
                            switch (c)
                            {
                                case '^':
                                case '*':
                                case '=':
                                    token[0] = c;
                                    tokenLen = 1;
                                    status = ParseStatus.ParseObjType;
                                    break;
                                case '\u0098': //7.7 The GDB/MI Result Record
                                    token[0] = '^';
                                    tokenLen = 1;
                                    status = ParseStatus.ParseObjType;
                                    break;
                                case 'é': //not ascii
                                case '¨': //not ascii
                                    break;
                                case '~':
                                    token[0] = c;
                                    tokenLen = 1;
                                    status = ParseStatus.ParseMessage;
                                    break;
                                // From here only the text "(gdb)" is accepted, one state per
                                // character, and anything after its ')' throws.
                                case '(':
                                    status = ParseStatus.ParseGdbL;
                                    break;
                                case ' ':
                                    break;
                                default:
                                    _value = s;
                                    return;
                            }
                        }
                        break;

                    case ParseStatus.ParseGdbL:
                        {
                            char c = cs[i];
                            if (c == 'g')
                                status = ParseStatus.ParseGdbG;
                            else
                                throw new Exception("error status");
                        }
                        break;
                    case ParseStatus.ParseGdbG:
                        {
                            char c = cs[i];
                            if (c == 'd')
                                status = ParseStatus.ParseGdbD;
                            else
                                throw new Exception("error status");
                        }
                        break;
                    case ParseStatus.ParseGdbD:
                        {
                            char c = cs[i];
                            if (c == 'b')
                                status = ParseStatus.ParseGdbB;
                            else
                                throw new Exception("error status");
                        }
                        break;
                    case ParseStatus.ParseGdbB:
                        {
                            char c = cs[i];
                            if (c == ')')
                            {
                                _objectType = "(gdb)";
                                status = ParseStatus.ParseGdbR;
                            }
                            else
                                throw new Exception("error status");
                        }
                        break;
                    case ParseStatus.ParseGdbR:
                        {
                            throw new Exception("error status");
                        }

                    // The ObjectType of a stream record is the two characters ~ and a double
                    // quote; Value holds the unescaped text. For example, ~"hi\n" gives Value "hi"
                    // followed by a newline.
                    case ParseStatus.ParseMessage:
                        {
                            char c = cs[i];
                            if (c == '"')
                            {
                                token[tokenLen++] = c;
                                _objectType = new string(token).Substring(0, tokenLen);
                                tokenLen = 0;
                                status = ParseStatus.ParseMessageString;
                            }
                            else
                                throw new Exception("error status");
                        }
                        break;
                    // The backslash is stored first and then overwritten at tokenLen - 1 by the
                    // decoded character; only \", \n and \t are accepted, and any other escape
                    // throws.
                    case ParseStatus.ParseMessageString:
                        {
                            char c = cs[i];
                            switch (c)
                            {
                                case '"':
                                    // After the closing quote a result name must follow, so any
                                    // character after the message other than an ASCII letter
                                    // throws.
                                    _value = new string(token).Substring(0, tokenLen);
                                    tokenLen = 0;
                                    status = ParseStatus.ParseObjTypeOver;
                                    break;
                                case '\\':
                                    token[tokenLen++] = c;
                                    status = ParseStatus.ParseMessageStringSlash;
                                    break;
                                default:
                                    token[tokenLen++] = c;
                                    break;
                            }
                        }
                        break;
                    case ParseStatus.ParseMessageStringSlash:
                        {
                            char c = cs[i];
                            switch (c)
                            {
                                case '"':
                                    token[tokenLen - 1] = '"';
                                    status = ParseStatus.ParseMessageString;
                                    break;
                                case 'n':
                                    token[tokenLen - 1] = '\n';
                                    status = ParseStatus.ParseMessageString;
                                    break;
                                case 't':
                                    token[tokenLen - 1] = '\t';
                                    status = ParseStatus.ParseMessageString;
                                    break;
                                default:
                                    throw new Exception("error status");
                            }
                        }
                        break;

                    // The type ends at ',' or, in a record with no results such as ^done, at the
                    // end of the line.
                    case ParseStatus.ParseObjType:
                        {
                            char c = cs[i];
                            switch (c)
                            {
                                case ',':
                                    token[tokenLen] = '\0';
                                    _objectType = new string(token).Substring(0, tokenLen);
                                    tokenLen = 0;
                                    status = ParseStatus.ParseObjTypeOver;
                                    break;
                                default:
                                    token[tokenLen++] = c;
                                    break;
                            }
                        }
                        break;
                    // A result list must begin with a name starting with an ASCII letter; for
                    // example, in ^done,bkpt={...} the b starts "bkpt".
                    case ParseStatus.ParseObjTypeOver:
                        {
                            char c = cs[i];
                            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                            {
                                token[0] = c;
                                tokenLen = 1;
                                status = ParseStatus.ParseName;
                            }
                            else
                                throw new Exception("error status");
                        }
                        break;
                    // Name characters, including '-' as in thread-id, are collected up to '=' or
                    // '{'. A '{' here opens a child without storing the collected name, so that
                    // child is filed under the node's existing _name when it closes.
                    case ParseStatus.ParseName:
                        {
                            char c = cs[i];
                            switch (c)
                            {
                                case '{':
                                    curNode = new GdbObject(curNode);
                                    tokenLen = 0;
                                    status = ParseStatus.ParseSubMap;
                                    break;
                                case '=':
                                    curNode._name = new string(token).Substring(0, tokenLen);
                                    status = ParseStatus.ParseValue;
                                    tokenLen = 0;
                                    break;
                                default:
                                    token[tokenLen++] = c;
                                    break;
                            }
                        }
                        break;
                    // A value is a quoted string, a '{' map or a '[' list. Child nodes are typed
                    // "SubMap" or "SubList", and the closing steps check that type to choose
                    // between ChildList and ChildMap.
                    case ParseStatus.ParseValue:
                        {
                            char c = cs[i];
                            switch (c)
                            {
                                case '"':
                                    status = ParseStatus.ParseValueString;
                                    tokenLen = 0;
                                    break;
                                case '{':
                                    curNode = new GdbObject(curNode);
                                    curNode._objectType = "SubMap";
                                    status = ParseStatus.ParseSubMap;
                                    tokenLen = 0;
                                    break;
                                case '[':
                                    curNode = new GdbObject(curNode);
                                    curNode._objectType = "SubList";
                                    status = ParseStatus.ParseSubList;
                                    tokenLen = 0;
                                    break;
                                default:
                                    throw new Exception("error status");
                            }
                        }
                        break;
                    // Inside a list, '"' starts a string item in its own node, '{' starts a map
                    // item and ']' ends the list. A letter starts a name=value result stored on
                    // the list node itself.
                    case ParseStatus.ParseSubList:
                        {
                            char c = cs[i];
                            switch (c)
                            {
                                case '"':
                                    curNode = new GdbObject(curNode);
                                    status = ParseStatus.ParseSubListString;
                                    tokenLen = 0;
                                    break;
                                case '{':
                                    curNode = new GdbObject(curNode);
                                    curNode._objectType = "SubMap";
                                    status = ParseStatus.ParseSubMap;
                                    tokenLen = 0;
                                    break;
                                case ']':
                                    curNode = curNode._parent;
                                    status = ParseStatus.ParseValueStringOver;
                                    tokenLen = 0;
                                    break;
                                default:
                                    if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                                    {
                                        status = ParseStatus.ParseName;
                                        token[0] = c;
                                        tokenLen = 1;
                                    }
                                    else
                                        throw new Exception("error status");
                                    break;
                            }
                        }
                        break;
                    // List strings are copied character by character up to the next quote. The
                    // item node is then added to the list, and parsing returns to the list node.
                    case ParseStatus.ParseSubListString:
                        {
                            char c = cs[i];
                            if (c == '"')
                            {
                                curNode._value = new string(token).Substring(0, tokenLen);
                                curNode._parent._childList.Add(curNode);
                                status = ParseStatus.ParseSubListStringOver;
                                curNode = curNode._parent;
                            }
                            else
                            {
                                token[tokenLen++] = c;
                                break;
                            }
                        }
                        break;
                    // After a string item only ',' or ']' may follow. For example, ids=["1","2"]
                    // ends with ChildMap["ids"] on the enclosing node, whose ChildList holds two
                    // nodes with Value "1" and "2".
                    case ParseStatus.ParseSubListStringOver:
                        {
                            char c = cs[i];

                            switch (c)
                            {
                                case ',':
                                    tokenLen = 0;
                                    status = ParseStatus.ParseSubList;
                                    break;
                                case ']':
                                    if (curNode._parent._objectType == "SubList")
                                        curNode._parent._childList.Add(curNode);
                                    else
                                        curNode._parent._childMap[curNode._parent._name] = curNode;
                                    curNode = curNode._parent;
                                    status = ParseStatus.ParseValueStringOver;
                                    tokenLen = 0;
                                    break;
                                default:
                                    throw new Exception("error status");
                            }
                        }
                        break;
                    // A map must open with a name starting with an ASCII letter, so an empty map
                    // {} throws.
                    case ParseStatus.ParseSubMap:
                        {
                            char c = cs[i];
                            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                            {
                                status = ParseStatus.ParseName;
                                token[0] = c;
                                tokenLen = 1;
                            }
                            else
                                throw new Exception("error status");
                        }
                        break;

                    // The closing quote stores the value as _value and in Props under the current
                    // _name; for example, line="30" gives Props["line"] = "30".
                    case ParseStatus.ParseValueString:
                        {
                            char c = cs[i];
                            switch (c)
                            {
                                case '"':
                                    curNode._value = new string(token).Substring(0, tokenLen);
                                    curNode.Props[curNode._name] = curNode._value;
                                    status = ParseStatus.ParseValueStringOver;
                                    break;
                                case '\\':
                                    token[tokenLen++] = c;
                                    status = ParseStatus.ParseValueStringSlash;
                                    break;
                                default:
                                    token[tokenLen++] = c;
                                    break;
                            }
                        }
                        break;
                    // Accepted escapes here are \\, \", \n and \t, as in stream records.
                    case ParseStatus.ParseValueStringSlash:
                        {
                            char c = cs[i];
                            switch (c)
                            {
                                case '\\':
                                    token[tokenLen - 1] = '\\';
                                    status = ParseStatus.ParseValueString;
                                    break;
                                case '"':
                                    token[tokenLen - 1] = '"';
                                    status = ParseStatus.ParseValueString;
                                    break;
                                case 'n':
                                    token[tokenLen - 1] = '\n';
                                    status = ParseStatus.ParseValueString;
                                    break;
                                case 't':
                                    token[tokenLen - 1] = '\t';
                                    status = ParseStatus.ParseValueString;
                                    break;
                                default:
                                    throw new Exception("error status");
                            }
                        }
                        break;
                    case ParseStatus.ParseValueStringOver:
                        {
                            //end "
                            //Not "=" nor "," nor "}"
                            char c = cs[i];
                            // ']' and '}' attach the finished node and pop one level; the state is
                            // unchanged, so "}}" closes two levels in a row. For example,
                            // frame={addr="1"} becomes ChildMap["frame"] of the record because the
                            // record's _name is "frame".
                            switch (c)
                            {
                                case ']':
                                case '}':
                                    if (curNode.Parent.ObjectType == "SubList")
                                        curNode.Parent.ChildList.Add(curNode);
                                    else
                                        curNode.Parent.ChildMap[curNode.Parent._name] = curNode;
                                    curNode = curNode._parent;
                                    tokenLen = 0;
                                    status = ParseStatus.ParseValueStringOver;
                                    break;
                                // A comma starts the next name at the current level, so in
                                // frame={a="1",b="2"} both keys end up in the frame node's Props.
                                case ',':
                                    tokenLen = 0;
                                    status = ParseStatus.ParseName;
                                    break;
                                default:
                                    throw new Exception("error status");
                            }
                        }
                        break;
                    default:
                        throw new Exception("error status");
                }
            }
            if (status == ParseStatus.ParseObjType)
                _objectType = new string(token).Substring(0, tokenLen);
        }
    }

    /// <summary>
    /// States of the GdbObject parser. The ParseGdb states match "(gdb)" one character at a time,
    /// and each Slash state handles the character after a backslash.
    /// </summary>
    internal enum ParseStatus
    {
        Free,
        ParseObjType,
        ParseObjTypeOver,

        ParseName,
        ParseValue,

        ParseValueString,
        ParseValueStringSlash,

        ParseValueStringOver,

        ParseMessage,
        ParseMessageString,
        ParseMessageStringSlash,

        ParseGdbL,
        ParseGdbG,
        ParseGdbD,
        ParseGdbB,
        ParseGdbR,


        //=thread-group-exited,pid=\"98\"
        //*stopped,reason=\"watchpoint-trigger\",wpt={number=\"2\",exp=\"*0x6020d0\"},value={old=\"6\",new=\"7\"},frame={addr=\"0x040078bc\",func=\"main\",args=[{name=\"argc\",value=\"1\"},{name=\"argv\",value=\"0x9ffffdf8\"}],file=\"main.c\",fullname=\"/home/user/workspace/Debug/main.c\",line=\"30\"},thread-id=\"1\",stopped-threads=\"all\",core=\"0\"
        //Map
        ParseSubMap,

        //thread-ids={thread-id="1"},number-of-threads="1"}
        //threads=[thread={target-id="Thread 98.98",id="1",name="main",frame={addr="0x040078bc",func="main",args=[{name="argc",value="1"},{name="argv",value="0x9ffffdf8"}],file="main.c",fullname="/home/user/workspace/Debug/main.c",line="30"}}],current-thread-id="1"
        //List
        ParseSubList,
        ParseSubListOver,
        ParseSubListString,
        ParseSubListStringOver,
    }
}
