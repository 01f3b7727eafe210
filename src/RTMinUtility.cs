using System;
using System.Collections.Generic;
using BRITEZA.DBY.Entity;

namespace BRITEZA.DBY.AddIns
{
    static class RTMinUtility
    {
        /// <summary>yyyyMMdd as a date.</summary>
        public static DateTime ToDate(int date)
        {
            return new DateTime(date / 10000, date / 100 % 100, date % 100);
        }

        /// <summary>
        /// The leading line (领先) of an index, one value a slot of today, the previous close where the index
        /// data has none; the price range is widened to hold it. Null for a security that is not an index or
        /// has no index data.
        /// </summary>
        public static IList<float> GetLXItems(StockInfo si, StockCode code, MinuteDataItem[] today, IndexData indexData, ref float max, ref float min)
        {
            if (!si.IsIndex || indexData == null || indexData.Items == null)
                return null;
            float[] items = new float[today.Length];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = i < indexData.Items.Length && indexData.Items[i] > 0 ? indexData.Items[i] : si.PrevClosePx;
                max = Math.Max(max, items[i]);
                min = Math.Min(min, items[i]);
            }
            return items;
        }
    }
}
