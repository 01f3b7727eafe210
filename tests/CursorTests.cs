/*
 * Checks the crosshair and its read-out box, the news and note marks, and hand-drawn analysis
 * lines on a live Host, by raising mouse handlers, pressing keys and counting coloured pixels. X
 * maps a one-day slot index to a pixel column, and Crosshair looks for a vertical line in that
 * column. Move raises a handler one pixel to the right of the given x, so the point falls inside
 * the slot that starts there.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RTMin.Tests
{
    public class CursorTests
    {
        /// <summary>The x of slot i of the one-day view of a mainland stock: 241 slots from slot 10.</summary>
        private static int X(Host host, int i)
        {
            // For example, with a chart at x 60 and 900 wide, slot 40 gives 60 + 30 * 900 / 241 =
            // 172.03, truncated to 172.
            return (int)(host.Chart.X + (i - 10) * (float)host.Chart.Width / 241);
        }

        private static bool Crosshair(Host host, int x)
        {
            // The column below the top 130 rows must be tag-coloured in all but at most 20 of its
            // Height - 130 rows.
            return Host.Count(host.Render(), Host.Style.TagColor, new Rectangle(x, host.Chart.Y + 130, 1, host.Chart.Height - 130)) > host.Chart.Height - 150;
        }

        /// <summary>The mouse at x lies in the slot that starts there.</summary>
        private static void Move(Host host, MouseButtons button, int x, int y, string handler = "OnMouseMove")
        {
            // One click and a zero delta are passed for every handler, so the same helper serves
            // move, down and up.
            host.Raise(handler, new MouseEventArgs(button, 1, x + 1, y, 0));
        }

        [Fact]
        public void TheCursorFollowsMouseAndKeysWithAReadOut()
        {
            using (Host host = new Host("SH600000"))
            {
                // The read-out box is 120 wide and six 18-pixel rows tall, one pixel inside the
                // chart's top right.
                Rectangle box = new Rectangle(host.Chart.Right - 121, host.Chart.Y + 1, 120, 6 * 18);
                Move(host, MouseButtons.None, X(host, 40), 200);
                Assert.True(Crosshair(host, X(host, 40)));
                Assert.True(Host.Count(host.Render(), Host.Style.TagColor, box) > 100, "read-out");
                // Right steps one slot. Home goes to slot 10, and Left there stays put. End goes
                // to slot 250, the last of the 241 slots counted from 10.
                host.Key(Keys.Right);
                Assert.True(Crosshair(host, X(host, 41)));
                host.Key(Keys.Home);
                Assert.True(Crosshair(host, X(host, 10)));
                host.Key(Keys.Left);
                Assert.True(Crosshair(host, X(host, 10)));
                host.Key(Keys.End);
                Assert.True(Crosshair(host, X(host, 250)));
                host.Raise("OnMouseLeave", System.EventArgs.Empty);
                Assert.False(Crosshair(host, X(host, 250)));

                // In the three-day view, the read-out at the leftmost point differs from the one
                // at the rightmost. The second crop is taken at the chart's left edge, where the
                // test expects the box when the cursor is near the right.
                host.Menu("多日分时图", "最近3日");
                Move(host, MouseButtons.None, host.Chart.X + 20, 200);
                Bitmap first = host.Render().Clone(new Rectangle(box.X + 2, box.Y + 2, 116, 16), PixelFormat);
                Move(host, MouseButtons.None, host.Chart.Right - 20, 200);
                Bitmap last = host.Render().Clone(new Rectangle(host.Chart.X + 3, box.Y + 2, 116, 16), PixelFormat);
                Assert.NotEqual(Pixels(first), Pixels(last));
            }
        }

        private const System.Drawing.Imaging.PixelFormat PixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;

        private static string Pixels(Bitmap bitmap)
        {
            // Flattens the pixels row by row: index i is pixel (i % Width, i / Width). With width
            // 116, i = 120 is (4, 1).
            return string.Join(",", Enumerable.Range(0, bitmap.Width * bitmap.Height).Select(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb()));
        }

        [Fact]
        public void MinesMarkTheShownDaysNewsAndNotesAndShowTheirTitles()
        {
            using (Host host = new Host("SH600000"))
            {
                // The news mark is expected at slot 70 and the note mark at slot 161. The
                // rectangle top is used only for its Y and its 20-pixel height.
                int news = X(host, 70), note = X(host, 161);
                Rectangle top = new Rectangle(0, host.PricePanel.Y, 0, 20);
                Bitmap chart = host.Render();
                Assert.True(Host.Count(chart, Host.Style.OtherColor, new Rectangle(news - 4, top.Y, 9, top.Height)) > 20, "news of the day");
                Assert.True(Host.Count(chart, Host.Style.DefineColors[3], new Rectangle(note - 4, top.Y, 9, top.Height)) > 20, "own note");
                // On a historical day the slot-70 mark disappears while the whole-panel count
                // stays at 49, so the marks follow the shown day.
                Assert.Equal(49, Host.Count(chart, Host.Style.OtherColor, host.PricePanel));

                Move(host, MouseButtons.None, news, 200);
                // Hovering over the mark writes its title in a band 200 pixels wide to the right
                // of the mark.
                Assert.True(Host.Count(host.Render(), Host.Style.OtherColor, new Rectangle(news + 5, top.Y, 200, top.Height)) > 100, "title");

                host.View.TradeDate = new BRITEZA.DBY.Entity.TradeDate(20261210, 9.93f);
                // The mouse leaves so that no title or crosshair adds pixels to the count.
                host.Raise("OnMouseLeave", System.EventArgs.Empty);
                chart = host.Render();
                Assert.Equal(0, Host.Count(chart, Host.Style.OtherColor, new Rectangle(news - 4, top.Y, 9, top.Height)));
                Assert.Equal(49, Host.Count(chart, Host.Style.OtherColor, host.PricePanel));
            }
        }

        [Fact]
        public void AnalysisLinesAreDrawnKeptPerStockSelectedAndDeleted()
        {
            using (Host host = new Host("SH600000"))
            {
                Rectangle area = new Rectangle(host.Chart.X + 150, host.PricePanel.Y + 40, 500, 60);
                // The first tool strip that is not a status strip holds the line-drawing button.
                host.Form.Controls.OfType<ToolStrip>().First(t => !(t is StatusStrip)).Items.Cast<ToolStripItem>().First(i => i.Text == "画线").PerformClick();
                // A press, drag and release from (250, 70) to (650, 90) draws one line across the
                // area. The mouse then leaves so the crosshair is not counted.
                Move(host, MouseButtons.Left, 250, 70, "OnMouseDown");
                Move(host, MouseButtons.Left, 650, 90);
                Move(host, MouseButtons.Left, 650, 90, "OnMouseUp");
                host.Raise("OnMouseLeave", System.EventArgs.Empty);
                Assert.True(Host.Count(host.Render(), Color.Gold, area) > 300);

                // The next code shows no line, and Page Up brings the line back with its code.
                host.Key(Keys.Next);
                Assert.Equal(0, Host.Count(host.Render(), Color.Gold, host.PricePanel));
                host.Key(Keys.Prior);
                Assert.True(Host.Count(host.Render(), Color.Gold, area) > 300, "back with its stock");
                // After the form widens by 200, part of the line is drawn between x 700 and 850.
                host.Form.Width += 200;
                Assert.True(Host.Count(host.Render(), Color.Gold, new Rectangle(700, area.Y, 150, area.Height)) > 100, "follows the resize");
                host.Form.Width -= 200;

                host.Menu("多日分时图", "最近2日");
                Assert.Equal(0, Host.Count(host.Render(), Color.Gold, host.PricePanel));
                host.Menu("多日分时图", "当日分时图");
                // This drag is cut by Down and Up before the release. Afterwards nothing gold lies
                // below the area, so no second line is kept.
                Move(host, MouseButtons.Left, 250, 130, "OnMouseDown");
                Move(host, MouseButtons.Left, 650, 150);
                host.Key(Keys.Down);
                host.Key(Keys.Up);
                Move(host, MouseButtons.Left, 650, 150, "OnMouseUp");
                Assert.Equal(0, Host.Count(host.Render(), Color.Gold, new Rectangle(area.X, area.Bottom, area.Width, 80)));

                // In click-select mode a click on the line at (450, 80) removes all gold from the
                // area. Delete then leaves no white there either.
                host.View.ActionStatus = BRITEZA.DBY.AddIns.ActionStatus.点击选择;
                Move(host, MouseButtons.Left, 450, 80, "OnMouseDown");
                Move(host, MouseButtons.Left, 450, 80, "OnMouseUp");
                host.Raise("OnMouseLeave", System.EventArgs.Empty);
                Assert.Equal(0, Host.Count(host.Render(), Color.Gold, area));
                host.Key(Keys.Delete);
                Assert.Equal(0, Host.Count(host.Render(), Color.White, area));
            }
        }
    }
}
