/*
 * Exercises CmdShell over a ProcessConnection to the stubs/cmd program found under the repository
 * root. The tests cover plain commands, cd, path, and the GCC compile and link parsers. Each test
 * starts a fresh Session, so drive, folder and path changes do not carry over from one test to the
 * next. The assertions read the info and error text that Session collected.
 */
using System.IO;
using CommandParser.Interp;
using CommandParser.Interp.Cmd;
using Xunit;

namespace CommandParser.Tests
{
    /// <summary>
    /// The Windows shell over a local process connection, with stubs/cmd for cmd.exe.
    /// </summary>
    public class CmdShellTests
    {
        const int Ms = 10000;

        [Fact]
        public void CommandsRunOneAtATimeAndTheirOutputComesWithoutTheEcho()
        {
            Session s = Session.Cmd();
            CmdShell shell = (CmdShell)s.Conn.Interpreter;
            Assert.True(shell.ExecuteCommand("echo one").WaitFinish(Ms));
            Command two = shell.ExecuteCommand("echo two");
            Assert.True(two.WaitFinish(Ms));
            Assert.True(two.Success);
            // The two outputs arrive in order with a WaitFinish between them, which shows the
            // commands ran one after the other; the typed line is not echoed back.
            Assert.Contains("one\ntwo\n", s.Info);
            Assert.DoesNotContain("echo one", s.Info);
        }

        [Fact]
        public void CdSwitchesTheDriveThenTheFolderAndFailsOnAMissingOne()
        {
            Session s = Session.Cmd();
            string dir = Session.NewDir();
            // The folder is given as a drive and backslash path, for example /tmp/cp-x becomes
            // C:\tmp\cp-x, and pwd afterwards is expected to print the slash form.
            Command cd = s.Conn.Interpreter.ExecuteCommand(new CdCommand(s.Conn.Interpreter, "C:" + dir.Replace('/', '\\')));
            Assert.True(cd.WaitFinish(Ms));
            Assert.True(cd.Success);
            Assert.True(s.Conn.Interpreter.ExecuteCommand("pwd").WaitFinish(Ms));
            Assert.Contains(dir + "\n", s.Info);

            cd = s.Conn.Interpreter.ExecuteCommand(new CdCommand(s.Conn.Interpreter, "no_such_dir"));
            Assert.True(cd.WaitFinish(Ms));
            Assert.False(cd.Success);
            // A missing folder makes CdCommand fail, and the shell's message arrives in Error
            // rather than Info.
            Assert.Contains("cannot find the path", s.Error);
        }

        [Fact]
        public void PathPutsAFolderFirstForTheRestOfTheSession()
        {
            Session s = Session.Cmd();
            string dir = Session.NewDir();
            File.WriteAllText(Path.Combine(dir, "hello_tool"), "#!/bin/sh\necho tool ran\n");
            // The file must be executable for the shell to run it by bare name once its folder is
            // first on the path.
            File.SetUnixFileMode(Path.Combine(dir, "hello_tool"), (UnixFileMode)493 /* 0755 */);
            Assert.True(s.Conn.Interpreter.ExecuteCommand(new PathCommand(s.Conn.Interpreter, dir)).WaitFinish(Ms));
            Assert.True(s.Conn.Interpreter.ExecuteCommand("hello_tool").WaitFinish(Ms));
            Assert.Contains("tool ran\n", s.Info);
        }

        [Fact]
        public void GccLinesBecomeIdeErrorsAndNotes()
        {
            Session s = Session.Cmd();
            string dir = Session.NewDir();
            File.WriteAllText(Path.Combine(dir, "e.c"), "int main(void) {\n  return y;\n}\n");
            File.WriteAllText(Path.Combine(dir, "g.c"), "int main(void) {\n  return 0;\n}\n");
            // The compile commands below name files without a folder, so they rely on the shell
            // being in dir.
            s.Conn.Interpreter.ExecuteCommand(new CdCommand(s.Conn.Interpreter, dir)).WaitFinish(Ms);

            Command bad = s.Conn.Interpreter.ExecuteCommand(new GccCommand(s.Conn.Interpreter, "gcc -c e.c -o e.o"));
            Assert.True(bad.WaitFinish(Ms));
            Assert.False(bad.Success);
            Assert.Matches(@"(?m)^e\.c\(2\): error C2004: .*undeclared", s.Error);
            Assert.Matches(@"(?m)^e\.c\(2\): note N2005: ", s.Error);

            Command good = s.Conn.Interpreter.ExecuteCommand(new GccCommand(s.Conn.Interpreter, "gcc -c g.c -o g.o"));
            Assert.True(good.WaitFinish(Ms));
            Assert.True(good.Success);
        }

        [Fact]
        public void LinkerLinesWithALineBecomeIdeErrors()
        {
            Session s = Session.Cmd();
            string dir = Session.NewDir();
            File.WriteAllText(Path.Combine(dir, "l.c"), "void nothere(void);\nint main(void) {\n  nothere();\n  return 0;\n}\n");
            s.Conn.Interpreter.ExecuteCommand(new CdCommand(s.Conn.Interpreter, dir)).WaitFinish(Ms);

            Command link = s.Conn.Interpreter.ExecuteCommand(new GccLinkCommand(s.Conn.Interpreter, "gcc -g -o l l.c"));
            Assert.True(link.WaitFinish(Ms));
            Assert.False(link.Success);
            // The linker line gets the full folder in backslash form with the line of the call, 3,
            // while the collect2 summary passes through unchanged.
            Assert.Contains(dir.Replace('/', '\\') + "\\l.c(3): error C2007:  undefined reference to `nothere'\n", s.Error);
            Assert.Contains("collect2: error: ld returned 1 exit status\n", s.Error);
        }
    }
}
