/*
 * xUnit tests that drive a chart view's context menu through a Host wrapper for one stock code and
 * check what each menu item does: a group dialog that loads a quote table, an own-stock list saved
 * to a file, and price alarms that are stored and then drawn on the chart. Each test finally
 * changes the view and checks that the item leaves the menu.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BRITEZA.DBY.Client.Common;
using BRITEZA.DBY.Entity;
using Xunit;

namespace RTMin.Tests
{
    public class MenuTests
    {
        [Fact]
        public void ChoosingAGroupOfTheStockLoadsItsQuoteTable()
        {
            using (Host host = new Host("SH600000"))
            {
                host.Menu("所属板块");
                GroupOfStockFrm form = Application.OpenForms.OfType<GroupOfStockFrm>().Single();
                ListBox list = form.Controls.OfType<ListBox>().Single();
                // The second entry is picked, and the status then shows group=2.
                Assert.Equal(new[] { "银行", "沪深300成份" }, list.Items.Cast<object>().Select(i => i.ToString()));
                list.SelectedIndex = 1;
                ((Button)form.AcceptButton).PerformClick();
                Assert.Equal("QuoteTable.xml?group=2", host.Form.Status.Text);

                // After switching to this code, the group item must no longer be offered.
                host.View.StockCode = StockCode.Parse("SH000001");
                Assert.DoesNotContain("所属板块", host.MenuTexts());
            }
        }

        [Fact]
        public void AddingToOwnStocksSavesTheCodeOnce()
        {
            using (Host host = new Host("SH600000"))
            {
                host.Menu("加入到自选股");
                // The item is chosen twice but the file must hold the code once.
                host.Menu("加入到自选股");
                Assert.Equal(new[] { "SH600000" }, File.ReadAllLines(Path.Combine(host.Folder, "userdefine.txt")));
            }
        }

        [Fact]
        public void APriceAlarmIsKeptOnlyFromTwoNumbersAndDrawnAcrossThePricePanel()
        {
            using (Host host = new Host("SZ000002"))
            {
                // Both alarm prices sit a quarter range around this value, e.g. Range 8 and Offset
                // 2 give 2, 4 and 0.
                float prePrice = host.PriceScale.Range / 2 - host.PriceScale.Offset;
                string upper = (prePrice + host.PriceScale.Range / 4).ToString(), lower = (prePrice - host.PriceScale.Range / 4).ToString();
                // The rounds are an empty lower field, a cancelled dialog, and then both prices.
                foreach (string[] fields in new[] { new[] { upper, "" }, null, new[] { upper, lower } })
                {
                    Host.OnDialog(dialog =>
                    {
                        InputForm input = (InputForm)dialog;
                        if (fields == null)
                        {
                            ((Button)dialog.CancelButton).PerformClick();
                            return;
                        }
                        input.Fields[0].Text = fields[0];
                        input.Fields[1].Text = fields[1];
                        ((Button)dialog.AcceptButton).PerformClick();
                    });
                    host.Menu("价位预警");
                    // Only the last round must leave an alarm stored.
                    Assert.Equal(fields != null && fields[1] == lower, AlarmStockManage.GetAlarmPrices(host.View.StockCode) != null);
                }
                var chart = host.Render();
                // More than 200 pixels in each colour show that both alarm lines were drawn.
                Assert.True(Host.Count(chart, Host.Style.UpColor, host.PricePanel) > 200, "upper alarm");
                Assert.True(Host.Count(chart, Host.Style.DownColor, host.PricePanel) > 200, "lower alarm");

                host.View.TradeDate = new TradeDate(20261210, prePrice);
                Assert.DoesNotContain("价位预警", host.MenuTexts());
            }
        }
    }
}
