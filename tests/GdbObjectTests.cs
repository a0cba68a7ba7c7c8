/*
 * Checks that GdbObject parses one gdb machine-interface record. The cases are the leading result
 * class, nested maps and lists, C-style escapes inside strings, a record with no fields, and a
 * 3000-character stream string that stays whole.
 */
using CommandParser.Interp.Gdb;
using Xunit;

namespace CommandParser.Tests
{
    public class GdbObjectTests
    {
        [Fact]
        public void ParsesARecordWithMapsListsAndEscapes()
        {
            GdbObject o = new GdbObject("^done,asm_insns=[{address=\"0x10\",inst=\"stp\\tx29, \\\"x30\\\"\"}],frame={line=\"7\",args=[]},groups=[\"i1\",\"i2\"]");
            Assert.Equal("^done", o.ObjectType);
            Assert.Equal("stp\tx29, \"x30\"", o.ChildMap["asm_insns"].ChildList[0].Props["inst"]);
            Assert.Equal("7", o.ChildMap["frame"].Props["line"]);
            Assert.Equal("i2", o.ChildMap["groups"].ChildList[1].Value);

            Assert.Equal("^done", new GdbObject("^done").ObjectType);
            Assert.Equal("hi\n", new GdbObject("~\"hi\\n\"").Value);
            Assert.Equal(3000, new GdbObject("~\"" + new string('a', 3000) + "\"").Value.Length);
        }
    }
}
