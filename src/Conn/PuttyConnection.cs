/*
 * Locates putty.exe in the bin folder under the directory named by EMBEDLINUX_ROOT and starts it
 * through the base process launcher. Break writes the 0x3 control character to the child's
 * standard input.
 */
using System;
using System.IO;

namespace CommandParser.Conn
{
    public class PuttyConnection : ProcessConnection
    {
        public PuttyConnection()
        {
        }

        public override void Break()
        {
            _process.StandardInput.Write((char)0x3);
        }

        /// <summary>
        /// Returns false without starting anything when the variable is unset or empty, or when the
        /// executable is missing.
        /// </summary>
        protected bool CreateProcess(string arg, bool visible)
        {
            string embedLinuxRoot = Environment.GetEnvironmentVariable("EMBEDLINUX_ROOT");
            if (String.IsNullOrEmpty(embedLinuxRoot))
                return false;

            string puttyPath = Path.Combine(embedLinuxRoot, "bin\\") + "putty.exe";

            if (!File.Exists(puttyPath))
                return false;

            return base.CreateProcess(puttyPath, arg, visible);
        }
    }
}
