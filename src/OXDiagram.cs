/*
 * Draws the cursor, a crosshair at the owner's current slot plus a read-out box of that slot's
 * date, time, price, change, average price and volume. Vernier turns on on mouse move or on the
 * Left, Right, Home and End keys, and turns off when the mouse leaves the chart. Reset, Init and
 * DrawElement do nothing; all drawing happens in DrawActiveObject, which draws only while Vernier
 * is on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Client.Common;
using BRITEZA.DBY.Controls;

namespace BRITEZA.DBY.AddIns
{
    /// <summary>
    /// The cursor: a crosshair at the owner's current slot and a read-out of that slot. It is on while the
    /// mouse is over the chart or after a cursor key, and off once the mouse leaves the chart.
    /// </summary>
    class OXDiagram : IDiagram
    {
        private readonly RTMinDiagram owner;

        public OXDiagram(JChart chart, RTMinDiagram owner)
        {
            this.owner = owner;
            chart.MouseMove += delegate { Vernier = true; };
            chart.MouseLeave += delegate
            {
                Vernier = false;
                // The active layer is redrawn after Vernier clears, so the crosshair disappears
                // right away.
                chart.DrawActiveObjects();
            };
            chart.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
                    Vernier = true;
            };
        }

        public bool Vernier { get; set; }

        public void Reset(StockData sd)
        {
        }

        public void Init(MinuteDataItem[] items, StockData sd, XYStatus xyStatus)
        {
        }

        public void DrawElement(int ii, int x, float w, Style style, Graphics g)
        {
        }

        public void DrawActiveObject(Action<Rectangle> cacheRectange, Style style, Graphics g)
        {
            StockData sd = StockDA.Get(owner.StockCode);
            // Both the owner's data and the stock's entry in the quote cache are needed for the
            // read-out.
            if (!Vernier || owner.Data == null || sd == null)
                return;
            XYStatus xy = owner.XYStatus;
            PortionInfo price = owner.Portions[0];
            int x = XYUtility.GetX(owner.CurrentIndex, xy.N, xy.Offset, owner.Bounds);
            MinuteDataItem item = owner.GetCurrentItemData();
            style.DrawVLine(x, owner.Bounds, style.TagColor, g);
            // A slot with no price yet (LastPx 0) gets only the vertical line.
            if (item.LastPx > 0)
                style.DrawHLine(XYUtility.GetY(item.LastPx, price.Range, price.Offset, price.Bounds), owner.Bounds, style.TagColor, g);

            StockInfo si = sd.Get<StockInfo>();
            // A past day uses TradeDate's PrePrice; the live day uses StockInfo's PrevClosePx.
            float prePrice = owner.TradeDate.Date > 0 ? owner.TradeDate.PrePrice : si.PrevClosePx;
            // Change is 0 for a slot with no price, and the percentage is 0 when the previous
            // close is 0. Example: LastPx 10.5 and prePrice 10 give 0.50 and 5.00%.
            float change = item.LastPx > 0 ? item.LastPx - prePrice : 0;
            // This builds a format such as "F2" for two decimals. In the lines below, the date is
            // a yyyyMMdd number shown with dashes, and {0:0#:##} shows an HHmm of 930 as "09:30".
            string f = "F" + si.Decimals;
            string[] lines =
            {
                string.Format("{0:0000-00-00}", owner.TradeDate.Date > 0 ? owner.TradeDate.Date : owner.GetCurrentDateEx()),
                string.Format("时间 {0:0#:##}", item.TimeStamp),
                "价格 " + item.LastPx.ToString(f),
                string.Format("涨跌 {0} {1:F2}%", change.ToString(f), prePrice == 0 ? 0 : change / prePrice * 100),
                "均价 " + item.AveragePx.ToString(f),
                "成交量 " + item.Volume
            };
            // The box is 120 pixels wide, one row high per line, and placed at the top-left
            // corner.
            RectangleF box = new RectangleF(owner.Bounds.X + 1, owner.Bounds.Y + 1, 120, lines.Length * style.RowHeight);
            // When the crosshair is within 10 pixels of the box's right edge, the box moves to the
            // top-right corner so it does not cover the cursor.
            if (x < box.Right + 10)
                box.X = owner.Bounds.Right - box.Width - 1;
            style.FillRectangle(box, style.BackColor, g);
            style.DrawRectangle(box, style.ForeColor, g);
            for (int i = 0; i < lines.Length; i++)
            {
                style.DrawString(lines[i], style.TagColor, new RectangleF(box.X + 2, box.Y + i * style.RowHeight + 2, 0, 0), g);
            }
            cacheRectange(Rectangle.Ceiling(box));
        }
    }
}
