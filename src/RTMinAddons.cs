using System;
using System.Collections.Generic;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Client.Common;

namespace BRITEZA.DBY.AddIns
{
    /// <summary>
    /// The securities overlaid (叠加) on the intraday chart. Each is drawn on the main security's price scale
    /// at the same percentage change from its own previous close.
    /// </summary>
    public class RTMinAddons
    {
        private readonly List<StockCode> stocks = new List<StockCode>();
        private readonly Dictionary<StockCode, float[]> data = new Dictionary<StockCode, float[]>();
        private StockCode mainIndex;

        /// <summary>Whether the main index (大盘) of the stock's exchange is overlaid.</summary>
        public bool MainIndex
        {
            get { return !mainIndex.IsEmpty; }
        }

        public int Count
        {
            get { return stocks.Count; }
        }

        public void Add(StockCode stock)
        {
            stocks.Add(stock);
        }

        public void Remove(StockCode stock)
        {
            stocks.Remove(stock);
            if (mainIndex.Equals(stock))
                mainIndex = new StockCode();
        }

        public void Clear()
        {
            stocks.Clear();
            mainIndex = new StockCode();
        }

        public bool Contains(StockCode stock)
        {
            return stocks.Contains(stock);
        }

        public void ForEach(Action<StockCode> action)
        {
            stocks.ForEach(action);
        }

        /// <summary>
        /// Overlays, or removes, the main index of the stock's exchange: SH000001 for Shanghai, SZ399001 for
        /// Shenzhen. Other exchanges, and the main index itself, get none.
        /// </summary>
        public void SetMainIndex(StockCode stock, bool on)
        {
            if (MainIndex)
                Remove(mainIndex);
            StockCode index = stock.Exchange == ExchangeType.ShangHai ? new StockCode(ExchangeType.ShangHai, "000001")
                : stock.Exchange == ExchangeType.ShenZhen ? new StockCode(ExchangeType.ShenZhen, "399001") : new StockCode();
            if (on && !index.IsEmpty && !index.Equals(stock))
            {
                mainIndex = index;
                if (!Contains(index))
                    Add(index);
            }
        }

        /// <summary>Rescales each overlay's live minute data to the stock's previous close and widens the range to hold it.</summary>
        public void Calc(StockCode stock, ref float max, ref float min)
        {
            data.Clear();
            float prevClose = StockDA.Get(stock).Get<StockInfo>().PrevClosePx;
            foreach (StockCode code in stocks)
            {
                StockData sd = StockDA.Get(code);
                MinuteDataItem[] items = sd == null ? null : sd.Get<MinuteDataItem[]>();
                if (items == null)
                    continue;
                float scale = prevClose / sd.Get<StockInfo>().PrevClosePx;
                float[] values = new float[items.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i].LastPx > 0)
                    {
                        values[i] = items[i].LastPx * scale;
                        max = Math.Max(max, values[i]);
                        min = Math.Min(min, values[i]);
                    }
                }
                data[code] = values;
            }
        }

        /// <summary>The rescaled value of the overlay at slot ii, 0 when there is none.</summary>
        public float GetData(StockCode stock, int ii)
        {
            float[] values;
            return data.TryGetValue(stock, out values) && ii < values.Length ? values[ii] : 0;
        }
    }
}
