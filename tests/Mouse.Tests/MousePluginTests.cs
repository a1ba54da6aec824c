/*
 * Checks MousePlugin's extended command 0, which moves the cursor to the x, y given as two integer
 * payloads. Each test reads the position back with the Win32 GetCursorPos. Any other command id
 * must return false and leave the cursor where it was.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EvriNo;
using Mouse;
using Xunit;

namespace Mouse.Tests
{
    public class MousePluginTests
    {
        struct POINT { public int X, Y; }

        [DllImport("user32.dll")]
        static extern bool GetCursorPos(out POINT point);

        readonly MousePlugin plugin = new MousePlugin();

        static List<CommandPayload> Position(int x, int y)
        {
            // X comes first, then Y, each as IntegerData.
            return new List<CommandPayload> { new CommandPayload { IntegerData = x }, new CommandPayload { IntegerData = y } };
        }

        static POINT Cursor()
        {
            POINT point;
            Assert.True(GetCursorPos(out point));
            return point;
        }

        [Fact]
        public void SetCursorPositionMovesTheCursor()
        {
            // A negative Y is passed as given and is expected back unchanged.
            Assert.True(plugin.RunExtendedCommand(0, Position(120, -40)));

            Assert.Equal(120, Cursor().X);
            Assert.Equal(-40, Cursor().Y);
        }

        [Fact]
        public void OtherCommandIdsAreNotRunAndLeaveTheCursor()
        {
            plugin.RunExtendedCommand(0, Position(7, 9));

            // Runs right after the move to (7, 9), so an X still at 7 shows that command 1 did not
            // move the cursor.
            Assert.False(plugin.RunExtendedCommand(1, Position(500, 500)));
            Assert.Equal(7, Cursor().X);
        }
    }
}
