/*
 * Renders the intraday minute chart onto a Graphics. Draw clears the background, stamps a large
 * date watermark for a historical day, and draws the grid and axis labels through DrawCoordinate
 * and DrawCoordinateBase. It then draws the header and the price, average, volume, order-ticket,
 * holdings and add-on series. ForEach walks the visible slot window in xyStatus and gives each
 * callback a pixel x, an absolute index into items and a per-day index. Points collect in
 * GraphicsPath objects that are stroked and disposed in a finally block. All scaling comes from
 * the Range, Offset and Bounds in portions and piHold, so the layout Init must run before Draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Client.Common;
using BRITEZA.IRealTimeDataMgr;
using BRITEZA.DBY.Entity.Interface;
using BRITEZA.DBY.Controls;
using BRITEZA.IndexCenterCore.Common;
using StockInfo = BRITEZA.DBY.Entity.StockInfo;

namespace BRITEZA.DBY.AddIns
{
    partial class RTMinDiagram
    {
        /// <summary>
        /// Callback for one visible slot: x is its pixel column, i its absolute index into items,
        /// and ii the per-day index used for order tickets, add-on data, lxItems and the overlay
        /// diagrams.
        /// </summary>
        private delegate void SlotAction(int x, int i, int ii);
        /// <summary>
        /// Callback for one vertical grid column: i is the column number within a day, iDay the
        /// day's position in tradeDateList and x the column's pixel position, so the caller can
        /// write a time-axis label there.
        /// </summary>
        private delegate void DrawTagX(int i, int iDay, float x);
        
        /// <summary>
        /// Returns list[i] when the index is inside the list, and -1 when i is negative, the list
        /// is null or i is past the end; callers must read -1 as "no position".
        /// </summary>
        private float GetX(int i, IList<float> list)
        {
            if (i >= 0 && list != null && list.Count > i)
            {
                return list[i];
            }
            else
            { 
                return -1;
            }
        }

        private void ForEach(SlotAction action)
        {
            // Runs from Offset, or from 0 when Offset is negative, through End inclusive, so only
            // the slots in the current window are visited.
            for (int i = xyStatus.Offset > 0 ? xyStatus.Offset : 0; i <= xyStatus.End; i++)
            {
                int x = XYUtility.GetX(i, xyStatus.N, xyStatus.Offset, bounds);
                // Hong Kong multi-day views use i % N, and Hong Kong single-day views use i. Other
                // exchanges add back the ten leading slots that the layout drops when it packs
                // several days, e.g. N=241 and i=250 give 250 % 241 + 10 = 19. A single day keeps
                // those slots in items, so i is used unchanged.
                int ii = stockCode.Exchange == ExchangeType.Hong_Kong ? (Days > 1 ? i % N : i) : (Days > 1 ? i % N + 10 : i);
                action(x, i, ii);
            }
        }

        /// <summary>
        /// Each overlay diagram draws its transient object and reports the rectangles it painted
        /// through cacheRectange. The index panel does the same only while it is shown.
        /// </summary>
        public void DrawActiveObjects(Graphics g, Action<Rectangle> cacheRectange)
        {
            foreach (IDiagram diagram in diagramList)
            {
                diagram.DrawActiveObject(cacheRectange, style, g);
            }
            if (isShowIndex)
            {
                // Reads the vernier flag from the third entry of diagramList, which the
                // constructor fills with the OXDiagram. If the list is reordered, the as-cast
                // gives null here.
                indexPortionDiagram.DrawActiveObject((diagramList[2] as OXDiagram).Vernier, xyStatus, cacheRectange, style, g);
            }
        }

        /// <summary>
        /// Draws the grid and labels for the price panel, split into an upper and a lower half,
        /// then for the volume panel with the time axis, and last for the index panel when it is
        /// shown.
        /// </summary>
        private void DrawCoordinate(Graphics g)
        {
            PortionInfo portion1 = portions[0];
            // Upper half of the price panel. Prices above the previous close are labelled here in
            // UpColor; the lower half follows after mBounds is moved.
            RectangleF mBounds = new RectangleF(portion1.Bounds.X, portion1.Bounds.Y, portion1.Bounds.Width, portion1.Bounds.Height / 2f);
            float h = style.RowHeight;
            StockInfo si = sd.Get<StockInfo>();
            float prePrice;
            // A historical day recovers the previous close from the axis. Init stores Offset =
            // Range/2 - prePrice, so Range/2 - Offset gives it back. For example, prePrice 10 and
            // Range 2 store Offset -9, and 1 - (-9) = 10.
            if (TradeDate.Date != 0)
            {
                prePrice = portions[0].Range / 2f - portions[0].Offset;
            }
            else
            {
                prePrice = si.PrevClosePx;
            }
            DrawCoordinateBase(g, mBounds,
               delegate(float y)
               {
                   float p;
                   // A zero or infinite price range gives every label the value 0 instead of the
                   // result of XYUtility.GetData on a degenerate scale.
                   if (!(float.IsInfinity(portions[0].Range) || portions[0].Range.Equals(0f)))
                   {
                       p = XYUtility.GetData(y, portions[0].Range, portions[0].Offset, portions[0].Bounds);
                   }
                   else
                   {
                       p = 0f;
                   }
                   // Builds a format such as "{0:F2}" from the stock's Decimals, or "{0:F0}" for
                   // an index. The price is right-aligned against the left edge of the panel at
                   // the grid line's y.
                   style.DrawString(string.Format("{0:F" + (si.IsIndex ? 0 : si.Decimals) + "}", p), style.UpColor,
                       new RectangleF(mBounds.X, y - h / 2f, 0, 0),
                       StringAlignment.Far, g);
                   // The percent change from prePrice goes just right of the panel. A label value
                   // of 0 shows 0% and does not divide.
                   style.DrawString(string.Format("{0:F2}%", p == 0 ? 0f : (p - prePrice) / prePrice * 100f), style.UpColor,
                       new RectangleF(mBounds.Right, y - h / 2f, 0, 0), g);
               }, null);
            // Moves the rectangle down by its own height to the lower half. The second callback
            // captures the same mBounds variable, so its labels use the moved rectangle.
            mBounds.Y = mBounds.Y + mBounds.Height;
            DrawCoordinateBase(g, mBounds,
               delegate(float y)
               {
                   float p;
                   if (!(float.IsInfinity(portions[0].Range) || portions[0].Range.Equals(0f)))
                   {
                       p = XYUtility.GetData(y, portions[0].Range, portions[0].Offset, portions[0].Bounds);
                   }
                   else
                   {
                       p = 0f;
                   }
                   // In the lower half, a value equal to prePrice is drawn in EqualColor and any
                   // other value in DownColor.
                   style.DrawString(string.Format("{0:F" + (si.IsIndex ? 0 : si.Decimals) + "}", p),
                       (p.Equals(prePrice) ? style.EqualColor : style.DownColor),
                       new RectangleF(mBounds.X, y - h / 2f, 0, 0),
                       StringAlignment.Far, g);
                   // Math.Abs keeps the lower-half percentages positive, because the colour
                   // already shows the side. For example, p 9.5 against prePrice 10 prints 5.00%.
                   style.DrawString(string.Format("{0:F2}%", p == 0 ? 0f : Math.Abs(p - prePrice) / prePrice * 100f),
                       (p.Equals(prePrice) ? style.EqualColor : style.DownColor),
                       new RectangleF(mBounds.Right, y - h / 2f, 0, 0), g);
               }, null);
            // Volume panel: the y callback labels volumes on the left, and the x callback writes
            // the time or date tags below the whole chart area.
            DrawCoordinateBase(g, portions[1].Bounds,
                delegate(float y)
                {
                    // The volume axis always starts at zero (offset 0), and a zero range gives 0
                    // for every label.
                    float p = portions[1].Range == 0 ? 0 : XYUtility.GetData(y, portions[1].Range, 0, portions[1].Bounds);
                    string tag = string.Empty;
                    // Labels over 10^8 are divided by 10^8 with two decimals and the 亿 suffix.
                    // Over 10^6 they are divided by 10^4 with no decimals and the 万 suffix, and
                    // over 10^4 the same with two decimals. For example, 2,500,000 gives "250万"
                    // and 35,000 gives "3.50万".
                    if (p > 100000000)
                    {
                        tag = String.Format("{0:F2}亿", p / 100000000f);
                    }
                    else if (p > 10000)
                    {
                        if (p > 1000000)
                        {
                            tag = String.Format("{0:F0}万", p / 10000f);
                        }
                        else
                        {
                            tag = String.Format("{0:F2}万", p / 10000f);
                        }
                    }
                    else
                    {
                        tag = String.Format("{0:F0}", p);
                    }
                    style.DrawString(tag, style.VolumeColor, new RectangleF(portions[1].Bounds.X, y - h / 2f, 0, 0), StringAlignment.Far, g);
                    // Hong Kong stocks also get a holdings scale on the right edge, from piHold's
                    // range and offset, using the same unit rules and OtherColor.
                    if (stockCode.Exchange == ExchangeType.Hong_Kong) {
                        p = piHold.Range == 0 ? 0 : XYUtility.GetData(y, piHold.Range, piHold.Offset, portions[1].Bounds);
                        tag = string.Empty;
                        if (p > 100000000)
                        {
                            tag = String.Format("{0:F2}亿", p / 100000000f);
                        }
                        else if (p > 10000)
                        {
                            if (p > 1000000)
                            {
                                tag = String.Format("{0:F0}万", p / 10000f);
                            }
                            else
                            {
                                tag = String.Format("{0:F2}万", p / 10000f);
                            }
                        }
                        else
                        {
                            tag = String.Format("{0:F0}", p);
                        }
                        style.DrawString(tag, style.OtherColor, new RectangleF(portions[1].Bounds.Right, y - h / 2f, 0, 0), g);
                    }

                }, delegate(int i, int iDay, float x)
                {
                    // For a single day, the label is the RTMinTimes entry for the slot under x. A
                    // negative slot skips the label, and a slot past the table is clamped to its
                    // last entry.
                    if (Days == 1)
                    {
                        int j = XYUtility.GetIndex(x, xyStatus.N, xyStatus.Offset, portions[1].Bounds);
                        if (j < 0)
                        {
                            return;
                        }
                        if (j >= DataUtility.RTMinTimes(stockCode.Exchange).Length)
                        {
                            j = DataUtility.RTMinTimes(stockCode.Exchange).Length - 1;
                        }
                        // The custom format "0#:##" puts a colon before the last two digits and
                        // pads to four digits, e.g. 930 prints as "09:30".
                        style.DrawString(string.Format("{0:0#:##}", DataUtility.RTMinTimes(stockCode.Exchange)[j]), style.TagColor, new RectangleF(x, bounds.Bottom, 0, 0), StringAlignment.Center, g);
                    }
                    else
                    {
                        // For several days, only a day's first column (i == 0) is labelled, with
                        // the month and day of that day's tradeDateList entry.
                        if (i == 0)
                        {
                            DateTime date = RTMinUtility.ToDate(tradeDateList[iDay]);
                            style.DrawString(string.Format("{0}月{1}日", date.Month, date.Day), style.TagColor, new RectangleF(x, bounds.Bottom, 0, 0), g);
                        }
                    }
                });
            // The index panel uses the three-argument overload: horizontal grid only, with wider
            // rows and no time tags.
            if (isShowIndex)
            {
                DrawCoordinateBase(g, indexPortionDiagram.Portion.Bounds,
                    delegate(float y)
                    {
                        float p = indexPortionDiagram.Portion.Range == 0 ? 0 : XYUtility.GetData(y, indexPortionDiagram.Portion.Range, indexPortionDiagram.Portion.Offset, indexPortionDiagram.Portion.Bounds);
                        style.DrawString(string.Format("{0:F2}", p), style.ForeColor,
                            new RectangleF(indexPortionDiagram.Portion.Bounds.Right, y - h / 2f, 0, 0), g);
                    });
            }
        }

        /// <summary>
        /// Draws the panel frame and a dotted horizontal line every RowSpace pixels, calling
        /// drawTagY at the top edge and at each inner line. It then draws each day's vertical
        /// columns and calls drawTagX where a label belongs. Either callback may be null.
        /// </summary>
        private void DrawCoordinateBase(Graphics g, RectangleF bounds, Action<float> drawTagY, DrawTagX drawTagX)
        {
            // For a single day on non-Hong Kong exchanges with no offset (the call auction shown), a
            // shaded strip 1/25 of the width holds its slots, and the time grid starts after it.
            float auctionWidth = Days == 1 && xyStatus.Offset == 0 && stockCode.Exchange < ExchangeType.Hong_Kong ? bounds.Width / 25f : 0f;
            if (auctionWidth > 0)
            {
                RectangleF rf = new RectangleF(bounds.X, bounds.Y, auctionWidth, bounds.Height);
                style.FillRectangle(rf, style.ShadowColor, g);
                style.DrawRectangle(rf, style.ForeColor, g);
            }
            style.DrawRectangle(bounds, style.ForeColor, g);
            // The row count is the integer part of height / RowSpace, e.g. 200 / 30 gives 6 rows
            // of 33.3 px and labels at the top plus 5 inner lines. The bottom edge gets no label.
            // A zero count uses the full height as one row.
            int m = (int)(bounds.Height / RowSpace);
            float subHeight = m == 0 ? bounds.Height : bounds.Height / m;
            float h = bounds.Y;
            if (drawTagY != null)
            {
                drawTagY(h);
            }
            for (int i = 1; i < m; i++)
            {
                h += subHeight;
                style.DrawHLine(h, bounds, style.ForeColor, DashStyle.Dot, g);
                if (drawTagY != null)
                {
                    drawTagY(h);
                }
            }
            // Each Hong Kong day is split into 18 columns. Odd columns get a line, solid when i %
            // 4 == 1 and dotted when i % 4 == 3, and each of these gets a tag. A tag with i = 0 is
            // sent at every day start.
            if (stockCode.Exchange == ExchangeType.Hong_Kong) {
                float a = bounds.X;
                // Dividing by Days gives each day an equal share, e.g. width 540 over 2 days gives
                // 15 px per column.
                float subWidth = bounds.Width / 18f / Days;
                for (int j = 0; j < Days; j++) {
                    if (drawTagX != null) {
                        drawTagX(0, j, a);
                    }
                    for (int i = 0; i < 18; i++)
                    {
                        if (i % 2 == 1)
                        {
                            if (i % 4 == 3)
                            {
                                style.DrawVLine(a, bounds, style.ForeColor, DashStyle.Dot, g);
                            }
                            else
                            {
                                style.DrawVLine(a, bounds, style.ForeColor, g);
                            }
                            if (drawTagX != null)
                            {
                                drawTagX(i, j, a);
                            }
                        }
                        a += subWidth;
                    }
                    // With several days, a solid separator is drawn after each day's last column.
                    if (Days > 1) {
                        style.DrawVLine(a, bounds, style.ForeColor, g);
                    }
                }
            }
            else {
                // Other exchanges start the columns after the auction strip and give each day 8
                // columns. Even columns get a solid line and a tag, and odd columns a dotted line.
                // For example, width 500 with a 20 px strip gives 60 px columns.
                float a = bounds.X + auctionWidth;
                float subWidth = (bounds.Width - auctionWidth) / 8f / Days;
                for(int j = 0; j < Days; j++)
                for (int i = 0; i < 8; i++)
                {
                    if (i % 2 == 0)
                    {
                        style.DrawVLine(a, bounds, style.ForeColor, g);
                        if (drawTagX != null)
                        {
                            drawTagX(i, j, a);
                        }
                    }
                    else
                    {
                        style.DrawVLine(a, bounds, style.ForeColor, DashStyle.Dot, g);
                    }
                    a += subWidth;
                }
                // For a single day, one more tag with i = 8 is sent at the right edge, so the last
                // time in the table is labelled too.
                if (Days == 1)
                {
                    if (drawTagX != null)
                    {
                        drawTagX(8, 0, a);
                    }
                }
            }
        }
        /// <summary>
        /// Overload for the index panel. It shades the same auction strip so the panel lines up
        /// with the ones above, and draws rows every IndexRowSpace pixels with no vertical columns.
        /// </summary>
        private void DrawCoordinateBase(Graphics g, RectangleF bounds, Action<float> drawTagY)
        {
             float auctionWidth = Days == 1 && xyStatus.Offset == 0 && stockCode.Exchange < ExchangeType.Hong_Kong ? bounds.Width / 25f : 0f;
            if (auctionWidth > 0)
            {
                RectangleF rf = new RectangleF(bounds.X, bounds.Y, auctionWidth, bounds.Height);
                style.FillRectangle(rf, style.ShadowColor, g);
                style.DrawRectangle(rf, style.ForeColor, g);
            }
            style.DrawRectangle(bounds, style.ForeColor, g);
            int m = (int)(bounds.Height / IndexRowSpace);
            float subHeight = m == 0 ? bounds.Height : bounds.Height / m;
            float h = bounds.Y;
            if (drawTagY != null)
            {
                drawTagY(h);
            }
            for (int i = 1; i < m; i++)
            {
                h += subHeight;
                style.DrawHLine(h, bounds, style.ForeColor, DashStyle.Dot, g);
                if (drawTagY != null)
                {
                    drawTagY(h);
                }
            }
        }

        /// <summary>
        /// Writes the title row just above the chart: symbol and id, a recent-days suffix for
        /// multi-day views, and in the live view the add-on stock names and, where they apply, the
        /// limit prices.
        /// </summary>
        private void DrawHeader(Graphics g)
        {
            StockInfo si = sd.Get<StockInfo>();
 
            RectangleF rect = new RectangleF(bounds.X, bounds.Y - style.RowHeight, bounds.Width, style.RowHeight);
            string tag = string.Format("{0}[{1}]", si.Symbol, si.StockId);
            if (Days > 1) {
                tag = string.Format("{0} 最近{1}日分时", tag, Days);
            }
            style.DrawString(tag, style.TagColor, rect, g);
            // Each string advances rect.X by its measured width in DefaultFont, so the next string
            // starts where this one ends.
            rect.X += g.MeasureString(tag, style.DefaultFont).Width;
            if (TradeDate.Date == 0)
            {
                // Colours start at index 1 of DefineColors, the same index Draw starts from when
                // it strokes the add-on paths.
                int i = 1;
                addons.ForEach(delegate(StockCode stock)
                {
                    StockData data = StockDA.Get(stock);
                    // A stock with no loaded data shows its code's ToString instead of its symbol.
                    tag = string.Format("[{0}]", data == null ? stock.ToString() : data.Get<StockInfo>().Symbol);
                    style.DrawString(tag, style.DefineColors[i], rect, g);
                    rect.X += g.MeasureString(tag, style.DefaultFont).Width;
                    i++;
                });
                // Hong Kong headers stop after the add-on names, so no limit prices are shown.
                if (stockCode.Exchange == ExchangeType.Hong_Kong)
                    return;
                else
                {
                    MarketInfo mi0 = StockDA.Get(StockCode.Exchange);
                    QuoteInfo quoteInfo = sd.Get<QuoteInfo>();
                    // Limit prices are written only when the market's OrigDate is after the
                    // stock's ListDate, for non-index stocks, and when rect.X plus 120 px is still
                    // inside the width.
                    if (mi0.OrigDate > quoteInfo.ListDate)
                    {
                        if (!si.IsIndex && rect.X + 120 < bounds.Width)
                        {
                            // rect.X goes back to the left edge and both strings are
                            // right-aligned. Each one shrinks the width by its own size, so
                            // limit-up ends up to the left of limit-down.
                            rect.X = bounds.X;
                            tag = string.Format("跌停：{0:F" + si.Decimals + "}", si.TodayBottomPrice);
                            style.DrawString(tag, style.DownColor, rect, StringAlignment.Far, g);
                            rect.Width -= g.MeasureString(tag, style.DefaultFont).Width;
                            tag = string.Format("涨停：{0:F" + si.Decimals + "}", si.TodayTopPrice);
                            style.DrawString(tag, style.UpColor, rect, StringAlignment.Far, g);
                            rect.Width -= g.MeasureString(tag, style.DefaultFont).Width;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Painting order: background, historical watermark, then (only with stock data) grid,
        /// header, series, the minute overlay diagrams, and the index panel.
        /// </summary>
        public void Draw(Graphics g)
        {
            g.Clear(style.BackColor);
            // The watermark text is bold 40 pt, drawn with a brush of alpha 200 and centred in
            // bounds. The "0000年00月00日" format splits the eight-digit date integer into year,
            // month and day groups.
            if (TradeDate.Date > 0)
            {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(200, style.ForeColor)))
                {

                    using (Font font = new Font(style.DefaultFont.Name, 40, FontStyle.Bold))
                    {
                        using (StringFormat sFormat = new StringFormat())
                        {
                            string tag = string.Format("历史分时 {0:0000年00月00日}", TradeDate.Date);
                            sFormat.Alignment = StringAlignment.Center;//设置文本在矩形框中水平居中对齐
                            sFormat.LineAlignment = StringAlignment.Center;//设置文本在矩形框中垂直居中对齐
                            g.DrawString(tag, font, brush, bounds, sFormat);
                        }
                    }
                }
            }
            // Without stock data only the background and any watermark are painted.
            if (sd == null) return;
            DrawCoordinate(g);
            DrawHeader(g);
            // With no minute data and the market open, a line is drawn at mid-height of the price
            // panel. It runs from the left edge to the x of the market's current time, or across
            // the whole width when that time is not in RTMinTimes.
            if (items == null)
            {
                MarketInfo mi = StockDA.Get(stockCode.Exchange);
                if (!mi.Closed)
                {
                    float y = portions[0].Bounds.Y + (portions[0].Bounds.Height / 2f);
                    int[] times = DataUtility.RTMinTimes(stockCode.Exchange);
                    // OrigTime / 100 drops the last two decimal digits before the match against
                    // the RTMinTimes entries.
                    int q = Array.FindIndex<int>(times, delegate(int time)
                     {
                         return mi.OrigTime / 100 == time;
                     });
                    if (q >= 0)
                    {
                        int w = XYUtility.GetX(q, xyStatus.N, xyStatus.Offset, bounds);
                        // A time slot at or left of the edge draws nothing, so a zero or negative
                        // width is never passed.
                        if (w > bounds.X)
                        {
                            style.DrawHLine(y, new RectangleF(bounds.X, bounds.Y, w - bounds.X, bounds.Height), style.TagColor, g);
                        }
                    }
                    else
                    {
                        style.DrawHLine(y, bounds, style.TagColor, g);
                    }
                }
            }
            else if (items.Length > 0)
            {
                // One path per series. Points are added as zero-length segments; consecutive
                // AddLine calls in a figure join to the previous point, so each figure strokes as
                // a polyline.
                GraphicsPath pathOfferPx = new GraphicsPath();
                GraphicsPath pathBidPx = new GraphicsPath();
                GraphicsPath pathOfferVolume = new GraphicsPath();
                GraphicsPath pathBidVolume = new GraphicsPath();
                GraphicsPath pathAveragePx = new GraphicsPath();
                GraphicsPath pathLastPx = new GraphicsPath();
                GraphicsPath pathVolumeUp=new GraphicsPath();
                GraphicsPath pathVolumeDown = new GraphicsPath();
                GraphicsPath pathVolumeLine = new GraphicsPath();
                GraphicsPath pathHold = new GraphicsPath();
                Dictionary<StockCode, GraphicsPath> pathList = new Dictionary<StockCode, GraphicsPath>();
                StockInfo si = sd.Get<StockInfo>();
                // n is the first absolute index of the last day. Order tickets, add-on lines,
                // overlay diagrams and lxItems use only i > n, e.g. 3 days with N = 241 give n =
                // 482. For a single day n is 0, so slot 0 is left out.
                int n = (Days - 1) * N;
                // w is the slot spacing passed to each overlay diagram's DrawElement.
                float w = XYUtility.GetSpaceX(xyStatus.N, bounds);
                OrderTicketsAverageItem[] orderTickets = sd.Get<OrderTicketsAverageItem[]>();
                // iFirst and iLast are the first and last slots with a positive price, or -1 when
                // there are none. They drive the flat line before the first trade and the
                // left-edge extension.
                int iFirst = Array.FindIndex<MinuteDataItem>(items, delegate(MinuteDataItem mi)
                {
                    return mi.LastPx > 0;
                });
                int iLast = Array.FindLastIndex<MinuteDataItem>(items, delegate(MinuteDataItem mi)
                {
                    return mi.LastPx > 0;
                });
                // Add-on paths exist only in the live view. Dictionary.Add throws on a stock code
                // that appears twice in addons.
                if (TradeDate.Date == 0)
                {
                    addons.ForEach(delegate(StockCode stock)
                    {
                        pathList.Add(stock, new GraphicsPath());
                    });
                }
                // The finally block strokes and disposes every path even if a callback throws, so
                // the series collected up to that point still appear.
                try
                {
                    ForEach(delegate(int x, int i, int ii)
                    {
                        // Average offer and bid prices are plotted only live, when enabled, for
                        // non-index stocks, on the last day, with ii inside the ticket array and a
                        // positive offer price.
                        if (TradeDate.Date == 0 && orderTicketsPrice && !si.IsIndex && orderTickets != null && i > n
                            && orderTickets.Length > ii && orderTickets[ii].AvgOfferPrice > 0)
                        {
                            float y = XYUtility.GetY(orderTickets[ii].AvgOfferPrice, portions[0].Range, portions[0].Offset, portions[0].Bounds);
                            pathOfferPx.AddLine(x, y, x, y);
                            y = XYUtility.GetY(orderTickets[ii].AvgBidPrice, portions[0].Range, portions[0].Offset, portions[0].Bounds);
                            pathBidPx.AddLine(x, y, x, y);
                        }
                        // The ticket quantities use the same offer-price test as the price lines,
                        // and are scaled on the volume panel with its offset.
                        if (TradeDate.Date == 0 && orderTicketsVolume && !si.IsIndex && orderTickets != null && i > n
                            && orderTickets.Length > ii && orderTickets[ii].AvgOfferPrice > 0)
                        {
                            float y = XYUtility.GetY(orderTickets[ii].TotalOfferQty, portions[1].Range, portions[1].Offset, portions[1].Bounds);
                            pathOfferVolume.AddLine(x, y, x, y);
                            y = XYUtility.GetY(orderTickets[ii].TotalBidQty, portions[1].Range, portions[1].Offset, portions[1].Bounds);
                            pathBidVolume.AddLine(x, y, x, y);
                        }
                        MinuteDataItem item = items[i];
                        // At each day's first slot a new figure is started, so the average line is
                        // not joined across days.
                        if (Days > 1 && i % N == 0)
                        {
                            pathAveragePx.StartFigure();
                        }
                        // Category indices get an average line on the last day only. Other
                        // non-index stocks get one wherever a price exists. Plain indices get no
                        // average line.
                        if (si.IsCategoryIndex)
                        {
                            if (i > n)
                            {
                                // The average is plotted only when it is positive and at least the
                                // absolute value of the price panel's offset.
                                if (item.AveragePx > 0 && item.AveragePx >= Math.Abs(portions[0].Offset))
                                {
                                    float y = XYUtility.GetY(item.AveragePx, portions[0].Range, portions[0].Offset, portions[0].Bounds);
                                    pathAveragePx.AddLine(x, y, x, y);
                                }
                            }
                        }
                        else if (!si.IsIndex)
                        {
                            if (item.LastPx > 0 && item.AveragePx > 0 && item.AveragePx >= Math.Abs(portions[0].Offset))
                            {
                                float y = XYUtility.GetY(item.AveragePx, portions[0].Range, portions[0].Offset, portions[0].Bounds);
                                pathAveragePx.AddLine(x, y, x, y);
                            }
                        }
                        // As for the average, the last-price line starts a new figure at each day
                        // boundary.
                        if (Days > 1 && i % N == 0)
                        {
                            pathLastPx.StartFigure();
                        }
                        if (item.LastPx > 0)
                        {
                            float y = XYUtility.GetY(item.LastPx, portions[0].Range, portions[0].Offset, portions[0].Bounds);
                            // When the last priced slot is the first visible one, a segment from
                            // the panel's left edge is added first, so one price still shows as a
                            // line.
                            if (iLast == xyStatus.Offset)
                            {
                                pathLastPx.AddLine(portions[0].Bounds.X, y, x, y);
                            }
                            pathLastPx.AddLine(x, y, x, y);
                        }
                        else
                        {
                            // Empty slots before the first trade, or any slot when nothing has
                            // traded, sit at mid-height of the price panel. Gaps after trading has
                            // started add no point.
                            if (i < iFirst || iLast < 0)
                            {
                                float y = portions[0].Bounds.Y + portions[0].Bounds.Height / 2f;
                                pathLastPx.AddLine(x, y, x, y);
                            }
                        }
                        // Each volume bar is a closed vertical figure ending 2 px above the panel
                        // bottom. It goes into the up, down or neutral path by comparing the price
                        // with the previous slot, and slot 0 is always neutral.
                        if (item.Volume > 0)
                        {
                            float y = XYUtility.GetY(item.Volume, portions[1].Range, 0, portions[1].Bounds);
                            if (i > 0 && item.LastPx > items[i - 1].LastPx)
                            {
                                pathVolumeUp.AddLine(x, y - 2, x, portions[1].Bounds.Bottom - 2);
                                pathVolumeUp.CloseFigure();
                            }
                            else if (i > 0 && item.LastPx < items[i - 1].LastPx)
                            {
                                pathVolumeDown.AddLine(x, y - 2, x, portions[1].Bounds.Bottom - 2);
                                pathVolumeDown.CloseFigure();
                            }
                            else
                            {
                                pathVolumeLine.AddLine(x, y - 2, x, portions[1].Bounds.Bottom - 2);
                                pathVolumeLine.CloseFigure();
                            }
                        }
                        // The Hong Kong holdings line uses piHold's range and offset and is drawn
                        // inside the volume panel bounds.
                        if (stockCode.Exchange == ExchangeType.Hong_Kong) {
                            if (item.HoldVolume > 0)
                            {
                                float y = XYUtility.GetY(item.HoldVolume, piHold.Range, piHold.Offset, portions[1].Bounds);
                                pathHold.AddLine(x, y, x, y);
                            }
                        }
                        // Each add-on stock's value at per-day index ii is plotted on the price
                        // scale for the last day only, and non-positive values are skipped.
                        foreach (StockCode key in pathList.Keys)
                        {
                            if (i > n)
                            {
                                GraphicsPath path = pathList[key];
                                float d = addons.GetData(key, ii);
                                if (d > 0)
                                {
                                    float y = XYUtility.GetY(d, portions[0].Range, portions[0].Offset, portions[0].Bounds);
                                    path.AddLine(x, y, x, y);
                                }
                            }
                        }
                        // Overlay diagrams draw one element per slot of the last day, with the
                        // per-day index.
                        if (i > n)
                        {
                            foreach (IDiagram diagram in diagramList)
                            {
                                diagram.DrawElement(ii, x, w, style, g);
                            }
                            // Each lxItems entry draws a 2 px vertical bar from its value to the
                            // previous close, in UpColor above, DownColor below and Color.Empty
                            // when equal.
                            if (lxItems != null)
                            {
                                Color tagColor = Color.Empty;
                                if (lxItems[ii] > si.PrevClosePx)
                                {
                                    tagColor = style.UpColor;
                                }
                                else if (lxItems[ii] < si.PrevClosePx)
                                {
                                    tagColor = style.DownColor;
                                }
                                style.DrawLine(new PointF(x, XYUtility.GetY(lxItems[ii], portions[0].Range, portions[0].Offset, portions[0].Bounds)),
                                     new PointF(x, XYUtility.GetY(si.PrevClosePx, portions[0].Range, portions[0].Offset, portions[0].Bounds)), tagColor, 2, g);
                            }
                        }
                    });
                }
                finally
                {
                    // Paths are stroked in this order, so later series paint over earlier ones.
                    style.DrawPath(g, pathOfferPx, style.DownColor);
                    pathOfferPx.Dispose();
                    style.DrawPath(g, pathBidPx, style.UpColor);
                    pathBidPx.Dispose();
                    style.DrawPath(g, pathOfferVolume, style.DownColor);
                    pathOfferVolume.Dispose();
                    style.DrawPath(g, pathBidVolume, style.UpColor);
                    pathBidVolume.Dispose();
                    style.DrawPath(g, pathAveragePx, style.VolumeColor);
                    pathAveragePx.Dispose();
                    style.DrawPath(g, pathLastPx, style.TagColor);
                    pathLastPx.Dispose();
                    style.DrawPath(g, pathVolumeUp, style.VolumeUpColor);
                    pathVolumeUp.Dispose();
                    style.DrawPath(g, pathVolumeDown, style.VolumeDownColor);
                    pathVolumeDown.Dispose();
                    style.DrawPath(g, pathVolumeLine, style.VolumeFreezeColor);
                    pathVolumeLine.Dispose();
                    // The holdings path is stroked only for Hong Kong but disposed in every case.
                    if (stockCode.Exchange == ExchangeType.Hong_Kong)
                    {
                        style.DrawPath(g, pathHold, style.OtherColor);
                    }
                    pathHold.Dispose();
                    if (TradeDate.Date == 0)
                    {
                        // Add-on paths take DefineColors from index 1 upward, in the dictionary's
                        // enumeration order.
                        int i = 1;
                        foreach (StockCode key in pathList.Keys)
                        {
                            GraphicsPath path = pathList[key];
                            style.DrawPath(g, path, style.DefineColors[i]);
                            path.Dispose();
                            i++;
                        }
                    }
                }
            }
            // Minute overlay diagrams paint after all series, and the index panel paints last.
            foreach (IRTMinDiagram minDiagram in minDiagramList)
            {
                minDiagram.Draw(stockCode, style, g);
            }
            if (isShowIndex)
            {
                indexPortionDiagram.Draw((diagramList[2] as OXDiagram).Vernier, xyStatus, style, g);
            }
        }
    }
}
