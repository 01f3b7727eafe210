using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Client.Common;
using BRITEZA.DBY.Controls;

namespace BRITEZA.DBY.AddIns
{
    /// <summary>
    /// The lower index panel. With IsUdsEnabled it is the up/down count chart (涨跌家数): per slot, how many
    /// stocks stand above and below their previous close, from udsData.
    /// </summary>
    class IndexPortionDiagram
    {
        public delegate void SetRange(ref float maxValue, ref float minValue);

        public StockUpDownStatData[] udsData;
        private readonly PortionInfo portion = new PortionInfo();

        public IndexPortionDiagram(JChart chart)
        {
        }

        public bool IsUdsEnabled { get; set; }

        public string IdxName
        {
            get { return IsUdsEnabled ? "涨跌家数" : string.Empty; }
        }

        public PortionInfo Portion
        {
            get { return portion; }
        }

        public void SetBounds(RectangleF bounds)
        {
            portion.Bounds = bounds;
        }

        /// <summary>Drops the counts of the stock shown before.</summary>
        public void Reset()
        {
            udsData = null;
        }

        /// <summary>The indicator engine's panel indicators are not rebuilt; the up/down chart needs none.</summary>
        public void CalculateIdx(IRealTimeDataMgr.IRealTimeDataMgr dataMgr)
        {
        }

        /// <summary>The range from the counts, starting from what sr sets.</summary>
        public void InitRange(MinuteDataItem[] items, StockData sd, XYStatus xyStatus, SetRange sr)
        {
            float max = 0, min = 0;
            sr(ref max, ref min);
            if (udsData == null || udsData.Length == 0)
            {
                portion.Range = 0;
                return;
            }
            foreach (StockUpDownStatData d in udsData)
            {
                max = Math.Max(max, Math.Max(d.UpCount, d.DownCount));
                min = Math.Min(min, Math.Min(d.UpCount, d.DownCount));
            }
            portion.Range = (max - min) * 1.1f + 1;
            portion.Offset = -min;
        }

        /// <summary>The slot of the count's time: the counts are of the live day, the last block of the chart.</summary>
        private static int Slot(XYStatus xyStatus, int time)
        {
            int[] times = DataUtility.RTMinTimes(ExchangeType.ShenZhen);
            return xyStatus.Count - times.Length + Array.IndexOf(times, time);
        }

        public void Draw(bool vernier, XYStatus xyStatus, Style style, Graphics g)
        {
            if (!IsUdsEnabled || udsData == null)
                return;
            style.DrawString(IdxName, style.TagColor, new RectangleF(portion.Bounds.X + 2, portion.Bounds.Y + 2, 0, 0), g);
            using (GraphicsPath up = new GraphicsPath())
            using (GraphicsPath down = new GraphicsPath())
            {
                foreach (StockUpDownStatData d in udsData)
                {
                    int slot = Slot(xyStatus, d.Time);
                    if (slot < xyStatus.Offset || slot > xyStatus.End)
                        continue;
                    float x = XYUtility.GetX(slot, xyStatus.N, xyStatus.Offset, portion.Bounds);
                    float y = XYUtility.GetY(d.UpCount, portion.Range, portion.Offset, portion.Bounds);
                    up.AddLine(x, y, x, y);
                    y = XYUtility.GetY(d.DownCount, portion.Range, portion.Offset, portion.Bounds);
                    down.AddLine(x, y, x, y);
                }
                style.DrawPath(g, up, style.UpColor);
                style.DrawPath(g, down, style.DownColor);
            }
        }

        /// <summary>The counts at the cursor's slot.</summary>
        public void DrawActiveObject(bool vernier, XYStatus xyStatus, Action<Rectangle> cacheRectange, Style style, Graphics g)
        {
            if (!vernier || !IsUdsEnabled || udsData == null)
                return;
            StockUpDownStatData d = Array.Find(udsData, u => Slot(xyStatus, u.Time) == xyStatus.Current);
            if (d.Time == 0)
                return;
            RectangleF box = new RectangleF(portion.Bounds.Right - 140, portion.Bounds.Y + 1, 139, style.RowHeight);
            style.FillRectangle(box, style.BackColor, g);
            style.DrawString("涨 " + d.UpCount, style.UpColor, new RectangleF(box.X + 2, box.Y + 2, 0, 0), g);
            style.DrawString("跌 " + d.DownCount, style.DownColor, new RectangleF(box.X + 70, box.Y + 2, 0, 0), g);
            cacheRectange(Rectangle.Ceiling(box));
        }
    }
}
