// Stand-in for the indicator engine (BRITEZA.IRealTimeDataMgr, BRITEZA.IndexCenterCore.Common), which is
// not rebuilt: the interface a chart offers it, and the K-line wrapping that RTMinDiagram asks of it.
using System;
using BRITEZA.DBY.Entity;
using BRITEZA.IndexCenterCore.Common;

namespace BRITEZA.IRealTimeDataMgr
{
    public interface IRealTimeDataMgr
    {
        HistoryKData CurrentBaseQuoteData { get; }
        HistoryKData GetCurrentQuoteData();
        RealTimeData GetCurrentQuoteLatestData();
        HistoryKData GetSpecifiedQuoteData(IndexCenterCore.Common.StockInfo info);
    }
}

namespace BRITEZA.IndexCenterCore.Common
{
    public class StockInfo
    {
    }

    public class RealTimeData
    {
    }

    public class KLineData
    {
        public float HighPx;
        public float LowPx;
        public float OpenPx;
        public float LastPx;
        public int TradeTime;
        public long TradeQty;
        public double TradeValue;
    }

    public class HistoryKData
    {
        public StockCode StockCode;
        public KLineData[] Lines;
        public int Periods;
    }

    public static class Logic
    {
        /// <summary>Wraps the lines with the period that periods(baseData) gives.</summary>
        public static HistoryKData GetProvideKData(StockCode code, KLineData[] lines, Func<bool, int> periods, bool baseData)
        {
            return new HistoryKData { StockCode = code, Lines = lines, Periods = periods(baseData) };
        }
    }
}
