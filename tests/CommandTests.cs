/*
 * Drives the host form with keys, the mouse wheel, property setters and context-menu clicks. It
 * checks the results against two records: the requests the quote service reports, kept in
 * Host.Requested as code@data, and pixel counts of rendered bitmaps. Each test builds its own Host
 * from a code and, optionally, a trade date and a close. Clearing Requested before an action
 * limits the assertions to what that action asked for.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.MVC.EventBroker;
using Xunit;

namespace RTMin.Tests
{
    public class CommandTests
    {
        [Fact]
        public void SwitchingSecurityRequestsItAndPublishesOnlyFromTheParameterPath()
        {
            using (Host host = new Host("SH600000"))
            {
                // Both view events go into one list so that their order relative to each other can
                // be asserted. Requested is cleared after subscribing, so the request made while
                // the form opened does not count.
                List<string> published = new List<string>();
                host.View.StockChanged += (sender, e) => published.Add(e.Data.ToString());
                host.View.VisibleChanged += (sender, e) => published.Add("visible " + e.Data);
                host.Requested.Clear();

                // Page Down, a wheel step with delta -120 and Page Up each publish one code and
                // request it with @0. The wheel step moves forward like Page Down, and Page Up
                // goes back one.
                host.Key(Keys.Next);
                host.Raise("OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 200, 200, -120));
                host.Key(Keys.Prior);
                Assert.Equal(new[] { "SH600036", "SZ000001", "SH600036" }, published);
                Assert.Equal(new[] { "SH600036@0", "SZ000001@0", "SH600036@0" }, host.Requested);

                // SetStock is the event-broker entry point. It requests the new code but publishes
                // nothing, so published stays at the three switches made above.
                host.View.SetStock(host, new DataEventArgs<StockCode>(StockCode.Parse("SZ000002")));
                Assert.Equal("SZ000002@0", host.Requested.Last());
                Assert.Equal(3, published.Count);

                // While the view is hidden, setting StockCode still publishes the code but
                // requests nothing. Showing the view again sends the request; Distinct collapses
                // any repeats of it to one entry.
                host.View.Visible = false;
                host.Requested.Clear();
                host.View.StockCode = StockCode.Parse("SH510050");
                Assert.Empty(host.Requested);
                host.View.Visible = true;
                Assert.Equal(new[] { "SH510050@0" }, host.Requested.Distinct());
                // Skip(3) drops the three switch entries, leaving the two visibility changes
                // around the code change in the order the setters ran.
                Assert.Equal(new[] { "visible False", "SH510050", "visible True" }, published.Skip(3));
            }
        }

        [Fact]
        public void AHistoricalDayIsMarkedCentredOnItsCloseAndLeftForTheLiveDay()
        {
            // The second and third arguments open the view on a historical trade date with the
            // given close.
            using (Host host = new Host("SH600000", "20261210", "9.93"))
            {
                // A dark-red watermark counts as drawn when more than 500 pixels of the price
                // panel match it within the colour tolerance.
                Color watermark = Color.FromArgb(125, 0, 0);
                Assert.True(Host.Count(host.Render(), watermark, host.PricePanel) > 500);
                // Range / 2 - Offset must equal the given close to three decimals, which is the
                // centring the test name describes.
                Assert.Equal(9.93f, host.PriceScale.Range / 2 - host.PriceScale.Offset, 3);
                Assert.Contains("SH600000@20261210", host.Requested);

                // On a historical day the menu offers the item that returns to the live day. It
                // lacks the multi-day and half-session items, which the other tests use on the
                // live day.
                string[] menu = host.MenuTexts();
                Assert.Contains("当前交易日", menu);
                Assert.DoesNotContain("多日分时图", menu);
                Assert.DoesNotContain("半场走势", menu);
                // Returning to the live day sets TradeDate.Date to 0, requests the code with @0
                // and removes every watermark pixel.
                host.Menu("当前交易日");
                Assert.Equal(0, host.View.TradeDate.Date);
                Assert.Contains("SH600000@0", host.Requested);
                Assert.Equal(0, Host.Count(host.Render(), watermark, host.PricePanel));
            }
        }

        [Fact]
        public void SeveralDaysAreRequestedAndDrawnSideBySide()
        {
            using (Host host = new Host("SH600000"))
            {
                // The row above the chart holds the title. Its tag-colour count on one day is the
                // baseline that the multi-day title is compared with.
                Rectangle header = new Rectangle(0, 0, host.Chart.Right, 17);
                int oneDay = Host.Count(host.Render(), Host.Style.TagColor, header);
                host.Menu("多日分时图", "最近3日");
                Assert.Contains("SH600000@20261210", host.Requested);
                Assert.Contains("SH600000@20261209", host.Requested);
                Bitmap chart = host.Render();
                Rectangle panel = host.PricePanel;
                // Each third of the price panel must hold drawn pixels: inset 5 on the left and
                // cut short 60 before its right edge. For example, with a 900-wide panel, day 1
                // spans X + 305 to X + 545.
                for (int day = 0; day < 3; day++)
                    Assert.True(Host.Count(chart, Host.Style.TagColor, new Rectangle(panel.X + day * panel.Width / 3 + 5, panel.Y, panel.Width / 3 - 60, panel.Height)) > 100);
                Assert.True(Host.Count(chart, Host.Style.TagColor, header) > oneDay + 30, "最近3日分时");

                // Down requests one more, earlier day. After two Ups, switching back to one day
                // requests nothing and restores the baseline title count.
                host.Key(Keys.Down);
                Assert.Contains("SH600000@20261208", host.Requested);
                host.Key(Keys.Up);
                host.Key(Keys.Up);
                host.Requested.Clear();
                host.Menu("多日分时图", "当日分时图");
                Assert.Empty(host.Requested);
                Assert.Equal(oneDay, Host.Count(host.Render(), Host.Style.TagColor, header));

                // The multi-day view also applies to this code, split into halves for two days.
                host.View.StockCode = StockCode.Parse("HKHSIF");
                host.Menu("多日分时图", "最近2日");
                Assert.Contains("HKHSIF@20261210", host.Requested);
                chart = host.Render();
                for (int day = 0; day < 2; day++)
                    Assert.True(Host.Count(chart, Host.Style.TagColor, new Rectangle(panel.X + day * panel.Width / 2 + 5, panel.Y, panel.Width / 2 - 60, panel.Height)) > 100);

                // For this code no context menu appears at all, and Down asks for no extra day.
                host.View.StockCode = StockCode.Parse("EXHSI");
                Assert.Null(host.PopUp());
                host.Requested.Clear();
                host.Key(Keys.Down);
                Assert.Empty(host.Requested);
            }
        }

        [Fact]
        public void HalfDayLimitsAndCallAuctionChangeTheScale()
        {
            using (Host host = new Host("SH600000"))
            {
                Rectangle panel = host.PricePanel;
                // The strip starts at 60% of the panel width and is one sixth wide; with a
                // 900-wide panel it runs from X + 540 to X + 690. Tab empties it and removes the
                // call-auction item, and the half-session item fills it again.
                Rectangle late = new Rectangle(panel.X + panel.Width * 6 / 10, panel.Y, panel.Width / 6, panel.Height);
                Assert.True(Host.Count(host.Render(), Host.Style.TagColor, late) > 20);
                host.Key(Keys.Tab);
                Assert.Equal(0, Host.Count(host.Render(), Host.Style.TagColor, late));
                Assert.DoesNotContain("集合竞价", host.MenuTexts());
                host.Menu("半场走势");
                Assert.True(Host.Count(host.Render(), Host.Style.TagColor, late) > 20);

                // The bottom quarter of the price panel holds line pixels until the limit-scale
                // item sets Range to 2. With a historical date and close the Range becomes 0.26,
                // and the default TradeDate is restored afterwards.
                Rectangle bottom = new Rectangle(panel.X, panel.Bottom - panel.Height / 4, panel.Width, panel.Height / 4);
                Assert.True(Host.Count(host.Render(), Host.Style.TagColor, bottom) > 20);
                host.Menu("涨跌停坐标");
                Assert.Equal(0, Host.Count(host.Render(), Host.Style.TagColor, bottom));
                Assert.Equal(2f, host.PriceScale.Range, 3);
                host.View.TradeDate = new TradeDate(20261210, 9.93f);
                host.Render();
                Assert.Equal(0.26f, host.PriceScale.Range, 3);
                host.View.TradeDate = new TradeDate();

                // Shadow-colour pixels appear in the price panel only once the call-auction item
                // is chosen.
                Assert.Equal(0, Host.Count(host.Render(), Host.Style.ShadowColor, panel));
                host.Menu("集合竞价");
                Assert.True(Host.Count(host.Render(), Host.Style.ShadowColor, panel) > 1000);

                // The limit-scale item is not offered for this code.
                host.View.StockCode = StockCode.Parse("SZ301999");
                Assert.DoesNotContain("涨跌停坐标", host.MenuTexts());
            }
        }

        [Fact]
        public void EnterLoadsTheKLinePage()
        {
            using (Host host = new Host("SH600000"))
            {
                // Enter leaves KLine.xml in the form's status text.
                host.Key(Keys.Enter);
                Assert.Equal("KLine.xml", host.Form.Status.Text);
            }
        }
    }
}
