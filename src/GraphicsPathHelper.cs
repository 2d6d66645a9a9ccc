/*
 * Builds a closed GraphicsPath for a rectangle with selected corners rounded, for drawing or
 * clipping. Each rounded corner is a quarter arc drawn in a radius-by-radius box, so radius acts
 * as the arc's diameter. Pieces are added clockwise, GraphicsPath joins consecutive pieces with
 * straight lines, and CloseFigure adds the last edge back to the start.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
namespace K3CloudAssistant.Common
{
    public class GraphicsPathHelper
    {
        public static GraphicsPath CreatePath(Rectangle rect, int radius, RoundStyle style, bool correction)
        {
            GraphicsPath gp = new GraphicsPath();
            // With correction, the right and bottom edges move in by one pixel so the path runs
            // along the last pixel column and row inside rect. For rect at 0,0 sized 100x50 with
            // radius 10, the top-right arc box then starts at x 89 instead of 90.
            int offset = correction ? 1 : 0;
            // The switch has no default case, so any other style value adds nothing and an empty
            // path is returned.
            switch (style)
            {
                case RoundStyle.None:
                    gp.AddRectangle(rect);
                    break;
                case RoundStyle.All:
                    gp.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    gp.AddArc(rect.Right - radius - offset, rect.Y, radius, radius, 270, 90);
                    gp.AddArc(rect.Right - radius - offset, rect.Bottom - radius - offset, radius, radius, 0, 90);
                    gp.AddArc(rect.X, rect.Bottom - radius - offset, radius, radius, 90, 90);
                    break;

                case RoundStyle.Left:
                    gp.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    // The right edge is added explicitly; the joins from the top-left arc and into
                    // the bottom-left arc form the top and bottom edges, and CloseFigure forms the
                    // left edge.
                    gp.AddLine(rect.Right - offset, rect.Y, rect.Right - offset, rect.Bottom - offset);
                    gp.AddArc(rect.X, rect.Bottom - radius - offset, radius, radius, 90, 90);
                    break;

                case RoundStyle.Right:
                    gp.AddArc(rect.Right - radius - offset, rect.Y, radius, radius, 270, 90);
                    gp.AddArc(rect.Right - radius - offset, rect.Bottom - radius - offset, radius, radius, 0, 90);
                    // The left edge runs bottom to top so the figure stays clockwise after the two
                    // right arcs.
                    gp.AddLine(rect.X, rect.Bottom - offset, rect.X, rect.Y);
                    break;

                case RoundStyle.Top:
                    gp.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    gp.AddArc(rect.Right - radius - offset, rect.Y, radius, radius, 270, 90);
                    gp.AddLine(rect.Right - offset, rect.Bottom - offset, rect.X, rect.Bottom - offset);
                    break;

                case RoundStyle.Bottom:
                    gp.AddArc(rect.Right - radius - offset, rect.Bottom - radius - offset, radius, radius, 0, 90);
                    gp.AddArc(rect.X, rect.Bottom - radius - offset, radius, radius, 90, 90);
                    gp.AddLine(rect.X, rect.Y, rect.Right - offset, rect.Y);
                    break;

                case RoundStyle.BottomLeft:
                    gp.AddArc(rect.X, rect.Bottom - radius - offset, radius, radius, 90, 90);
                    // BottomLeft: the two lines give the square top and right sides, and the joins
                    // and CloseFigure complete the bottom and left edges around the single arc.
                    gp.AddLine(rect.X, rect.Y, rect.Right - offset, rect.Y);
                    gp.AddLine(rect.Right - offset, rect.Y, rect.Right - offset, rect.Bottom - offset);
                    break;

                case RoundStyle.BottomRight:
                    gp.AddArc(rect.Right - radius - offset, rect.Bottom - radius - offset, radius, radius, 0, 90);
                    gp.AddLine(rect.X, rect.Bottom - offset, rect.X, rect.Y);
                    gp.AddLine(rect.X, rect.Y, rect.Right - offset, rect.Y);
                    break;
            }

            gp.CloseFigure();

            return gp;
        }
    }
}
