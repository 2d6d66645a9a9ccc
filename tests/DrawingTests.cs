/*
 * Checks two drawing helpers: GraphicsPathHelper.CreatePath, where the RoundStyle decides whether
 * the corners get arcs, and WorkResult.LabelWrap, which cuts text into pieces of a fixed width and
 * joins them with a newline and six spaces of indent.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using K3CloudAssistant.Common;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class DrawingTests
    {
        [Fact]
        public void CreatePathRoundsOnlyTheCornersAsked()
        {
            var tRect = new Rectangle(10, 20, 100, 50);
            using (GraphicsPath tSquare = GraphicsPathHelper.CreatePath(tRect, 10, RoundStyle.None, false))
            using (GraphicsPath tRound = GraphicsPathHelper.CreatePath(tRect, 10, RoundStyle.All, false))
            {
                // With RoundStyle.None the path is just the rectangle: four points whose rounded
                // bounds equal it exactly. Rounded corners add arc points, so only the size is
                // checked, within a small tolerance.
                Assert.Equal(4, tSquare.PointCount);
                Assert.Equal(tRect, Rectangle.Round(tSquare.GetBounds()));
                Assert.True(tRound.PointCount > 4);
                RectangleF tBounds = tRound.GetBounds();
                Assert.InRange(tBounds.Width, 99f, 100.5f);
                Assert.InRange(tBounds.Height, 49f, 50.5f);
            }
        }

        [Fact]
        public void LabelWrapBreaksEachLongLineEveryFlagCharacters()
        {
            var tResult = new WorkResult();
            Assert.Equal("abcd", tResult.LabelWrap("abcd", 4));
            Assert.Equal("abcd\n      efgh", tResult.LabelWrap("abcdefgh", 4));
            Assert.Equal("abcd\n      efgh\n      i", tResult.LabelWrap("abcdefghi", 4));
            // Trace with width 2: " abcd \r\nx" loses the outer spaces and the CRLF, then "abcd"
            // splits into "ab" and "cd", and "x" follows on its own indented line.
            Assert.Equal("ab\n      cd\n      x", tResult.LabelWrap(" abcd \r\nx", 2));
        }
    }
}
