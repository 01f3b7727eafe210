// Stand-in for the market-data server and its client: the quote service. It reads a folder of plain-text
// data (README.md gives the format), keeps it in StockDA, answers requests at once on the
// caller's thread, and raises QuoteDataUpdate when the folder changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Entity.Interface;

namespace BRITEZA.DBY.Client.Common
{
    public class StockQuote : IStockQuote, IDisposable
    {
        private readonly string folder;
        private readonly SynchronizationContext context;
        private readonly FileSystemWatcher watcher;
        private int newestDate;

        public event EventHandler QuoteDataUpdate;
        public event EventHandler<ResponseEventArgs<ResponseData>> Responsed;
        public event EventHandler<ResponseEventArgs<StockItem<int>>> MinuteDataResponsed;

        /// <summary>Create it on the UI thread: QuoteDataUpdate is raised there.</summary>
        public StockQuote(string folder)
        {
            this.folder = folder;
            context = SynchronizationContext.Current;
            StockDA.Clear();
            StockDA.SetData("DataFolder", folder);
            Load();
            watcher = new FileSystemWatcher(folder, "*.txt");
            FileSystemEventHandler changed = (sender, e) =>
            {
                if (context != null)
                    context.Post(delegate { Update(); }, null);
                else
                    Update();
            };
            watcher.Changed += changed;
            watcher.Created += changed;
            watcher.EnableRaisingEvents = true;
        }

        public bool IsAuthenicated { get { return true; } }

        public void RequestMinuteData(ExchangeType exchange, string stockId, int date)
        {
            StockCode code = new StockCode(exchange, stockId.TrimEnd('\0'));
            StockData sd = StockDA.Get(code);
            if (sd == null)
                return;
            List<string[]> trades = Records(date == 0 ? newestDate : date);
            MinuteDataItem[] items = Build(code, trades, date == 0);
            if (date == 0)
            {
                StockDA.Set(code, items);
                if (sd.Get<StockInfo>().IsIndex)
                    StockDA.Set(code, new IndexData { Items = Leading(code, sd.Get<StockInfo>().PrevClosePx, trades) });
            }
            else
            {
                sd.SetTempData(date.ToString(), items);
            }
            if (MinuteDataResponsed != null)
                MinuteDataResponsed(this, new ResponseEventArgs<StockItem<int>>(new StockItem<int>(code, date)));
        }

        /// <summary>32: the live day's book averages per slot; 60: per slot, the stocks above and below their previous close.</summary>
        public void Request(int command, byte[] body)
        {
            StockCode code = new StockCode((ExchangeType)body[0], System.Text.Encoding.Unicode.GetString(body, 1, 12).TrimEnd((char)0));
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(body, 0, 13);
                byte[] items;
                if (command == 32)
                {
                    OrderTicketsAverageItem[] book = Book(code);
                    ms.Write(BitConverter.GetBytes((short)book.Length), 0, 2);
                    items = BinaryUtility.ToBytes(book);
                }
                else if (command == 60)
                {
                    StockUpDownStatData[] stat = UpDown(code.Exchange, BitConverter.ToInt32(body, 17));
                    ms.Write(body, 13, 4);
                    ms.Write(BitConverter.GetBytes(stat.Length), 0, 4);
                    items = BinaryUtility.ToBytes(stat);
                }
                else
                {
                    return;
                }
                ms.Write(items, 0, items.Length);
                if (Responsed != null)
                    Responsed(this, new ResponseEventArgs<ResponseData>(new ResponseData { Command = command, Usable = true, Body = ms.ToArray() }));
            }
        }

        public void Dispose()
        {
            watcher.Dispose();
        }

        private void Update()
        {
            Load();
            if (QuoteDataUpdate != null)
                QuoteDataUpdate(this, EventArgs.Empty);
        }

        /// <summary>Reads the securities, groups and mines, and sets the markets from the newest trade day.</summary>
        private void Load()
        {
            int date = 0;
            newestDate = Directory.GetFiles(folder, "*.txt").Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f), out date) ? date : 0).Max();
            List<string[]> trades = Records(newestDate);
            List<string[]> news = Read("news.txt", 4), mines = Read("mines.txt", 4);
            foreach (string[] r in Read("stocks.txt", 6))
            {
                StockCode code = StockCode.Parse(r[0]);
                StockInfo si = new StockInfo
                {
                    StockId = code.StockId,
                    Symbol = r[1],
                    InstrumentType = (InstrumentType)Enum.Parse(typeof(InstrumentType), r[2]),
                    IsTopIndex = r[0] == "SH000001" || r[0] == "SZ399001",
                    Decimals = int.Parse(r[3]),
                    PrevClosePx = Number(r[4])
                };
                if (!si.IsIndex)
                {
                    si.TodayTopPrice = (float)Math.Round(si.PrevClosePx * 1.1, si.Decimals);
                    si.TodayBottomPrice = (float)Math.Round(si.PrevClosePx * 0.9, si.Decimals);
                }
                StockDA.Set(code, si);
                StockDA.Set(code, new QuoteInfo { ListDate = int.Parse(r[5]) });
                StockDA.Get(code).SetTempData("news", Mines(news, r[0]));
                StockDA.Get(code).SetTempData("mines", Mines(mines, r[0]));
            }
            foreach (ExchangeType ex in Enum.GetValues(typeof(ExchangeType)))
            {
                int time = trades.Where(t => StockCode.Parse(t[0]).Exchange == ex).Select(t => int.Parse(t[1]) * 100).DefaultIfEmpty().Max();
                int[] times = DataUtility.RTMinTimes(ex);
                StockDA.Set(ex, new MarketInfo { OrigDate = newestDate, OrigTime = time, Closed = time / 100 >= times[times.Length - 1] });
            }
            List<int> dates = new List<int>();
            for (DateTime day = ToDate(newestDate); dates.Count < 20; day = day.AddDays(-1))
            {
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
                    dates.Insert(0, int.Parse(day.ToString("yyyyMMdd")));
            }
            StockDA.SetData("TradeDates", dates.ToArray());
            StockDA.SetData("Groups", Read("groups.txt", 3).Select(g => new StockGroup
            {
                ID = g[0],
                Name = g[1],
                Codes = g[2].Split(',').Select(StockCode.Parse).ToArray()
            }).ToArray());
        }

        /// <summary>A trade day's slots: last price carried forward, volume and amount summed per slot.</summary>
        private MinuteDataItem[] Build(StockCode code, List<string[]> trades, bool live)
        {
            int[] times = DataUtility.RTMinTimes(code.Exchange);
            MinuteDataItem[] items = new MinuteDataItem[times.Length];
            int end = live ? Slot(times, StockDA.Get(code.Exchange).OrigTime / 100) : times.Length - 1;
            List<string[]> own = trades.Where(t => t[0] == code.ToString()).ToList();
            float last = 0;
            long volume = 0, hold = 0;
            double amount = 0;
            int k = 0;
            for (int i = 0; i < times.Length; i++)
            {
                items[i].TimeStamp = times[i];
                for (; k < own.Count && int.Parse(own[k][1]) <= times[i]; k++)
                {
                    last = Number(own[k][2]);
                    items[i].Volume += long.Parse(own[k][3]);
                    items[i].Amount += last * long.Parse(own[k][3]);
                    if (own[k].Length > 4)
                        hold = long.Parse(own[k][4]);
                }
                volume += items[i].Volume;
                amount += items[i].Amount;
                if (last > 0 && i <= end)
                {
                    items[i].LastPx = last;
                    items[i].AveragePx = volume > 0 ? (float)(amount / volume) : 0;
                    items[i].HoldVolume = hold;
                }
            }
            return items;
        }

        /// <summary>The live day's minute data of the securities that are not indexes and share the exchange's minute table.</summary>
        private List<KeyValuePair<StockInfo, MinuteDataItem[]>> Stocks(ExchangeType exchange, List<string[]> trades)
        {
            return StockDA.Codes.Where(c => !StockDA.Get(c).Get<StockInfo>().IsIndex && DataUtility.RTMinTimes(c.Exchange) == DataUtility.RTMinTimes(exchange))
                .Select(c => new KeyValuePair<StockInfo, MinuteDataItem[]>(StockDA.Get(c).Get<StockInfo>(), Build(c, trades, true))).ToList();
        }

        /// <summary>The equal-weighted change of the stocks, per slot, applied to the index's previous close.</summary>
        private float[] Leading(StockCode index, float prevClose, List<string[]> trades)
        {
            var stocks = Stocks(index.Exchange, trades);
            float[] lead = new float[DataUtility.RTMinTimes(index.Exchange).Length];
            for (int i = 0; i < lead.Length; i++)
            {
                var traded = stocks.Where(s => s.Value[i].LastPx > 0).ToList();
                if (traded.Count > 0)
                    lead[i] = prevClose * (1 + traded.Average(s => s.Value[i].LastPx / s.Key.PrevClosePx - 1));
            }
            return lead;
        }

        private StockUpDownStatData[] UpDown(ExchangeType exchange, int from)
        {
            var stocks = Stocks(exchange, Records(newestDate));
            int[] times = DataUtility.RTMinTimes(exchange);
            int end = Slot(times, StockDA.Get(exchange).OrigTime / 100);
            List<StockUpDownStatData> stat = new List<StockUpDownStatData>();
            for (int i = Slot(times, from); i <= end; i++)
            {
                stat.Add(new StockUpDownStatData
                {
                    Time = times[i],
                    UpCount = stocks.Count(s => s.Value[i].LastPx > s.Key.PrevClosePx),
                    DownCount = stocks.Count(s => s.Value[i].LastPx > 0 && s.Value[i].LastPx < s.Key.PrevClosePx)
                });
            }
            return stat.ToArray();
        }

        private OrderTicketsAverageItem[] Book(StockCode code)
        {
            int[] times = DataUtility.RTMinTimes(code.Exchange);
            OrderTicketsAverageItem[] items = new OrderTicketsAverageItem[times.Length];
            int end = Slot(times, StockDA.Get(code.Exchange).OrigTime / 100);
            OrderTicketsAverageItem last = new OrderTicketsAverageItem();
            List<string[]> book = Read("book.txt", 6).Where(b => b[0] == code.ToString()).ToList();
            for (int i = 0, k = 0; i <= end; i++)
            {
                for (; k < book.Count && int.Parse(book[k][1]) <= times[i]; k++)
                {
                    last = new OrderTicketsAverageItem
                    {
                        AvgOfferPrice = Number(book[k][2]),
                        AvgBidPrice = Number(book[k][3]),
                        TotalOfferQty = int.Parse(book[k][4]),
                        TotalBidQty = int.Parse(book[k][5])
                    };
                }
                items[i] = last;
            }
            return items;
        }

        private static InfoMine[] Mines(List<string[]> records, string code)
        {
            return records.Where(m => m[0] == code).Select(m => new InfoMine { Date = int.Parse(m[1]), Time = int.Parse(m[2]), Title = m[3] }).ToArray();
        }

        /// <summary>The first slot at or after the time.</summary>
        private static int Slot(int[] times, int time)
        {
            int i = Array.FindIndex(times, t => t >= time);
            return i < 0 ? times.Length - 1 : i;
        }

        private List<string[]> Records(int date)
        {
            return Read(date + ".txt", 5);
        }

        /// <summary>The records of a data file, fields split on white space; the last field takes the rest of the line.</summary>
        private List<string[]> Read(string name, int fields)
        {
            string path = Path.Combine(folder, name);
            if (!File.Exists(path))
                return new List<string[]>();
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
                    .Select(l => l.Split(new[] { ' ', '\t' }, fields, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).ToArray()).ToList();
            }
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static DateTime ToDate(int date)
        {
            return new DateTime(date / 10000, date / 100 % 100, date % 100);
        }
    }
}
