/*
 * Checks overlays of other securities, order-book layers that need a higher data level, an index's
 * leading line, and a panel of up and down counts. Each check opens context-menu items on a Host
 * and counts coloured pixels. Pick queues a timer that fills the first field of the next modal
 * InputForm and clicks its accept button, so it must be called before the menu click that opens
 * the dialog.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BRITEZA.DBY.Client.Common;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Entity.Interface;
using Xunit;

namespace RTMin.Tests
{
    public class LayerTests
    {
        private static void Pick(string code)
        {
            // OnDialog polls every 50 ms, so its tick runs inside the modal loop that the menu
            // click starts.
            Host.OnDialog(dialog =>
            {
                ((InputForm)dialog).Fields[0].Text = code;
                ((Button)dialog.AcceptButton).PerformClick();
            });
        }

        [Fact]
        public void OverlaysAreDrawnAtTheSameChangeNamedAndRemoved()
        {
            using (Host host = new Host("SH600000"))
            {
                Rectangle header = new Rectangle(0, 0, host.Chart.Right, 17);
                // The market overlay requests SH000001 and the picked overlay requests SZ000001.
                // They are drawn in DefineColors[1] and [2], both in the panel and in the title
                // row, and the scale Range drops below 1.
                host.Menu("叠加品种", "大盘");
                Assert.Contains("SH000001@0", host.Requested);
                Pick("SZ000001");
                host.Menu("叠加品种", "选择");
                Assert.Contains("SZ000001@0", host.Requested);
                Bitmap chart = host.Render();
                Assert.True(Host.Count(chart, Host.Style.DefineColors[1], host.PricePanel) > 200);
                Assert.True(Host.Count(chart, Host.Style.DefineColors[2], host.PricePanel) > 200);
                Assert.True(Host.Count(chart, Host.Style.DefineColors[1], header) > 20 && Host.Count(chart, Host.Style.DefineColors[2], header) > 20);
                Assert.True(host.PriceScale.Range < 1, "rescaled to the stock's previous close");

                // Picking the same code again, or the code XX, requests nothing. The delete
                // submenu lists the all-entry followed by the two overlays.
                host.Requested.Clear();
                Pick("SZ000001");
                host.Menu("叠加品种", "选择");
                Pick("XX");
                host.Menu("叠加品种", "选择");
                Assert.Empty(host.Requested);
                Assert.Equal(new[] { "全部", "上证指数", "平安银行" }, host.MenuTexts("删除叠加"));

                // After the code changes, the market overlay requests SZ399001 rather than
                // SH000001.
                host.View.StockCode = StockCode.Parse("SZ000002");
                Assert.Contains("SZ399001@0", host.Requested);
                Assert.DoesNotContain("SH000001@0", host.Requested);
                // Deleting the picked overlay removes colour 2 and keeps colour 1, and the
                // all-entry then removes the rest.
                host.Menu("删除叠加", "平安银行");
                chart = host.Render();
                Assert.Equal(0, Host.Count(chart, Host.Style.DefineColors[2], host.PricePanel));
                Assert.True(Host.Count(chart, Host.Style.DefineColors[1], host.PricePanel) > 200);
                host.Menu("删除叠加", "全部");
                Assert.Equal(0, Host.Count(host.Render(), Host.Style.DefineColors[1], host.PricePanel));

                // Overlays are added until the menu stops offering the add item. The delete
                // submenu then holds DefineColors.Length - 1 overlays plus the all-entry; with
                // five colours, that is four overlays and five texts.
                foreach (string code in new[] { "SH600000", "SH600036", "SZ000001", "SH510050", "SZ399300" })
                {
                    if (!host.MenuTexts().Contains("叠加品种"))
                        break;
                    Pick(code);
                    host.Menu("叠加品种", "选择");
                }
                host.Render();
                Assert.Equal(Host.Style.DefineColors.Length - 1, host.MenuTexts("删除叠加").Length - 1);

                // On a historical day the overlay menu item is not offered.
                host.View.TradeDate = new TradeDate(20261210, 9.93f);
                Assert.DoesNotContain("叠加品种", host.MenuTexts());
            }
        }

        [Fact]
        public void OrderTicketLayersNeedTheInstitutionLevelAndDrawTheBookAverages()
        {
            using (Host host = new Host("SH600000"))
            {
                // The order-book item appears only at the institution data level. Choosing it
                // sends command 32, after which item 10 of the stored averages has an offer price
                // of 10.06.
                Assert.DoesNotContain("盘口隧道", host.MenuTexts());
                host.Form.Remoting.Identity.Right.DataLevel = UserDataLevel.机构;
                host.Menu("盘口隧道");
                Assert.Contains("command32", host.Requested);
                Assert.Equal(10.06f, StockDA.Get(StockCode.Parse("SH600000")).Get<OrderTicketsAverageItem[]>()[10].AvgOfferPrice, 2);
                Bitmap chart = host.Render();
                // The average offer is drawn in the down colour and the bid in the up colour, both
                // in the price panel, and nothing up-coloured appears in the volume panel.
                Assert.True(Host.Count(chart, Host.Style.DownColor, host.PricePanel) > 200, "average offer price");
                Assert.True(Host.Count(chart, Host.Style.UpColor, host.PricePanel) > 200, "average bid price");
                Assert.Equal(0, Host.Count(chart, Host.Style.UpColor, host.VolumePanel));

                // Choosing the item again clears the price panel, and the other layer draws the
                // offer and bid quantities in the volume panel.
                host.Menu("盘口隧道");
                host.Menu("操盘线");
                chart = host.Render();
                Assert.Equal(0, Host.Count(chart, Host.Style.UpColor, host.PricePanel));
                Assert.True(Host.Count(chart, Host.Style.DownColor, host.VolumePanel) > 200, "offer quantity");
                Assert.True(Host.Count(chart, Host.Style.UpColor, host.VolumePanel) > 200, "bid quantity");
            }
        }

        [Fact]
        public void AnIndexDrawsItsLeadingLineFromThePreviousClose()
        {
            using (Host host = new Host("SH000001"))
            {
                Bitmap chart = host.Render();
                // Up-coloured and down-coloured pixels together must exceed 300 in the price
                // panel.
                Assert.True(Host.Count(chart, Host.Style.UpColor, host.PricePanel) + Host.Count(chart, Host.Style.DownColor, host.PricePanel) > 300);
            }
        }

        [Fact]
        public void Csi300ShowsTheUpDownCountPanel()
        {
            using (Host host = new Host("SZ399300"))
            {
                // Command 60 is requested when the view opens. A response with Usable false and an
                // empty body is then passed to OnResponsed directly.
                Assert.Contains("command60", host.Requested);
                host.View.OnResponsed(host, new ResponseEventArgs<ResponseData>(new ResponseData { Command = 60, Usable = false, Body = new byte[0] }));
                // The count panel takes the bottom quarter of the chart, inset by one or two
                // pixels.
                Rectangle panel = new Rectangle(host.Chart.X + 1, host.Chart.Bottom - host.Chart.Height / 4 + 2, host.Chart.Width - 2, host.Chart.Height / 4 - 3);
                Bitmap chart = host.Render();
                Assert.True(Host.Count(chart, Host.Style.UpColor, panel) > 200, "up count");
                Assert.True(Host.Count(chart, Host.Style.DownColor, panel) > 200, "down count");
                Rectangle readOut = new Rectangle(panel.Right - 140, panel.Y, 140, 18);
                int before = Host.Count(chart, Host.Style.UpColor, readOut);
                // Moving the mouse at x 300 in the panel adds more than 10 up-coloured pixels to
                // the 140-wide read-out at its top right.
                host.Raise("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 300, panel.Y + 50, 0));
                Assert.True(Host.Count(host.Render(), Host.Style.UpColor, readOut) > before + 10);

                // The panel shows nothing up-coloured for the other index code.
                host.View.StockCode = StockCode.Parse("SZ399001");
                Assert.Equal(0, Host.Count(host.Render(), Host.Style.UpColor, panel));
            }
        }
    }
}
