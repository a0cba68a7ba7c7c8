/*
 * Drives one remote session from start to end. It logs in over SSH, writes and compiles a C file
 * through bash, then runs gdb's machine interface on the result. Every command goes through the
 * BashShell taken from the connection after login. Each command is waited on with WaitFinish
 * before the next is sent, so the steps run in strict order. A ManualResetEvent set by the gdb
 * stop handler carries the stop notice back to the main thread before v is read.
 */
using System;
using System.Threading;
using CommandParser.Conn;
using CommandParser.Interp.Bash;
using CommandParser.Interp.Gdb;

namespace CommandParser.Example
{
    /// <summary>
    /// Logs in over SSH, compiles a small C file with the bash GccCommand, and stops in it with gdb.
    /// dotnet run --project example -- HOST USER PASSWORD
    /// </summary>
    class Program
    {
        const int Ms = 10000;

        static int Main(string[] args)
        {
            SshConnection conn = new SshConnection(args[0], args[1], args[2]);
            // Only text raised by a GccCommand is echoed, so output from the printf line or from
            // gdb is dropped here.
            conn.OnInfoString += (sender, text) =>
            {
                if (sender is GccCommand)
                    Console.Write("gcc: " + text);
            };
            if (!conn.Execute(false))
            {
                Console.WriteLine("login failed");
                return 1;
            }
            // After a successful Execute, the connection's interpreter is cast to BashShell, and
            // Initialize runs before the first command is sent.
            BashShell bash = (BashShell)conn.Interpreter;
            bash.Initialize();
            Console.WriteLine("logged in to " + args[0]);

            string dir = "/tmp/commandparser-example-" + args[1];
            bash.ExecuteCommand("mkdir -p " + dir + " && cd " + dir + " && printf '%s\\n' " +
                "'int twice(int v) { return v * 2; }' 'int main(void)' '{' '    int x = 21;' " +
                "'    int unused;' '    x = twice(x);' '    return x;' '}' > demo.c").WaitFinish(Ms);
            // The tests show what the "Z:" and dir arguments do: GccCommand reports a file under
            // dir as a Z: path in its lines.
            GccCommand gcc = new GccCommand(bash, "gcc -Wall -g -o " + dir + "/demo " + dir + "/demo.c", "Z:", dir);
            bash.ExecuteCommand(gcc).WaitFinish(Ms);
            Console.WriteLine("gcc: " + (gcc.Success ? "built" : "failed"));

            GdbCommand gdb = new GdbCommand(bash, "gdb --interpreter=mi " + dir + "/demo");
            ManualResetEvent stopped = new ManualResetEvent(false);
            gdb.OnStopped += (sender, stop) =>
            {
                GdbObject frame = stop.ChildMap["frame"];
                Console.WriteLine("gdb: " + stop.Props["reason"] + " in " + frame.Props["func"] + " at line " + frame.Props["line"]);
                stopped.Set();
            };
            bash.ExecuteCommand(gdb);
            if (!gdb.WaitFinish(Ms))
            {
                Console.WriteLine("gdb did not start");
                return 1;
            }
            bash.ExecuteCommand(new BreakInsertCommand(bash, "-break-insert twice")).WaitFinish(Ms);
            bash.ExecuteCommand(new ExecRunCommand(bash, "-exec-run")).WaitFinish(Ms);
            // The breakpoint is in twice, and v is its parameter, so v is read only after this
            // stop; with x = 21, v evaluates to 21.
            stopped.WaitOne(Ms);
            DataEvaluateExpressionCommand v = new DataEvaluateExpressionCommand(bash, "-data-evaluate-expression v");
            bash.ExecuteCommand(v).WaitFinish(Ms);
            Console.WriteLine("gdb: v = " + v.Obj.Props["value"]);
            // QuitCommand ends gdb, and WaitFinish on the GdbCommand then tells whether bash has
            // the lines back; exit closes the remote shell.
            bash.ExecuteCommand(new QuitCommand(bash));
            Console.WriteLine("gdb: " + (gdb.WaitFinish(Ms) ? "quit" : "still running"));
            bash.ExecuteCommand("exit");
            return 0;
        }
    }
}
