/*
 * Marks each slot of the shown day that has an information item with a small square at the top of
 * the price panel. While the cursor is on, it shows that slot's item title in a box beside the
 * crosshair. Items are read from the stock's temp data under kind and reloaded on every Reset or
 * Init. An item matches a slot by yyyyMMdd date and HHmm time. DefineNewsMineDiagram reuses this
 * class with the key "mines", row 1 and its own colour, and row shifts both the squares and the
 * title box downward.
 */
using System;
using System.Drawing;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Client.Common;
using BRITEZA.DBY.Controls;

namespace BRITEZA.DBY.AddIns
{
    /// <summary>
    /// Information mines (信息地雷): a marker at the top of the price panel at each slot of the shown day
    /// that has a news item of the stock; the cursor on a marker shows its title.
    /// </summary>
    class NewsMineDiagram : IDiagram
    {
        private readonly RTMinDiagram owner;
        private readonly string kind;
        private readonly int row;
        /// <summary>
        /// This is null when the stock has no data under kind, and Find then returns null.
        /// </summary>
        private InfoMine[] mines;

        public NewsMineDiagram(JChart chart, RTMinDiagram owner)
            : this(owner, "news", 0)
        {
        }

        protected NewsMineDiagram(RTMinDiagram owner, string kind, int row)
        {
            this.owner = owner;
            this.kind = kind;
            this.row = row;
        }

        protected virtual Color GetColor(Style style)
        {
            return style.OtherColor;
        }

        public void Reset(StockData sd)
        {
            mines = sd.GetTempData<InfoMine[]>(kind);
        }

        public void Init(MinuteDataItem[] items, StockData sd, XYStatus xyStatus)
        {
            Reset(sd);
        }

        private InfoMine Find(int date, int time)
        {
            return mines == null ? null : Array.Find(mines, m => m.Date == date && m.Time == time);
        }

        public void DrawElement(int ii, int x, float w, Style style, Graphics g)
        {
            // A past day uses TradeDate.Date; the live day uses the market's OrigDate. ii indexes
            // the exchange's minute-time table to get the slot's HHmm.
            int date = owner.TradeDate.Date > 0 ? owner.TradeDate.Date : StockDA.Get(owner.StockCode.Exchange).OrigDate;
            if (Find(date, DataUtility.RTMinTimes(owner.StockCode.Exchange)[ii]) != null)
            {
                // The square is 7×7 pixels, centred near x, and each row moves it 9 pixels down.
                style.FillRectangle(new RectangleF(x - 3, owner.Portions[0].Bounds.Y + 2 + row * 9, 7, 7), GetColor(style), g);
            }
        }

        public void DrawActiveObject(Action<Rectangle> cacheRectange, Style style, Graphics g)
        {
            if (!owner.Vernier)
                return;
            // The live day here takes the owner's current date, and the time comes from the cursor
            // slot's TimeStamp.
            InfoMine mine = Find(owner.TradeDate.Date > 0 ? owner.TradeDate.Date : owner.GetCurrentDateEx(), owner.GetCurrentItemData().TimeStamp);
            if (mine != null)
            {
                XYStatus xy = owner.XYStatus;
                SizeF size = g.MeasureString(mine.Title, style.DefaultFont);
                RectangleF box = new RectangleF(XYUtility.GetX(owner.CurrentIndex, xy.N, xy.Offset, owner.Bounds) + 6,
                    owner.Portions[0].Bounds.Y + 2 + row * (style.RowHeight + 2), size.Width + 4, style.RowHeight);
                // Past the right edge, the box flips to the left: X becomes x+6−width−12, so the
                // box ends 6 pixels left of the crosshair.
                if (box.Right > owner.Bounds.Right)
                    box.X -= box.Width + 12;
                style.FillRectangle(box, style.BackColor, g);
                style.DrawRectangle(box, GetColor(style), g);
                style.DrawString(mine.Title, GetColor(style), new RectangleF(box.X + 2, box.Y + 2, 0, 0), g);
                // Rectangle.Ceiling rounds the box outward to whole pixels before it is passed to
                // the caller's callback.
                cacheRectange(Rectangle.Ceiling(box));
            }
        }
    }

    /// <summary>The user's own notes (mines.txt) as information mines, in their own colour and row.</summary>
    class DefineNewsMineDiagram : NewsMineDiagram
    {
        public DefineNewsMineDiagram(JChart chart, RTMinDiagram owner)
            : base(owner, "mines", 1)
        {
        }

        protected override Color GetColor(Style style)
        {
            return style.DefineColors[3];
        }
    }
}
