// Stand-in for the client platform's entity library (BRITEZA.DBY.Entity): the codes, quote records and
// wire structs that the add-in reads. Only the members the add-in and the quote service stand-in use.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BRITEZA.DBY.Entity
{
    public enum ExchangeType : byte { ShangHai, ShenZhen, Hong_Kong, Exponent }

    public enum InstrumentType { Stock, Index, CategoryIndex, ConvertibleBond, Etf, IndexFund_Lof, EtfExchange, LofExchange }

    public enum DataPeriods { d }

    public enum UserDataLevel { 个人, 机构 }

    public struct StockCode
    {
        private static readonly string[] prefixes = { "SH", "SZ", "HK", "EX" };
        private readonly string stockId;

        public StockCode(ExchangeType exchange, string stockId)
        {
            Exchange = exchange;
            this.stockId = stockId;
        }

        public ExchangeType Exchange { get; }
        public string StockId { get { return stockId ?? string.Empty; } }
        public bool IsEmpty { get { return StockId.Length == 0; } }

        /// <summary>The code may carry the '\0' padding of a wire field.</summary>
        public bool Equals(ExchangeType exchange, string stockId)
        {
            return Exchange == exchange && StockId == stockId.TrimEnd('\0');
        }

        public override bool Equals(object obj)
        {
            return obj is StockCode && Equals(((StockCode)obj).Exchange, ((StockCode)obj).StockId);
        }

        public override int GetHashCode()
        {
            return ((int)Exchange << 24) ^ StockId.GetHashCode();
        }

        public override string ToString()
        {
            return prefixes[(int)Exchange] + StockId;
        }

        /// <summary>Reads a code written as ToString writes it (SH600000); an unknown prefix gives an empty code.</summary>
        public static StockCode Parse(string text)
        {
            int ex = text.Length > 2 ? Array.IndexOf(prefixes, text.Substring(0, 2).ToUpperInvariant()) : -1;
            return ex < 0 ? new StockCode() : new StockCode((ExchangeType)ex, text.Substring(2));
        }
    }

    public struct TradeDate
    {
        public TradeDate(int date, float prePrice)
        {
            Date = date;
            PrePrice = prePrice;
        }

        /// <summary>yyyyMMdd; 0 is the live day.</summary>
        public int Date { get; }
        public float PrePrice { get; }
    }

    public struct StockInfo
    {
        public string StockId;
        public string Symbol;
        public InstrumentType InstrumentType;
        public bool IsTopIndex;
        public int Decimals;
        public float PrevClosePx;
        public float TodayTopPrice;
        public float TodayBottomPrice;

        public bool IsIndex { get { return InstrumentType == InstrumentType.Index || IsCategoryIndex; } }
        public bool IsCategoryIndex { get { return InstrumentType == InstrumentType.CategoryIndex; } }
    }

    public struct QuoteInfo
    {
        public int ListDate;
    }

    public struct MarketInfo
    {
        public int OrigDate;
        public int OrigTime;
        public bool Closed;
    }

    public struct MinuteDataItem
    {
        public int TimeStamp;
        public float LastPx;
        public float AveragePx;
        public long Volume;
        public double Amount;
        public long HoldVolume;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OrderTicketsAverageItem
    {
        public float AvgOfferPrice;
        public float AvgBidPrice;
        public int TotalOfferQty;
        public int TotalBidQty;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StockUpDownStatData
    {
        public int Time;
        public int UpCount;
        public int DownCount;
    }

    public class StockItem<T>
    {
        public StockItem(StockCode stockCode, T data)
        {
            StockCode = stockCode;
            Data = data;
        }

        public StockCode StockCode { get; }
        public T Data { get; }
    }

    /// <summary>An index's leading line (领先): one value a slot, 0 where there is none.</summary>
    public class IndexData
    {
        public float[] Items;
    }

    /// <summary>An information mine: a news item or a user's note at a time of a trade day.</summary>
    public class InfoMine
    {
        public int Date;
        public int Time;
        public string Title;
    }

    public static class UnicodeUtility
    {
        /// <summary>UTF-16LE, padded with zeros or cut to length bytes.</summary>
        public static byte[] GetBytes(string text, int length)
        {
            byte[] bytes = new byte[length];
            byte[] source = Encoding.Unicode.GetBytes(text);
            Array.Copy(source, bytes, Math.Min(length, source.Length));
            return bytes;
        }
    }

    public static class BinaryUtility
    {
        public static byte[] GetBytes(StockCode code)
        {
            byte[] bytes = new byte[13];
            bytes[0] = (byte)code.Exchange;
            UnicodeUtility.GetBytes(code.StockId, 12).CopyTo(bytes, 1);
            return bytes;
        }

        /// <summary>Reads count packed structs from offset.</summary>
        public static T[] GetObjects<T>(this byte[] bytes, int offset, int count) where T : struct
        {
            T[] items = new T[count];
            int size = Marshal.SizeOf(typeof(T));
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                for (int i = 0; i < count; i++)
                {
                    items[i] = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset + i * size, typeof(T));
                }
            }
            finally
            {
                handle.Free();
            }
            return items;
        }

        /// <summary>Writes structs packed, as GetObjects reads them.</summary>
        public static byte[] ToBytes<T>(T[] items) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[size * items.Length];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                for (int i = 0; i < items.Length; i++)
                {
                    Marshal.StructureToPtr(items[i], handle.AddrOfPinnedObject() + i * size, false);
                }
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }
    }
}
