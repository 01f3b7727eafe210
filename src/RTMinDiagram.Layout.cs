/*
 * Holds the chart's state and layout: the selected stock, the day count or half-day mode, the
 * historical trade date, the option flags, the slot window xyStatus and the three panel scales in
 * portions. Init(bounds, style) carves the area into price, volume and index panels and picks the
 * slot window for the exchange and view. It then assembles items, joining earlier days from
 * temporary data when several days are shown, and derives the ranges Draw uses. Setters for
 * StockCode, Days and TradeDate change this state, and the panels are recomputed only when Init
 * runs again. Cursor methods move xyStatus.Current, and the interface members expose K-line data
 * built from items for the index panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Client.Common;
using BRITEZA.IRealTimeDataMgr;
using BRITEZA.DBY.Entity.Interface;
using BRITEZA.DBY.Controls;
using BRITEZA.IndexCenterCore.Common;
using BRITEZA.DBY.AddIns.Properties;
using StockInfo = BRITEZA.DBY.Entity.StockInfo;

namespace BRITEZA.DBY.AddIns
{
    partial class RTMinDiagram : IRealTimeDataMgr.IRealTimeDataMgr
    {
        /// <summary>
        /// Kept separately so Vernier can reach it; the same object is the third entry of
        /// diagramList.
        /// </summary>
        private OXDiagram oxDiagram = null;
        public IndexPortionDiagram indexPortionDiagram = null;//指数图

        private Style style = null;

        /// <summary>
        /// Loaded by Init(bounds, style). InitDiagramList uses a local variable of the same name
        /// and does not set this field.
        /// </summary>
        private StockData sd = null;

        /// <summary>
        /// Inner plot area left after the label margins and the header and axis rows; set by Init.
        /// </summary>
        private RectangleF bounds = RectangleF.Empty;
        /// <summary>
        /// Entry 0 scales the price panel and entry 1 the volume panel. Init replaces entry 2 with
        /// the index diagram's own Portion.
        /// </summary>
        private List<PortionInfo> portions = new List<PortionInfo>();
        
        /// <summary>
        /// Pixel heights of a grid row: RowSpace for the price and volume panels, IndexRowSpace for
        /// the index panel.
        /// </summary>
        private const int RowSpace = 30;
        private const int IndexRowSpace = 40;
        
        /// <summary>
        /// The default layout shows all 251 slots; Init sets the layout of the shown exchange and
        /// view.
        /// </summary>
        private XYStatus xyStatus = new XYStatus(251, 251, 0);
       
        /// <summary>
        /// Extra stocks whose price lines are overlaid on the price panel in the live view.
        /// </summary>
        private RTMinAddons addons = new RTMinAddons();

        private List<IDiagram> diagramList = new List<IDiagram>();
        private List<IRTMinDiagram> minDiagramList = new List<IRTMinDiagram>();

        /// <summary>
        /// Used until StockCode is set.
        /// </summary>
        private StockCode stockCode = new StockCode(ExchangeType.ShangHai, "600000");
        private bool beforeOrder=false;
        /// <summary>
        /// When set, the live view plots order-ticket average prices and quantities and widens the
        /// axes to fit them.
        /// </summary>
        private bool orderTicketsPrice;
        private bool orderTicketsVolume;

        private bool isShowIndex = false;  //是否显示指数图
        /// <summary>
        /// 0.5 means half-day mode, and values of 1 or more are the number of days; Days and Half
        /// read it.
        /// </summary>
        private float days = 1;//要显示的天数

        /// <summary>
        /// One trade date per shown day, oldest first and the market's current date last, as built
        /// by the Days setter.
        /// </summary>
        private int[] tradeDateList = null;
        private TradeDate tradeDate;

        /// <summary>
        /// When set, a live single-day price axis spans the day's limit prices.
        /// </summary>
        private bool priceLimit;

        /// <summary>
        /// Scale for the Hong Kong holdings line drawn inside the volume panel.
        /// </summary>
        private PortionInfo piHold = new PortionInfo();

        /// <summary>
        /// Values from RTMinUtility.GetLXItems, read by per-day index in Draw; null outside the
        /// live view.
        /// </summary>
        private IList<float> lxItems = null;//补线

        /// <summary>
        /// Minute slots of all shown days, concatenated in the order of tradeDateList.
        /// </summary>
        private MinuteDataItem[] items = null;

        /// <summary>
        /// K data that InitData builds for the IRealTimeDataMgr members.
        /// </summary>
        private HistoryKData provideBaseKData = null;
        private HistoryKData provideKData = null;

        private EventHandler<ResponseEventArgs<int[]>> daysChanged;

        /// <summary>
        /// Creates the price, volume and index portions. Diagram order matters because Draw casts
        /// diagramList[2] to OXDiagram.
        /// </summary>
        public RTMinDiagram(JChart chart)
        {
            portions.Add(new PortionInfo());
            portions.Add(new PortionInfo());
            portions.Add(new PortionInfo());
            diagramList.Add(new NewsMineDiagram(chart, this));
            diagramList.Add(new DefineNewsMineDiagram(chart, this));
            oxDiagram = new OXDiagram(chart, this);
            diagramList.Add(oxDiagram);
            minDiagramList.Add(new AlarmDiagram(chart, this));
            indexPortionDiagram = new IndexPortionDiagram(chart);
            AlarmStockManage.Reset += delegate
            {
            };
        }
        public bool Vernier
        {
            get
            {
                return oxDiagram.Vernier;
            }
            set
            {
                oxDiagram.Vernier = value;
            }
        }

        public XYStatus XYStatus
        {
            get
            {
                return xyStatus;
            }
        }
        /// <summary>
        /// Assigning an equal code does nothing.
        /// </summary>
        public StockCode StockCode
        {
            get
            {
                return stockCode;
            }
            set
            {
                if (!stockCode.Equals(value))
                {
                    // Switching into or out of Hong Kong resets the slot window to that exchange's
                    // defaults. Entering Hong Kong also forces a single day.
                    if ((stockCode.Exchange == ExchangeType.Hong_Kong || value.Exchange == ExchangeType.Hong_Kong) &&
                        stockCode.Exchange != value.Exchange)
                    {
                        if (value.Exchange == ExchangeType.Hong_Kong)
                        {
                            days = 1;
                            xyStatus.Count = 271;
                            xyStatus.N = 271;
                            xyStatus.Offset = 0;
                        }
                        else
                        {
                            xyStatus.Count = 251;
                            xyStatus.N = 241;
                            xyStatus.Offset = 10;
                        }
                    }
                    stockCode = value; 
                    if (addons.MainIndex)
                    {
                        addons.SetMainIndex(stockCode, true);
                    }
                    // Replaces the trade date with a default instance. DaysChanged is then raised
                    // with the existing tradeDateList, which is not rebuilt here.
                    TradeDate = new TradeDate();
                    if (daysChanged != null && tradeDateList != null)
                    {
                        daysChanged(this, new ResponseEventArgs<int[]>(tradeDateList));
                    }
                    InitDiagramList();
                }
            }
        }

        /// <summary>
        /// Resets only the overlay diagrams; the layout needs Init(bounds, style).
        /// </summary>
        public void Init()
        {
            InitDiagramList();
        }

        /// <summary>
        /// Resets every diagram with the stock's data. priceLimit is cleared for Hong Kong and
        /// index stocks and left unchanged otherwise.
        /// </summary>
        private void InitDiagramList()
        {
            StockData sd = StockDA.Get(stockCode);
            if (sd != null)
            {
                foreach (IDiagram diagram in diagramList)
                {
                    diagram.Reset(sd);
                }
                indexPortionDiagram.Reset();
                if (stockCode.Exchange == ExchangeType.Hong_Kong || sd.Get<StockInfo>().IsIndex)
                {
                    priceLimit = false;
                }
            }
        }

        public bool IsShowIndex {
            get {
                return isShowIndex;
            }
            set {
                isShowIndex = value;
            }
        }

        public RectangleF Bounds
        {
            get
            {
                return bounds;
            }
        }
        public IList<PortionInfo> Portions
        {
            get
            {
                return portions;
            }
        }
        public RTMinAddons Addons
        {
            get
            {
                return addons;
            }
        }
        public bool BeforeOrder
        {
            get
            {
                return beforeOrder;
            }
            set
            {
                beforeOrder = value;
            }
        }
        public bool OrderTicketsPrice
        {
            get
            {
                return orderTicketsPrice;
            }
            set
            {
                orderTicketsPrice = value;
            }
        }
        public bool OrderTicketsVolume
        {
            get
            {
                return orderTicketsVolume;
            }
            set
            {
                orderTicketsVolume = value;
            }
        }
        /// <summary>
        /// A positive date forces days to 1. The Days getter also reports 1 for any non-zero date.
        /// </summary>
        public TradeDate TradeDate
        {
            get
            {
                return tradeDate;
            }
            set
            {
                tradeDate = value;
                if (tradeDate.Date > 0)
                {
                    days = 1;
                }
            }
        }
        public bool PriceLimit
        {
            get
            {
                return priceLimit;
            }
            set
            {
                priceLimit = value;
            }
        }

        /// <summary>
        /// Turning half-day mode off sets days to 1, dropping any multi-day count.
        /// </summary>
        public bool Half
        {
            get
            {
                return days == 0.5;
            }
            set
            {
                if (value)
                {
                    days = 0.5f;
                }
                else
                {
                    days = 1;
                }
            }
        }
        /// <summary>
        /// The getter truncates days and reports 1 for half-day mode and for historical views.
        /// </summary>
        public int Days
        {
            get
            {
                if (days >= 1 && TradeDate.Date == 0)
                {
                    return (int)days;
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                // Builds tradeDateList with Days entries ending at the market's OrigDate. Values
                // below 1 leave days alone and make the list a single zero entry.
                if (value >= 1)
                {
                    days = value;
                    // The array is sized through the Days getter, so in a historical view it gets
                    // one entry.
                    tradeDateList = new int[Days];
                    MarketInfo mi = StockDA.Get(stockCode.Exchange);
                    int[] tradeDates = StockDA.GetData<int[]>("TradeDates");
                    int index = Array.FindLastIndex<int>(tradeDates, delegate(int d)
                    {
                        return d == mi.OrigDate;
                    });
                    
                    // If OrigDate is missing from TradeDates, it fills the last entry and the rest
                    // are copied from the end of TradeDates. For example, 100 dates and Days 3
                    // copy entries 98 and 99. If OrigDate is found at index 99, entries 97 to 99
                    // are copied.
                    if (index < 0)
                    {
                        tradeDateList[Days - 1] = mi.OrigDate;
                        Array.Copy(tradeDates, tradeDates.Length + 1 - tradeDateList.Length, tradeDateList, 0, tradeDateList.Length - 1);
                    }
                    else
                    {
                        Array.Copy(tradeDates, index + 1 - tradeDateList.Length, tradeDateList, 0, tradeDateList.Length);
                    }
                    if (daysChanged != null)
                    {
                        daysChanged(this, new ResponseEventArgs<int[]>(tradeDateList));
                    }
                }
                else
                {
                    tradeDateList = new int[1];
                }
            }
        }

        /// <summary>
        /// While tradeDateList is still null, before Days is first set, Array.Exists throws
        /// ArgumentNullException.
        /// </summary>
        public bool ContainsTradeDate(int tradeDate)
        {
            return Array.Exists<int>(tradeDateList, delegate(int d)
            {
                return d == tradeDate;
            });
        }
        /// <summary>
        /// The handler list is changed under a lock on the type object.
        /// </summary>
        public event EventHandler<ResponseEventArgs<int[]>> DaysChanged
        {
            add
            {
                lock (typeof(RTMinDiagram))
                {
                    daysChanged += value;
                }
            }
            remove
            {
                lock (typeof(RTMinDiagram))
                {
                    daysChanged -= value;
                }
            }
        }
        #region 函数
        /// <summary>
        /// Slots per day: 271 for Hong Kong, 251 for a single day with beforeOrder, 241 otherwise.
        /// </summary>
        private int N
        {
            get
            {
                if (stockCode.Exchange == ExchangeType.Hong_Kong)//港股
                    return 271;
                if (Days > 1)
                    return 241;
                if(BeforeOrder)
                    return 251;
                return 241;
            }
        }

        /// <summary>
        /// Maps the cursor to its day, e.g. N = 241 and Current 300 give tradeDateList[1]. A single
        /// day returns 0.
        /// </summary>
        public int GetCurrentDate()
        {
            if (Days > 1)
            {
                return tradeDateList[xyStatus.Current / N];
            }
            else
                return 0;
        }
        /// <summary>
        /// Falls back to the market's OrigDate when GetCurrentDate returns 0.
        /// </summary>
        public int GetCurrentDateEx()
        {
            int date = GetCurrentDate();
            if (date == 0)
            {
                MarketInfo mi = StockDA.Get(StockCode.Exchange);
                date = mi.OrigDate;
            }
            return date;
        }
        /// <summary>
        /// Returns the item under the cursor, with an empty TimeStamp filled from RTMinTimes.
        /// Outside items it returns a new default item.
        /// </summary>
        public MinuteDataItem GetCurrentItemData()
        {
            if (items != null && items.Length > xyStatus.Current)
            {
                MinuteDataItem mi = items[xyStatus.Current];
                if (mi.TimeStamp == 0)
                {
                    // Multi-day views on other exchanges add the ten leading slots back, as
                    // ForEach does in Draw.
                    int ii = xyStatus.Current;
                    if (Days > 1 && stockCode.Exchange < ExchangeType.Hong_Kong)
                    {
                        ii = xyStatus.Current % N + 10;
                    }
                    if (DataUtility.RTMinTimes(stockCode.Exchange).Length > ii)
                    {
                        mi.TimeStamp = DataUtility.RTMinTimes(stockCode.Exchange)[ii];
                    }
                }
                return mi;
            }
            else
            {
                return new MinuteDataItem();
            }
        }
        /// <summary>
        /// Live views only. Zooming in removes a day down to 1, and zooming out adds one up to 10.
        /// Returns true when Days changed, which rebuilds tradeDateList and raises DaysChanged;
        /// Init must run to redo the layout.
        /// </summary>
        public bool Zoom(bool zoom)
        {
            if (tradeDate.Date == 0)
            {
                if (zoom)
                {
                    if (Days > 1)
                    {
                        Days -= 1;
                        return true;
                    }
                }
                else
                {
                    if (Days < 10)
                    {
                        Days += 1;
                        return true;
                    }
                }
            }
            return false;
        }
        public MinuteDataItem[] Data
        {
            get
            {
                return items;
            }
        }
        /// <summary>
        /// Raised by Init with the new price panel bounds.
        /// </summary>
        public event BoundsChanged portions0BoundChanged;
        public void Init(RectangleF bounds, Style style)
        {
            this.style = style;
            sd = StockDA.Get(stockCode);
            float labelWidth = 60;
            float rowHeight = this.style.RowHeight;
            // Keeps 60 px for labels on each side and one row height for the header above and the
            // time axis below. For example, 800x600 with a 20 px row gives a 680x560 plot area.
            this.bounds = new RectangleF(bounds.X + labelWidth, bounds.Y + rowHeight, bounds.Width - labelWidth - labelWidth, bounds.Height - rowHeight - rowHeight);
            // Without the index panel the split is 2/3 price and 1/3 volume. With it, price and
            // volume share 3/4 at 2:1 and the index gets 1/4, e.g. height 560 gives 280, 140 and
            // 140.
            RectangleF portionBounds1 = new RectangleF(this.bounds.X, this.bounds.Y, this.bounds.Width, this.bounds.Height / 3f * 2f);
            RectangleF portionBounds2 = new RectangleF(this.bounds.X, portionBounds1.Bottom, this.bounds.Width, this.bounds.Height / 3f);
            RectangleF portionBounds3 = new RectangleF(this.bounds.X, portionBounds2.Bottom, 0, 0);
            if (isShowIndex)
            {
                portionBounds1 = new RectangleF(this.bounds.X, this.bounds.Y, this.bounds.Width, this.bounds.Height * 3f / 4 / 3 * 2);
                portionBounds2 = new RectangleF(this.bounds.X, portionBounds1.Bottom, this.bounds.Width, this.bounds.Height * 3f / 4 / 3);
                portionBounds3 = new RectangleF(this.bounds.X, portionBounds2.Bottom, this.bounds.Width, this.bounds.Height / 4);
            }
            indexPortionDiagram.SetBounds(portionBounds3);

            float portions0Range = 0;
            float portions0Offset = 0;
            float portions1Range = 0;
            // Without stock data, Init returns here and the portions keep their previous scales.
            if (sd == null) return;
            StockInfo si = sd.Get<StockInfo>();
            // A single Hong Kong day shows all 271 slots. Elsewhere 251 slots are counted, and the
            // first ten are hidden (N 241, Offset 10) for indices or when beforeOrder is off.
            if (days == 1)
            {
                if (stockCode.Exchange == ExchangeType.Hong_Kong) {
                    xyStatus.Count = 271;
                    xyStatus.N = 271;
                    xyStatus.Offset = 0;
                } else {
                    xyStatus.Count = 251;
                    if (si.IsIndex || !beforeOrder)
                    {
                        xyStatus.N = 241;
                        xyStatus.Offset = 10;
                    }
                    else
                    {
                        xyStatus.N = 251;
                        xyStatus.Offset = 0;
                    }
                }
            }
            else if (days == 0.5)
            {
                // Hong Kong reads Shanghai's market info. The half shown depends on whether
                // OrigTime is at least 130000.
                MarketInfo mi = StockDA.Get(stockCode.Exchange == ExchangeType.Hong_Kong ? ExchangeType.ShangHai : stockCode.Exchange);
                if (stockCode.Exchange == ExchangeType.Hong_Kong)
                {
                    xyStatus.Count = 271;
                    if (mi.OrigTime >= 130000)
                    {
                        xyStatus.N = 135;
                        xyStatus.Offset = 136;
                    }
                    else
                    {
                        xyStatus.N = 136;
                        xyStatus.Offset = 0;
                    }
                }
                else 
                {
                    xyStatus.Count = 251;
                    if (mi.OrigTime >= 130000)
                    {
                        xyStatus.N = 120;
                        xyStatus.Offset = 131;
                    }
                    else
                    {
                        xyStatus.N = 121;
                        xyStatus.Offset = 10;
                    }
                }
            }
            else if (days > 1)
            {
                // Several days show N slots per day with no offset.
                xyStatus.Count = N * Days;
                xyStatus.N = xyStatus.Count;
                xyStatus.Offset = 0;
            }
            // Days whose temporary data is missing keep the array's default elements in their
            // block.
            if (Days > 1)
            {
                items = new MinuteDataItem[Days * N];
                MinuteDataItem[] today = sd.Get<MinuteDataItem[]>();
                if (today != null)
                {
                    // Each day's source array has ten leading slots, which are skipped; a Hong Kong
                    // day has none. Today goes into the last block of N slots, and earlier days go
                    // into their own blocks by position.
                    Array.Copy(today, stockCode.Exchange == ExchangeType.Hong_Kong ? 0 : 10, items, (Days - 1) * N, N);
                }
                for (int j = tradeDateList.Length - 2; j >= 0; j--)
                {
                    MinuteDataItem[] list = sd.GetTempData<MinuteDataItem[]>(tradeDateList[j].ToString());
                    if (list != null)
                    {
                        Array.Copy(list, stockCode.Exchange == ExchangeType.Hong_Kong ? 0 : 10, items, j * N, N);
                    }
                }
            }
            else
            {
                // A single day comes from the live array or, for a historical date, from temporary
                // data keyed by the date string.
                items = TradeDate.Date == 0 ? sd.Get<MinuteDataItem[]>() : sd.GetTempData<MinuteDataItem[]>(TradeDate.Date.ToString());
            }

            if (items != null && items.Length > 0)
            {
                float minHold = float.MaxValue;
                float maxValue = 0;
                float minValue = float.MaxValue;
                float maxTrade = 0;
                float maxHold = 0;
                // With priceLimit on a live day, the axis starts from the limit prices and the
                // price scan below does not change them.
                if (priceLimit && TradeDate.Date == 0)
                {
                    minValue = si.TodayBottomPrice;
                    maxValue = si.TodayTopPrice;
                }
                OrderTicketsAverageItem[] orderTickets = sd.Get<OrderTicketsAverageItem[]>();
                
                // The scan starts at Offset, so the hidden leading slots do not affect any range.
                for (int i = xyStatus.Offset; i < items.Length; i++)
                {
                    MinuteDataItem item = items[i];
                    
                    // Averages widen the range only on the last day and only for category indices
                    // and the listed fund and bond types.
                    if (i > (Days - 1) * N
                        && (si.IsCategoryIndex || si.InstrumentType == InstrumentType.ConvertibleBond || si.InstrumentType == InstrumentType.Etf || si.InstrumentType == InstrumentType.IndexFund_Lof || si.InstrumentType==InstrumentType.EtfExchange || si.InstrumentType==InstrumentType.LofExchange)
                        && item.AveragePx > 0)
                    {
                        if (maxValue < item.AveragePx)
                            maxValue = item.AveragePx;
                        if (minValue > item.AveragePx)
                            minValue = item.AveragePx;
                    }
                    // Only priced slots count, which also keeps volume and holdings from unpriced
                    // slots out of the maxima.
                    if (item.LastPx > 0)
                    {
                        if (!priceLimit || Days > 1 || TradeDate.Date != 0)
                        {
                            if (maxValue < item.LastPx)
                                maxValue = item.LastPx;
                            if (minValue > item.LastPx)
                                minValue = item.LastPx;
                        }
                        if (maxTrade < item.Volume)
                            maxTrade = item.Volume;
                        if (stockCode.Exchange == ExchangeType.Hong_Kong) {
                            if (maxHold < item.HoldVolume) {
                                maxHold = item.HoldVolume;
                            }
                            if (minHold > item.HoldVolume) {
                                minHold = item.HoldVolume;
                            }

                        }
                        // Ticket indices here use i % N, without the ten-slot adjustment that Draw
                        // applies.
                        if (TradeDate.Date == 0)
                        {
                            if (orderTicketsPrice)
                            {
                                //如果是当日的数据 累加价格和数量的实时数据
                               
                                int m = i % N;
                                if (orderTickets != null && orderTickets.Length > m)
                                {
                                    OrderTicketsAverageItem ota = orderTickets[m];
                                    if (ota.AvgOfferPrice > maxValue)
                                    {
                                        maxValue = ota.AvgOfferPrice;
                                    }
                                    if (ota.AvgBidPrice > 0 &&//在没有买盘的时候发默认为0
                                        ota.AvgBidPrice < minValue)
                                    {
                                        minValue = ota.AvgBidPrice;
                                    }
                                }
                            }

                            if (orderTicketsVolume)
                            {
                                int m = i % N;
                                if (orderTickets != null && orderTickets.Length > m)
                                {
                                    OrderTicketsAverageItem ota = orderTickets[m];
                                    if (ota.TotalBidQty > maxTrade)
                                    {
                                        maxTrade = ota.TotalBidQty;
                                    }
                                    if (ota.TotalOfferQty > maxTrade)
                                    {
                                        maxTrade = ota.TotalOfferQty;
                                    }
                                }
                            }
                        }
                    }
                }
                // Add-on stocks and lxItems may widen the range through ref. A live day without
                // minute data gets a zero price range.
                if (TradeDate.Date == 0)
                {
                    addons.Calc(stockCode, ref maxValue, ref minValue);
                    MinuteDataItem[] todayItems = sd.Get<MinuteDataItem[]>();
                    if (todayItems != null)
                    {
                        lxItems = RTMinUtility.GetLXItems(si,stockCode, todayItems, sd.Get<IndexData>(), ref maxValue, ref minValue);
                    }
                    else
                    {
                        lxItems = null;
                        maxValue = 0;
                        minValue = 0;
                    }
                }
                else
                {
                    lxItems = null;
                }
                // The price range is twice the larger deviation from prePrice, so prePrice sits at
                // the centre. For example, prePrice 10, max 10.5 and min 9.8 give Range 1.0 and
                // Offset 0.5 - 10 = -9.5.
                float prePrice = TradeDate.Date == 0 ? si.PrevClosePx : TradeDate.PrePrice;
                portions0Range = Math.Max(Math.Abs(maxValue - prePrice), Math.Abs(minValue - prePrice)) * 2;
                portions0Offset = portions0Range / 2 - prePrice;
                // Adds 5% headroom above the largest volume.
                portions1Range = maxTrade * 1.05f;
                if (stockCode.Exchange == ExchangeType.Hong_Kong) {
                    // With max 1000 and min 800, Range is 400 and Offset 1000 - 800 - 800 = -600.
                    // If there are no holdings, both are 0.
                    piHold.Range = maxHold == 0 ? 0 : (maxHold - minHold) * 2;
                    piHold.Offset = maxHold == 0 ? 0 : maxHold - minHold - minHold;
                }
            }
            // These are written even without items, leaving zero ranges that DrawCoordinate's
            // guards handle.
            portions[0].Range = portions0Range;
            portions[0].Offset = portions0Offset;
            portions[0].Bounds = portionBounds1;
            if (portions0BoundChanged != null)
                portions0BoundChanged(portionBounds1);
            portions[1].Range = portions1Range;
            portions[1].Offset = 0;
            portions[1].Bounds = portionBounds2;
            portions[2] = indexPortionDiagram.Portion;
            if (items != null)
            {
                foreach (IDiagram diagram in diagramList)
                {
                    diagram.Init(items, sd, xyStatus);
                }
                // InitData builds the K data first. The range callback then hands the index panel
                // a max of 0 and a min of float.MaxValue.
                if (isShowIndex)
                {
                    InitData();
                    float maxValue = 0f;
                    float minValue = float.MaxValue;
                    IndexPortionDiagram.SetRange sr = delegate(ref float maxValue0, ref float minValue0)
                        {
                            maxValue0 = maxValue;
                            minValue0 = minValue;
                        };
                    indexPortionDiagram.InitRange(items, sd, xyStatus, sr);
                }
                
            }
        }
        
        /// <summary>
        /// 设置鼠标坐标
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool SetXY(int x, int y)
        {
            // Recomputes Current from x through XYUtility.GetIndex. Returns true only when the
            // mouse position changed.
            if (xyStatus.X != x || xyStatus.Y != y)
            {
                xyStatus.X = x;
                xyStatus.Y = y;
                xyStatus.Current = XYUtility.GetIndex(x, xyStatus.N, xyStatus.Offset, bounds);
                return true;
            }
            return false;
        }

        public int CurrentIndex
        {
            get
            {
                return xyStatus.Current;
            }
        }

        /// <summary>
        /// 移动到
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public bool Move(int n)
        {
            // For index stocks and in half-day mode, moving left from the first visible slot is
            // refused. Otherwise n is added and the result tells whether Current changed.
            if ((sd!=null&&sd.Get<StockInfo>().IsIndex) && xyStatus.Current == xyStatus.Offset && n < 0||Half&&n<0&&xyStatus.Current==xyStatus.Offset)
            {
                return false;
            }
            int current = xyStatus.Current;
            xyStatus.Current += n;
            return current != xyStatus.Current;
        }

        /// <summary>
        /// 当前点移动到第一个
        /// </summary>
        /// <returns>如果没有处于第一个返回原来的值</returns>
        public bool MoveToFirst()
        {
            // Moves the cursor to Offset only when it is to its right.
            if (xyStatus.Current > xyStatus.Offset)
            {
                xyStatus.Current = xyStatus.Offset;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 当前点移动到最后一个
        /// </summary>
        /// <returns>如果没有处于最后一个返回原来的值</returns>
        public bool MoveToLast()
        {
            // Moves the cursor to End only when it is to its left.
            if (xyStatus.Current < xyStatus.End)
            {
                xyStatus.Current = xyStatus.End;
                return true;
            }
            return false;
        }
        #endregion
        #region IRealTimeDataMgr 成员

        public HistoryKData CurrentBaseQuoteData
        {
            get { return provideBaseKData; }
        }

        public HistoryKData GetCurrentQuoteData()
        {
            return provideKData;
        }

        public RealTimeData GetCurrentQuoteLatestData()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public HistoryKData GetSpecifiedQuoteData(BRITEZA.IndexCenterCore.Common.StockInfo info)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Stores the statistics for the index panel to read.
        /// </summary>
        public void SetUdsData(StockUpDownStatData[] udsData)
        {
            indexPortionDiagram.udsData = udsData;
        }
        /// <summary>
        /// Converts each minute item into a K bar whose four prices all equal LastPx. The base and
        /// non-base K data are then built and the index values computed. Without items, the index
        /// panel is reset.
        /// </summary>
        private void InitData()
        {
            if (null != items)
            {
                if (sd == null)
                    return;
                StockInfo si0 = sd.Get<StockInfo>();

                KLineData[] klineData = null;

                if (si0.IsIndex)
                {
                    klineData = Array.ConvertAll(items, delegate(MinuteDataItem mdi)
                    {
                        KLineData kd=new KLineData();
                        // For index stocks, slots with TimeStamp below 925 copy slot 10's price,
                        // volume and amount, keeping their own time.
                        if(mdi.TimeStamp<925)
                        {
                            kd.HighPx = items[10].LastPx;
                            kd.LowPx = items[10].LastPx;
                            kd.OpenPx = items[10].LastPx;
                            kd.LastPx = items[10].LastPx;
                            kd.TradeTime = mdi.TimeStamp;
                            kd.TradeQty = items[10].Volume;
                            kd.TradeValue = items[10].Amount;
                        }
                        else
                        {
                            kd.HighPx = mdi.LastPx;
                            kd.LowPx = mdi.LastPx;
                            kd.OpenPx = mdi.LastPx;
                            kd.LastPx = mdi.LastPx;
                            kd.TradeTime = mdi.TimeStamp;
                            kd.TradeQty = mdi.Volume;
                            kd.TradeValue = mdi.Amount;
                        }
                        return kd;
                    });
                }
                else
                {
                    klineData = Array.ConvertAll(items, delegate(MinuteDataItem mdi)
                    {
                        return new KLineData()
                        {
                            HighPx = mdi.LastPx,
                            LowPx = mdi.LastPx,
                            OpenPx = mdi.LastPx,
                            LastPx = mdi.LastPx,
                            TradeTime = mdi.TimeStamp,
                            TradeQty = mdi.Volume,
                            TradeValue = mdi.Amount
                        };
                    });
                }

                provideBaseKData = Logic.GetProvideKData(stockCode, klineData, TransFSPeriods, true);
                provideKData = Logic.GetProvideKData(stockCode, klineData, TransFSPeriods, false);
                indexPortionDiagram.CalculateIdx(this);
            }
            else
            {
                indexPortionDiagram.Reset();
            }

        }
        
        /// <summary>
        /// Returns 4 for both base and non-base data; passed to Logic.GetProvideKData.
        /// </summary>
        public int TransFSPeriods(bool baseData)
        {
            return 4;
        }
        #endregion
    }
}
