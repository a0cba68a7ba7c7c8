/*
 * Checks the bash interpreter that SSH and Telnet logins leave on the loopback host. The tests
 * cover several things: command output reaches the info listeners without the echoed command line,
 * wrong passwords fail, Break stops a running command, GccCommand rewrites compiler lines, and a
 * Python interpreter can be swapped in and out on the same connection. Each test builds its own
 * Session, and the assertions read the info text that Session records.
 */
using System;
using System.Diagnostics;
using System.IO;
using CommandParser.Conn;
using CommandParser.Interp;
using CommandParser.Interp.Bash;
using CommandParser.Interp.Python;
using Xunit;

namespace CommandParser.Tests
{
    /// <summary>
    /// Logins through stubs/putty, and bash on the loopback host.
    /// </summary>
    public class BashTests
    {
        const int Ms = 10000;

        [Fact]
        public void SshLoginLeavesABashShellAndAWrongPasswordFailsEarly()
        {
            Session s = Session.Ssh();
            Assert.True(s.Bash.ExecuteCommand("echo hello; echo world").WaitFinish(Ms));
            Command second = s.Bash.ExecuteCommand("whoami");
            Assert.True(second.WaitFinish(Ms));
            // The second command's output follows the first's in one stream, with whoami printing
            // the test user, and the typed command text does not appear in Info.
            Assert.Contains("hello\nworld\n" + Session.User + "\n", s.Info);
            Assert.DoesNotContain("echo hello", s.Info);

            Stopwatch watch = Stopwatch.StartNew();
            Assert.False(new SshConnection("127.0.0.1", Session.User, "wrong").Execute(false));
            // The rejected login has to come back within 10 000 ms of starting.
            Assert.True(watch.ElapsedMilliseconds < 10000);
        }

        [Fact]
        public void TelnetLoginLeavesABashShellAndAWrongPasswordFails()
        {
            Session s = Session.Login(new TelnetConnection("127.0.0.1", Session.User, Session.Pwd));
            Assert.True(s.Bash.ExecuteCommand("echo hello; echo world").WaitFinish(Ms));
            Assert.Contains("hello\nworld\n", s.Info);
            Assert.DoesNotContain("echo hello", s.Info);

            Assert.False(new TelnetConnection("127.0.0.1", Session.User, "wrong").Execute(false));
        }

        [Fact]
        public void BreakInterruptsTheRunningCommand()
        {
            Session s = Session.Ssh();
            Command sleep = s.Bash.ExecuteCommand("sleep 100");
            // The sleep must still be running after half a second, so its later finish can only
            // come from Break.
            Assert.False(sleep.WaitFinish(500));
            s.Conn.Break();
            Assert.True(sleep.WaitFinish(5000));
            Assert.True(s.Bash.ExecuteCommand("echo after").WaitFinish(Ms));
            Assert.Contains("after\n", s.Info);
        }

        [Fact]
        public void GccLinesBecomeIdeLinesOnTheSharePath()
        {
            Session s = Session.Ssh();
            string dir = Session.NewDir();
            File.WriteAllText(Path.Combine(dir, "e.c"), "int main(void) {\n  return y;\n}\nint f(void) { int unused; return 0; }\n");
            File.WriteAllText(Path.Combine(dir, "w.c"), "int main(void) { int unused; return 0; }\n");
            File.WriteAllText(Path.Combine(dir, "f.c"), "#include \"none.h\"\n");

            Command e = s.Bash.ExecuteCommand(new GccCommand(s.Bash, "gcc -Wall -fsyntax-only " + dir + "/e.c", "Z:", dir));
            Assert.True(e.WaitFinish(Ms));
            Assert.False(e.Success);
            // With share path Z: and folder dir, the file dir/e.c is reported as Z:\e.c with its
            // line in parentheses; a warning alone, as in w.c, leaves Success true.
            Assert.Contains("Z:\\e.c(2): error C2004: ", s.Info);

            Command w = s.Bash.ExecuteCommand(new GccCommand(s.Bash, "gcc -Wall -fsyntax-only " + dir + "/w.c", "Z:", dir));
            Assert.True(w.WaitFinish(Ms));
            Assert.True(w.Success);
            Assert.Contains("Z:\\w.c(1): warning W2004: ", s.Info);

            Command f = s.Bash.ExecuteCommand(new GccCommand(s.Bash, "gcc -fsyntax-only " + dir + "/f.c", "Z:", dir));
            Assert.True(f.WaitFinish(Ms));
            Assert.False(f.Success);
            Assert.Contains("Z:\\f.c(1): error C2004: ", s.Info);
        }

        [Fact]
        public void PythonRunsStatementsAndExitsToBash()
        {
            Session s = Session.Ssh();
            BashShell bash = s.Bash;
            string file = Path.Combine(Session.NewDir(), "py_out.txt");
            Command py = bash.ExecuteCommand("python3");
            PythonShell python = new PythonShell(s.Conn);
            // python3 was started through bash, and the connection's interpreter is now replaced
            // so that PythonShell reads the output; the new interpreter is initialized before its
            // first command.
            s.Conn.Interpreter = python;
            Assert.True(python.Initialize());
            Assert.True(python.ExecuteCommand("x = 6*7").WaitFinish(Ms));
            Assert.True(python.ExecuteCommand("open('" + file + "','w').write(str(x))").WaitFinish(Ms));
            Assert.Equal("42", File.ReadAllText(file));

            // bash takes the lines again before python ends, so that its prompt finishes python3.
            s.Conn.Interpreter = bash;
            // bash is still waiting on python3, so sending exit() gives back that same python3
            // command object rather than a new one.
            Assert.Same(py, bash.ExecuteCommand("exit()"));
            Assert.True(py.WaitFinish(Ms));
            Assert.True(bash.ExecuteCommand("echo back").WaitFinish(Ms));
            Assert.Contains("back\n", s.Info);
        }
    }
}
