/*
 * Draws the stock's price alarms as dashed horizontal lines across the price panel, but only on
 * the live day and only once the panel has a price range. The first alarm price, the upper one
 * kept by AlarmStockManage, gets the up colour; any other price gets the down colour.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Client.Common;
using BRITEZA.DBY.Controls;

namespace BRITEZA.DBY.AddIns
{
    /// <summary>The price alarms (价位预警) of the stock as dashed lines across the price panel, on the live day.</summary>
    class AlarmDiagram : IRTMinDiagram
    {
        private readonly RTMinDiagram owner;

        public AlarmDiagram(JChart chart, RTMinDiagram owner)
        {
            this.owner = owner;
        }

        public void Draw(StockCode stockCode, Style style, Graphics g)
        {
            float[] prices = AlarmStockManage.GetAlarmPrices(stockCode);
            PortionInfo price = owner.Portions[0];
            // A TradeDate.Date above 0 means a past day is shown. A zero range leaves no scale to
            // map prices onto.
            if (prices == null || owner.TradeDate.Date > 0 || price.Range == 0)
                return;
            for (int i = 0; i < prices.Length; i++)
            {
                float y = XYUtility.GetY(prices[i], price.Range, price.Offset, price.Bounds);
                // A price outside the panel's current scale is skipped, so its line is never drawn
                // outside the panel.
                if (y >= price.Bounds.Top && y <= price.Bounds.Bottom)
                    style.DrawHLine(y, price.Bounds, i == 0 ? style.UpColor : style.DownColor, DashStyle.Dash, g);
            }
        }
    }
}
