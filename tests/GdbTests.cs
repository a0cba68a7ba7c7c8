using System.IO;
using System.Threading;
using CommandParser.Interp;
using CommandParser.Interp.Bash;
using CommandParser.Interp.Gdb;
using Xunit;

namespace CommandParser.Tests
{
    /// <summary>
    /// gdb's machine interface started through the bash shell of an SSH session.
    /// </summary>
    public class GdbTests
    {
        const int Ms = 10000;
        const string Source =
            "#include <stdio.h>\n" +
            "struct pt { int a; int b; };\n" +
            "int twice(int v)\n" +
            "{\n" +
            "    return v * 2;\n" +
            "}\n" +
            "int main(void)\n" +
            "{\n" +
            "    int x = 3;\n" +
            "    struct pt p = { 1, 2 };\n" +
            "    x = twice(x);\n" +
            "    printf(\"%d %d\\n\", x, p.a + p.b);\n" +
            "    return 0;\n" +
            "}\n";

        Session _s;
        BashShell _bash;
        GdbCommand _gdb;
        string _src;
        GdbObject _stop;
        /// <summary>
        /// An AutoResetEvent clears itself on each successful WaitOne, so each stop is waited for
        /// exactly once, and a leftover signal would satisfy the next WaitStop.
        /// </summary>
        AutoResetEvent _stopped = new AutoResetEvent(false);

        /// <summary>
        /// Logs in, builds the program with -g and starts gdb on it.
        /// </summary>
        void Start()
        {
            _s = Session.Ssh();
            _bash = _s.Bash;
            string dir = Session.NewDir();
            _src = Path.Combine(dir, "prog.c");
            File.WriteAllText(_src, Source);
            Assert.True(_bash.ExecuteCommand("gcc -g -O0 -o " + dir + "/prog " + _src).WaitFinish(Ms));
            _gdb = new GdbCommand(_bash, "gdb --interpreter=mi " + dir + "/prog");
            _gdb.OnStopped += (o, e) => { _stop = e; _stopped.Set(); };
            Assert.Same(_gdb, _bash.ExecuteCommand(_gdb));
            // The GdbCommand counts as finished once gdb is ready for commands, not when gdb
            // exits; the first test checks that its state is then WaitCommand.
            Assert.True(_gdb.WaitFinish(Ms));
        }

        /// <summary>
        /// Sends cmd, asserts that bash queued that same object and that it finished within Ms,
        /// then returns it with its own type so the caller can read its parsed fields.
        /// </summary>
        T Run<T>(T cmd) where T : Command
        {
            Assert.Same(cmd, _bash.ExecuteCommand(cmd));
            Assert.True(cmd.WaitFinish(Ms));
            return cmd;
        }

        /// <summary>
        /// Runs to the breakpoint at main.
        /// </summary>
        ExecRunCommand RunToMain()
        {
            Run(new BreakInsertCommand(_bash, "-break-insert main"));
            ExecRunCommand run = Run(new ExecRunCommand(_bash, "-exec-run"));
            // The run command finishes as soon as gdb accepts it, so the breakpoint-hit stop is
            // awaited separately.
            WaitStop("breakpoint-hit");
            return run;
        }

        void WaitStop(string reason)
        {
            Assert.True(_stopped.WaitOne(Ms));
            Assert.Equal(reason, _stop.Props["reason"]);
        }

        [Fact]
        public void StartsAtTheFirstPromptAndFailsWithoutGdb()
        {
            Start();
            Assert.Equal(GdbState.WaitCommand, _gdb.State);

            Session s = Session.Ssh();
            GdbCommand none = new GdbCommand(s.Bash, "no_such_gdb --interpreter=mi prog");
            s.Bash.ExecuteCommand(none);
            // With no such program, the command never reaches a gdb prompt, so WaitFinish runs out
            // after 3000 ms and Success stays false.
            Assert.False(none.WaitFinish(3000));
            Assert.False(none.Success);
        }

        [Fact]
        public void BreakpointsAreInsertedAndDeleted()
        {
            Start();
            BreakInsertCommand b = Run(new BreakInsertCommand(_bash, "-break-insert main"));
            Assert.True(b.Success);
            Assert.Equal(1, b.Number);
            Assert.Equal(_src, b.Fullname);
            Assert.Equal(9, b.Line);
            Assert.Equal("main", b.Func);
            Assert.NotEqual(0UL, b.Addr);
            Assert.True(b.Enabled);

            BreakInsertCommand bad = Run(new BreakInsertCommand(_bash, "-break-insert no_such_fn"));
            Assert.False(bad.Success);
            // An error record leaves Success false and gives gdb's message in ErrorMsg with its
            // escapes removed.
            Assert.Equal("Function \"no_such_fn\" not defined.", bad.ErrorMsg);

            Assert.NotNull(Run(new BreakDeleteCommand(_bash, "-break-delete 1")).Obj);
        }

        [Fact]
        public void RunStopsAtTheBreakpointAndStepsToTheEnd()
        {
            Start();
            int exited = 0;
            _gdb.OnThreadExited += (o, e) => exited++;
            ExecRunCommand run = RunToMain();
            // The run command's fields come from the process and thread notices: group i1, a
            // positive process id and the single thread 1.
            Assert.Equal("i1", run.GroupId);
            Assert.True(run.Pid > 0);
            Assert.Equal(new[] { 1 }, run.ThreadId);
            Assert.Equal("9", _stop.ChildMap["frame"].Props["line"]);

            Run(new ExecNextCommand(_bash, "-exec-next"));
            WaitStop("end-stepping-range");
            // Each -exec-next moves one line in main, first 9 to 10 and then 10 to 11, where
            // -exec-step enters twice.
            Assert.Equal("10", _stop.ChildMap["frame"].Props["line"]);
            Run(new ExecNextCommand(_bash, "-exec-next"));
            WaitStop("end-stepping-range");
            Run(new ExecStepCommand(_bash, "-exec-step"));
            WaitStop("end-stepping-range");
            Assert.Equal("twice", _stop.ChildMap["frame"].Props["func"]);
            Run(new ExecFinishCommand(_bash, "-exec-finish"));
            WaitStop("function-finished");
            // twice(3) returns 6, which -exec-finish reports as return-value; the program then
            // prints 6 and 1 + 2 = 3.
            Assert.Equal("6", _stop.Props["return-value"]);
            Run(new ExecContinueCommand(_bash, "-exec-continue"));
            WaitStop("exited-normally");
            // The program's one thread raised OnThreadExited exactly once by the time the exit
            // stop is seen.
            Assert.Equal(1, exited);
            Assert.Contains("6 3\n", _s.Info);
        }

        [Fact]
        public void VariablesFramesThreadsAndCodeCanBeInspected()
        {
            Start();
            RunToMain();
            Run(new ExecNextCommand(_bash, "-exec-next"));
            WaitStop("end-stepping-range");

            // A raw line ends at its prompt, and the stop before it is not reported again.
            Assert.Same(_gdb, _bash.ExecuteCommand("-data-evaluate-expression x"));
            Assert.True(_gdb.WaitFinish(Ms));
            // A command given while the one before it still runs waits for it.
            DataEvaluateExpressionCommand x = new DataEvaluateExpressionCommand(_bash, "-data-evaluate-expression x");
            Assert.Same(x, _bash.ExecuteCommand(x));
            Assert.Equal("4", Run(new DataEvaluateExpressionCommand(_bash, "-data-evaluate-expression x+1")).Obj.Props["value"]);
            Assert.Equal("3", x.Obj.Props["value"]);
            // None of the evaluation commands raised another stop.
            Assert.False(_stopped.WaitOne(0));
            GdbObject vars = Run(new StackListVariablesCommand(_bash, "-stack-list-variables --all-values")).Obj;
            // Locals come in declaration order, x then p.
            Assert.Equal(new[] { "x", "p" }, vars.ChildMap["variables"].ChildList.ConvertAll(v => v.Props["name"]));
            // The - lets gdb choose the variable object's name, which is read from the result and
            // passed to -var-list-children.
            string name = Run(new VarCreateCommand(_bash, "-var-create - * p")).Obj.Props["name"];
            GdbObject children = Run(new VarListChildrenCommand(_bash, "-var-list-children " + name)).Obj;
            Assert.Equal(new[] { "a", "b" }, children.ChildMap["children"].ChildList.ConvertAll(c => c.Props["exp"]));
            Assert.Equal("10", Run(new StackInfoFrameCommand(_bash, "-stack-info-frame")).Obj.ChildMap["frame"].Props["line"]);
            // While stopped in main, main's frame is the only one on the stack.
            Assert.Single(Run(new StackListFramesCommand(_bash)).Obj.ChildMap["stack"].ChildList);
            Assert.True(Run(new ThreadSelectCommand(_bash, 1)).Success);
            GdbObject asm = Run(new DataDisassembleCommand(_bash, "-data-disassemble -s $pc -e \"$pc + 8\" -- 0")).Obj;
            // The range starts at $pc, so the first instruction belongs to main.
            Assert.Equal("main", asm.ChildMap["asm_insns"].ChildList[0].Props["func-name"]);

            // -gdb-set var assigns in the stopped program, so the next evaluation sees 5.
            Assert.NotNull(Run(new SetCommand(_bash, "-gdb-set var x=5")).Obj);
            Assert.Equal("5", Run(new DataEvaluateExpressionCommand(_bash, "-data-evaluate-expression x")).Obj.Props["value"]);
        }

        [Fact]
        public void LibrariesAreReportedWithTheirAddresses()
        {
            Start();
            bool libc = false;
            // Libraries load before main is reached, so the handler is attached before RunToMain;
            // it looks for a target name ending in /libc.so.6.
            _gdb.OnLibraryLoaded += (o, l) => libc |= l.TargetName.EndsWith("/libc.so.6");
            RunToMain();
            Assert.True(libc);
            // This console command goes through the same path as the others, and the command
            // object parses a start and end address from its output.
            InfoSharedLibraryCommand info = Run(new InfoSharedLibraryCommand(_bash, "info sharedlibrary"));
            Assert.NotEqual(0UL, info.StartAddr);
            Assert.True(info.EndAddr > info.StartAddr);
        }

        [Fact]
        public void ShellLsGivesTheModificationTime()
        {
            Start();
            ShellLsCommand ls = Run(new ShellLsCommand(_bash, _src));
            // DateTime.FromFileTime turns the Windows file time into local time, which is compared
            // with the local write time allowing one second either way.
            Assert.Equal(File.GetLastWriteTime(_src), System.DateTime.FromFileTime((long)ls.FileTime), System.TimeSpan.FromSeconds(1));
            // A name containing a space checks that the path stays whole when passed through the
            // shell.
            string spaced = Path.Combine(Session.NewDir(), "a b.c");
            File.WriteAllText(spaced, "");
            ls = Run(new ShellLsCommand(_bash, spaced));
            Assert.Equal(File.GetLastWriteTime(spaced), System.DateTime.FromFileTime((long)ls.FileTime), System.TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void QuitGivesTheShellBack()
        {
            Start();
            _bash.ExecuteCommand(new QuitCommand(_bash));
            // Quitting ends gdb, so the GdbCommand finishes and bash accepts commands again.
            Assert.True(_gdb.WaitFinish(Ms));
            Assert.True(_bash.ExecuteCommand("echo back").WaitFinish(Ms));
            Assert.Contains("back\n", _s.Info);
        }
    }
}
