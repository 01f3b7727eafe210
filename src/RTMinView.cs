/*
 * Shows an intraday minute chart for one security, with optional overlaid securities, and lets the
 * user drive it by keyboard, mouse wheel and a right-click menu. An RTMinDiagram holds the view
 * state (security, trade date, day count, overlays, display toggles) and does the painting. This
 * class changes that state, sends requests through the injected quote service via Request and
 * RequestData, and repaints when event-broker subscriptions deliver responses. Requests are sent
 * only while the control is visible, and painting returns early until the Style dependency has
 * been set. Changes of security and visibility are published to linked add-ins as events.
 */
using System;
using BRITEZA.DBY.MVC.EventBroker;
using System.ComponentModel;
using BRITEZA.DBY.AddIn;
using System.Drawing;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Client.Common;
using System.Windows.Forms;
using System.IO;
using System.Text;
using BRITEZA.DBY.Remoting;
using BRITEZA.DBY.IoC;
using BRITEZA.DBY.Controls;

namespace BRITEZA.DBY.AddIns
{
    /// <summary>
    /// The view paints through the TierChart hooks overridden below: OnDraw for the chart,
    /// OnDrawActiveObjects for the live layer and OnDrawTier for analysis lines.
    /// </summary>
    [AddInPart("分时走势", "行情", "JRJC", "1.0", "2009-3-30", "RTMin")]
    public class RTMinView : TierChart
    {

        /// <summary>
        /// Read only in PopUp, where the identity's data level decides whether the order-ticket
        /// toggles are offered.
        /// </summary>
        private IRemoting remoting;
        [Dependency]
        public IRemoting Remoting { get { return remoting; } set { remoting = value; } }


        /// <summary>
        /// Every data request goes through this service, including the one in the constructor's
        /// DaysChanged handler, so it must be set before the day count can change.
        /// </summary>
        private BRITEZA.DBY.Entity.Interface.IStockQuote stockQuote;
        [Dependency]
        public BRITEZA.DBY.Entity.Interface.IStockQuote StockQuote { set { stockQuote = value; } }


        /// <summary>
        /// While null, OnDraw and OnDrawActiveObjects paint nothing; the length of DefineColors
        /// also caps how many overlays may be added.
        /// </summary>
        private Style style;
        [Dependency]
        public Style Style { set { style = value; } }

        /// <summary>
        /// Used to open other documents: on Enter and from the stock-group form built in PopUp.
        /// </summary>
        private IAddInContainer addInContainer;
        [Dependency]
        public IAddInContainer AddInContainer { set { addInContainer = value; } }

        /// <summary>
        /// Holds the most recent context menu so the next right-click can dispose it before
        /// building a new one.
        /// </summary>
        private ContextMenuStrip popUpMenu;

        /// <summary>
        /// Raised only from the StockCode setter, after the new security's data has been requested.
        /// </summary>
        private EventHandler<DataEventArgs<StockCode>> stockChanged;
        [BRITEZA.DBY.AddIn.LinkageEventPublication("切换证券代码")]
        public event EventHandler<DataEventArgs<StockCode>> StockChanged
        {
            add { stockChanged += value; }
            remove { stockChanged -= value; }
        }

        /// <summary>
        /// Raised from OnVisibleChanged on both show and hide, with the new Visible value.
        /// </summary>
        private EventHandler<DataEventArgs<bool>> visibleChanged;
        [BRITEZA.DBY.AddIn.LinkageEventPublication("可见状态切换")]
        public event EventHandler<DataEventArgs<bool>> VisibleChanged
        {
            add { visibleChanged += value; }
            remove { visibleChanged -= value; }
        }

        /// <summary>
        /// Unlike the StockCode setter, this does not raise StockChanged, so a code pushed in from
        /// a linked add-in is not published back. It also leaves the index-portion flags as they
        /// are.
        /// </summary>
        [BRITEZA.DBY.AddIn.LinkageEventSubscription("设置证券代码")]
        public void SetStock(object sender, DataEventArgs<StockCode> e)
        {
            // Comparing first means receiving the current security again sends no new request.
            if (!diagram.StockCode.Equals(e.Data))
            {
                diagram.StockCode = e.Data;
                Request();
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets font-based scaling and a default size of 600 by 500.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RTMinView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RTMinView";
            this.Size = new System.Drawing.Size(600, 500);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Created in the constructor and never replaced; StockCode, TradeDate and most menu
        /// toggles read and write its state.
        /// </summary>
        private RTMinDiagram diagram = null;

        /// <summary>
        /// Built from this view and the diagram; its lines are painted only when the diagram shows
        /// one day or fewer.
        /// </summary>
        private DrawAnalysisLine analysisLine = null;

        /// <summary>
        /// Exposed through ActionStatus; nothing else in this class reads it.
        /// </summary>
        private ActionStatus status = ActionStatus.点击选择;

        public RTMinView()
        {
            InitializeComponent();

            diagram = new RTMinDiagram(this);
            // e.Data holds one entry per day. The loop runs from Length-2 down to 0, so the last
            // entry is skipped. For example, with 3 entries, minute data is requested for indices
            // 1 and then 0.
            diagram.DaysChanged += (sender, e) =>
            {
                for (int i = e.Data.Length - 2; i >= 0; i--)
                {
                    stockQuote.RequestMinuteData(StockCode.Exchange, StockCode.StockId, e.Data[i]);
                }
            };

            // Only the right button opens the menu, at the click point in control coordinates.
            this.MouseClick += (sender, e) =>
            {
                if(e.Button == MouseButtons.Right)
                {
                    PopUp(e.X, e.Y);
                }
            };

            // Must be created after the diagram, because it takes the diagram as an argument.
            analysisLine = new DrawAnalysisLine(this, diagram);

            // A second handler on the same event ends any analysis line in progress. Handlers run
            // in the order they were added, so the older-day requests above go out first.
            diagram.DaysChanged += (sender, e) =>
            {
                analysisLine.EndDrawLine();
            };


        }

        /// <summary>
        /// Pushed quote updates refresh only the live view. A TradeDate whose Date is above 0 is a
        /// historical day, and those pushes are ignored for it.
        /// </summary>
        [BRITEZA.DBY.MVC.EventBroker.EventSubscription("topic://BRITEZA.DBY.Interface/StockQuote/QuoteDataUpdate")]
        public void OnQuoteDataUpdate(object sender, EventArgs e)
        {
            if (diagram.TradeDate.Date > 0) return;

            RequestData();
        }

        [Browsable(false)]
        [AddInParameter]
        public StockCode StockCode
        {
            get { return diagram.StockCode; }
            // Order matters here: the diagram is updated first, then data is requested, then
            // StockChanged is raised and the index-portion flags are adjusted. Setting the current
            // security again does nothing.
            set
            {
                if (!diagram.StockCode.Equals(value))
                {
                    diagram.StockCode = value;
                    Request();
                    if (stockChanged != null)
                        stockChanged(this, new DataEventArgs<StockCode>(diagram.StockCode));

                    // 目前仅用于在沪深300加载成交家数图表
                    if (value.StockId == "399300" && diagram.indexPortionDiagram != null)
                    {
                        // For that one code the up/down statistics are enabled and the index panel
                        // is shown. Any other code switches both off. When indexPortionDiagram is
                        // null, neither branch runs.
                        diagram.indexPortionDiagram.IsUdsEnabled = true;
                        diagram.IsShowIndex = true;
                    }
                    else if (diagram.indexPortionDiagram != null)
                    {
                        diagram.indexPortionDiagram.IsUdsEnabled = false;
                        diagram.IsShowIndex = false;
                    }
                }
            }
        }

        [Browsable(false)]
        [AddInParameter]
        public TradeDate TradeDate
        {
            get { return diagram.TradeDate; }
            set
            {
                // Only a different date triggers Request. Elsewhere in this class, a Date of 0
                // means the current session.
                if (!diagram.TradeDate.Equals(value))
                {
                    diagram.TradeDate = value;
                    Request();
                }
            }
        }

        /// <summary>
        /// Data requests are skipped while the control is hidden, so showing it catches up by
        /// resetting the analysis-line period to d, re-attaching its draw-object events and
        /// requesting again.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (Visible)
            {
                analysisLine.DrawInfoObj.DataPeriods = DataPeriods.d;
                analysisLine.ResetDrawObjsEvents();
                Request();
            }

            if (visibleChanged != null)
                visibleChanged(this, new DataEventArgs<bool>(Visible));
        }

        /// <summary>
        /// Request sends nothing if the control is not visible yet; diagram.Init runs after it in
        /// either case.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Request();

            diagram.Init();
        }

        /// <summary>
        /// Requests data, then repaints the full chart, then the live layer. The same
        /// Draw-then-DrawActiveObjects order is followed everywhere in this class.
        /// </summary>
        private void Request()
        {
            if (!Visible)
                return;

            RequestData();
            this.Draw();
            this.DrawActiveObjects();
        }

        /// <summary>
        /// Only sent when the quote service reports authentication. The payload is 13 bytes: 1
        /// exchange byte followed by a 12-byte code field.
        /// </summary>
        private void RequestDataList(byte exchange, int cmd, string code)
        {
            if (stockQuote.IsAuthenicated)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.WriteByte(exchange);
                    // 12 bytes matches the field width that OnResponsed reads back with
                    // Encoding.Unicode.
                    ms.Write(UnicodeUtility.GetBytes(code, 12), 0, 12);
                    stockQuote.Request(cmd, ms.ToArray());
                }
            }
        }

        /// <summary>
        /// First the main security's minute data is requested for the diagram's trade date, then
        /// each overlay's for the same date. Minute-data replies arrive in OnMinuteDataResponsed;
        /// the order-ticket and up/down replies arrive in OnResponsed.
        /// </summary>
        private void RequestData()
        {
            if (!Visible)
                return;
            
            stockQuote.RequestMinuteData(StockCode.Exchange, StockCode.StockId, diagram.TradeDate.Date);
            diagram.Addons.ForEach(stock =>
            {
                stockQuote.RequestMinuteData(stock.Exchange, stock.StockId, diagram.TradeDate.Date);
            });

            RequestOrderTickets();
            RequestStockUpDownStat();
        }

        /// <summary>
        /// Sends command 32 with the serialized StockCode only when at least one order-ticket
        /// display is on. The reply is handled in the command-32 branch of OnResponsed.
        /// </summary>
        private void RequestOrderTickets()
        {
            if (diagram.OrderTicketsPrice || diagram.OrderTicketsVolume)
            {
                stockQuote.Request(32, BinaryUtility.GetBytes(StockCode));
            }

        }

        /// <summary>
        /// Sent only for that code when the index-portion panel exists and is set to that indicator
        /// name. The payload is 21 bytes: exchange byte, 12-byte code, then the ints 0 and 930 in 4
        /// bytes each, in machine byte order, from BitConverter.
        /// </summary>
        private void RequestStockUpDownStat()
        {
            //请求沪深300购物成交家数
            if (StockCode.StockId == "399300"
                && diagram.indexPortionDiagram != null
                && diagram.indexPortionDiagram.IdxName == "涨跌家数")
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.WriteByte((byte)StockCode.Exchange);
                    ms.Write(UnicodeUtility.GetBytes(StockCode.StockId, 12), 0, 12);
                    ms.Write(BitConverter.GetBytes(0), 0, 4);
                    ms.Write(BitConverter.GetBytes(930), 0, 4);
                    stockQuote.Request(60, ms.ToArray());
                }
            }

        }

        /// <summary>
        /// Both replies start with a 1-byte exchange and a 12-byte Unicode code. A reply for a
        /// security other than the current one is dropped, so a stale reply after switching
        /// security changes nothing.
        /// </summary>
        [BRITEZA.DBY.MVC.EventBroker.EventSubscription("topic://BRITEZA.DBY.Interface/StockQuote/Responsed")]
        public void OnResponsed(object sender, BRITEZA.DBY.Entity.Interface.ResponseEventArgs<BRITEZA.DBY.Entity.Interface.ResponseData> e)
        {
            BRITEZA.DBY.Entity.Interface.ResponseData data = e.Data;
            if (data.Command == 32 && data.Usable)
            {
                // Layout traced: exchange at offset 0, code at 1 to 12, a 16-bit count at 13 and
                // 14, items from 15. A count of 0 leaves the cached items and the chart untouched.
                int offset = 0;
                ExchangeType ex = (ExchangeType)data.Body[offset];
                offset++;
                string sk = Encoding.Unicode.GetString(data.Body, offset, 12);
                offset += 12;

                if (StockCode.Equals(ex, sk))
                {
                    int len = BitConverter.ToInt16(data.Body, offset);
                    offset += 2;
                    if (len > 0)
                    {
                        // The items are stored in the StockDA cache under this security instead of
                        // in the diagram; the repaint that follows picks them up from there.
                        StockDA.Set<OrderTicketsAverageItem[]>(StockCode, data.Body.GetObjects<OrderTicketsAverageItem>(offset, len));
                        Draw();
                        DrawActiveObjects();
                    }
                }
            }
            else if (data.Command == 60 && data.Usable)
            {
                // Layout traced: exchange at 0, code at 1 to 12, an int at 13 to 16, the count
                // read as Int16 at 17, items starting at 21.
                int offset = 0;
                ExchangeType ex = (ExchangeType)data.Body[offset];
                offset++;
                string sk = Encoding.Unicode.GetString(data.Body, offset, 12);
                offset += 12;
                int unKown = BitConverter.ToInt32(data.Body, offset);
                offset += 4;
                if (StockCode.Equals(ex, sk))
                {
                    int len = BitConverter.ToInt16(data.Body, offset);
                    offset += 4;
                    if (len > 0)
                    {
                        StockUpDownStatData[] sudsd = data.Body.GetObjects<StockUpDownStatData>(offset, len);
                        // The diagram receives the parsed items directly, and then the view
                        // repaints.
                        diagram.SetUdsData(sudsd);
                        Draw();
                        DrawActiveObjects();
                    }
                }
            }
        }

        /// <summary>
        /// A reply leads to a repaint only for the main security or an overlay. In single-day view
        /// any such reply is enough. In multi-day view the reply's date must be one of the
        /// diagram's days, or 0.
        /// </summary>
        [BRITEZA.DBY.MVC.EventBroker.EventSubscription("topic://BRITEZA.DBY.Interface/StockQuote/MinuteDataResponsed")]
        public void OnMinuteDataResponsed(object sender, BRITEZA.DBY.Entity.Interface.ResponseEventArgs<StockItem<Int32>> e)
        {
            StockCode stock = StockCode;
            
            if (stock.Equals(e.Data.StockCode) || diagram.Addons.Contains(e.Data.StockCode))
            {
                if (diagram.Days == 1)
                {
                    Draw();
                    DrawActiveObjects();
                }
                else if (diagram.ContainsTradeDate(e.Data.Data) || e.Data.Data == 0)
                {
                    Draw();
                    DrawActiveObjects();
                }
            }
        }

        /// <summary>
        /// Init gets the current bounds and style before every paint, so the layout follows
        /// resizing and style changes.
        /// </summary>
        protected override void OnDraw(Graphics g, RectangleF bounds)
        {
            if (style == null) return;

            diagram.Init(bounds, style);
            diagram.Draw(g);
        }

        /// <summary>
        /// The cache callback is passed to the diagram unchanged.
        /// </summary>
        protected override void OnDrawActiveObjects(Graphics g, RectangleF bounds, Action<Rectangle> cacheRectange)
        {
            if (style == null) return;

            diagram.DrawActiveObjects(g, cacheRectange);
        }

        /// <summary>
        /// Analysis lines are drawn only in single-day view.
        /// </summary>
        protected override void OnDrawTier(Graphics g, RectangleF bounds)
        {
            if (diagram.Days <= 1)
                analysisLine.Draw(g);
        }

        public ActionStatus ActionStatus
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Arrow keys and Tab would normally move focus. Marking them as input keys lets them reach
        /// OnKeyDown.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.Tab:
                    return true;
            }

            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// For the Exponent exchange, Up and Down return without zooming. Up and Down use ReDraw,
        /// the move keys repaint only the live layer, and the remaining cases repaint both.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            switch (e.KeyCode)
            {
                case Keys.Up:
                    if (StockCode.Exchange == ExchangeType.Exponent)
                        return;
                    if (diagram.Zoom(true))
                    {
                        ReDraw();
                        DrawActiveObjects();
                    }
                    break;
                case Keys.Down:
                    if (StockCode.Exchange == ExchangeType.Exponent)
                        return;
                    if (diagram.Zoom(false))
                    {
                        ReDraw();
                        DrawActiveObjects();
                    }
                    break;
                case Keys.Left:
                    if (diagram.Move(-1))
                    {
                        DrawActiveObjects();
                    }
                    break;
                case Keys.Right:
                    if (diagram.Move(1))
                    {
                        DrawActiveObjects();
                    }
                    break;
                case Keys.Home:
                    if (diagram.MoveToFirst())
                    {
                        DrawActiveObjects();
                    }
                    break;
                case Keys.End:
                    if (diagram.MoveToLast())
                    {
                        DrawActiveObjects();
                    }
                    break;
                case Keys.Enter:
                    // The document to open is read through VersionUtility under the name
                    // KLine_Page.
                    addInContainer.LoadDocument(VersionUtility.GetObject<string>("KLine_Page"));
                    break;
                case Keys.Tab:
                    diagram.Half = !diagram.Half;
                    Draw();
                    DrawActiveObjects();
                    break;
                case Keys.O:
                    // The test is for exact equality, so Ctrl+Shift+O does nothing.
                    if (Control.ModifierKeys == Keys.Control)
                    {
                        var stock = new StockPicker().Pick();
                        // Empty picks, securities already overlaid and picks past the menu's cap are ignored.
                        if (!stock.IsEmpty && !diagram.Addons.Contains(stock) && style.DefineColors.Length > diagram.Addons.Count + 1)
                        {
                            diagram.Addons.Add(stock);
                            Request();
                        }
                    }
                    break;
                case Keys.G:
                    if (Control.ModifierKeys == Keys.Control)
                    {
                        // Clearing needs no new data, so only a repaint follows.
                        diagram.Addons.Clear();
                        Draw();
                        DrawActiveObjects();
                    }
                    break;
                default:
                    // Only Alt on its own counts; day-count shortcuts are ignored for the Exponent
                    // exchange.
                    if (Control.ModifierKeys == Keys.Alt)
                    {
                        if (StockCode.Exchange == ExchangeType.Exponent)
                            return;

                        if (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9)
                        {
                            // The digit row maps '1'..'9' to n days and '0' to 10. For
                            // example, Alt+3 gives 3 days and Alt+0 gives 10, matching the menu
                            // range of 1 to 10.
                            diagram.Days = e.KeyCode == Keys.D0 ? 10 : e.KeyCode - Keys.D0;
                            Draw();
                            DrawActiveObjects();
                        }
                        else if (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9)
                        {
                            // The numpad digits follow the same mapping as the digit row.
                            diagram.Days = e.KeyCode == Keys.NumPad0 ? 10 : e.KeyCode - Keys.NumPad0;
                            Draw();
                            DrawActiveObjects();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// PageUp and PageDown step to the previous or next security through the StockCode setter,
        /// so data is requested and StockChanged is raised.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            switch (e.KeyCode)
            {
                case Keys.Prior:
                    StockCode = StockDA.Next(StockCode, -1);
                    break;
                case Keys.Next:
                    StockCode = StockDA.Next(StockCode, 1);
                    break;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // One notch is 120. Rolling up one notch gives 1, which moves to Next(-1), the
            // previous security; rolling down gives Next(1). A partial delta such as 60 gives 0,
            // and the setter ignores an unchanged code.
            int value = e.Delta / 120;

            StockCode = StockDA.Next(StockCode, -value);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // SetXY reports whether the pointer position changed what is shown; only then is the
            // live layer repainted.
            if (diagram.SetXY(e.X, e.Y))
            {
                DrawActiveObjects();
            }
        }

        /// <summary>
        /// No menu is built for the Exponent exchange. For a historical date, the menu offers only
        /// a return to the current day; the live view gets the chart toggles and overlays.
        /// </summary>
        private void PopUp(int x, int y)
        {
            if (StockCode.Exchange == ExchangeType.Exponent)
                return;

            // sdStock may be null when the security is not cached; then stockInfo is the default
            // and several items below are left out.
            var sdStock = StockDA.Get(StockCode);
            var stockInfo = sdStock != null ? sdStock.Get<StockInfo>() : default(StockInfo);

            // The previous right-click's menu is released before a new one is built.
            if (popUpMenu != null)
            {
                popUpMenu.Dispose();
            }
            ContextMenuStrip menu = popUpMenu = new ContextMenuStrip();

            if (diagram.TradeDate.Date > 0)
            {
                ToolStripMenuItem dateMenuItem = new ToolStripMenuItem("当前交易日", null,
                    (sender, e) =>
                    {
                        // A new TradeDate goes through the setter, which re-requests data if the
                        // date differs.
                        TradeDate = new TradeDate();
                    });
                menu.Items.Add(dateMenuItem);
            }
            else
            {
                var exinfo = StockDA.Get(StockCode.Exchange);
                var listDate = sdStock != null ? sdStock.Get<QuoteInfo>().ListDate : default(QuoteInfo).ListDate;
                // The price-limit toggle appears only when the exchange's OrigDate is later than
                // the security's listing date; when sdStock is null, the default ListDate is used.
                if (exinfo.OrigDate > listDate)
                {
                    ToolStripMenuItem priceLimitMenuItem = new ToolStripMenuItem("涨跌停坐标", null,
                        (sender, e) =>
                        {
                            diagram.PriceLimit = !diagram.PriceLimit;
                            Draw();
                            DrawActiveObjects();
                        });
                    priceLimitMenuItem.Checked = diagram.PriceLimit;
                    menu.Items.Add(priceLimitMenuItem);
                }

                ToolStripMenuItem halfMenuItem = new ToolStripMenuItem("半场走势", null,
                    (sender, e) =>
                    {
                        diagram.Half = !diagram.Half;
                        Draw();
                        DrawActiveObjects();
                    });
                halfMenuItem.Checked = diagram.Half;
                menu.Items.Add(halfMenuItem);

                ToolStripMenuItem daysSubMenuItem = new ToolStripMenuItem("多日分时图");
                menu.Items.Add(daysSubMenuItem);

                ToolStripMenuItem daysMenuItem1 = new ToolStripMenuItem("当日分时图", null,
                    (sender, e) =>
                    {
                        diagram.Days = 1;
                        Draw();
                        DrawActiveObjects();
                    });
                daysMenuItem1.Checked = diagram.Days == 1;
                daysSubMenuItem.DropDown.Items.Add(daysMenuItem1);
                daysSubMenuItem.DropDown.Items.Add(new ToolStripSeparator());

                // Items for 2 to 10 days carry their count in Tag, which SetDays reads back. The
                // item for the current day count is checked.
                for (int i = 2; i <= 10; i++)
                {
                    ToolStripMenuItem daysMenuItem = new ToolStripMenuItem(string.Format("最近{0}日", i), null, new System.EventHandler(SetDays));
                    daysMenuItem.Tag = i;
                    daysMenuItem.Checked = diagram.Days == i;
                    daysSubMenuItem.DropDown.Items.Add(daysMenuItem);
                }
            }

            // Overlays can be added and removed only in the live view.
            if (diagram.TradeDate.Date == 0)
            {
                // The number of overlays is capped at the number of defined colors other than entry 0.
                if (style.DefineColors.Length > diagram.Addons.Count + 1)
                {
                    ToolStripMenuItem miAdd = new System.Windows.Forms.ToolStripMenuItem("叠加品种");
                    menu.Items.Add(miAdd);

                    // Hidden when the security itself is flagged IsTopIndex. Turning the main
                    // index off only repaints; turning it on needs its data, so Request runs.
                    if (!stockInfo.IsTopIndex)
                    {
                        ToolStripMenuItem miMainIndex = new ToolStripMenuItem("大盘", null, (sender, e) =>
                        {
                            if (diagram.Addons.MainIndex)
                            {
                                diagram.Addons.SetMainIndex(StockCode, false);
                                Draw();
                                DrawActiveObjects();

                            }
                            else
                            {
                                diagram.Addons.SetMainIndex(StockCode, true);
                                Request();
                            }
                        });
                        miMainIndex.Checked = diagram.Addons.MainIndex;
                        miAdd.DropDown.Items.Add(miMainIndex);
                    }

                    // The colour cap was checked when the menu was built, so it is not checked
                    // again here.
                    ToolStripMenuItem miAddOther = new ToolStripMenuItem("选择", null, (sender, e) =>
                    {
                        var scode = new StockPicker().Pick();
                        if (!scode.IsEmpty && !diagram.Addons.Contains(scode))
                        {
                            diagram.Addons.Add(scode);
                            Request();
                        }
                    });
                    miAdd.DropDown.Items.Add(miAddOther);
                }

                // Overlays not found in StockDA get no item of their own, but "全部" still clears
                // them.
                if (diagram.Addons.Count > 0)
                {
                    ToolStripMenuItem miDel = new ToolStripMenuItem("删除叠加");
                    menu.Items.Add(miDel);
                    ToolStripMenuItem miDelAll = new ToolStripMenuItem("全部", null, (sender, e) =>
                    {
                        diagram.Addons.Clear();
                        Draw();
                        DrawActiveObjects();
                    });
                    miDel.DropDown.Items.Add(miDelAll);

                    diagram.Addons.ForEach(stock =>
                    {
                        var sd = StockDA.Get(stock);

                        if (sd == null) return;

                        ToolStripMenuItem mi = new ToolStripMenuItem(sd.Get<StockInfo>().Symbol, null, (sender, e) =>
                        {
                            diagram.Addons.Remove(stock);
                            Draw();
                            DrawActiveObjects();
                        });

                        miDel.DropDown.Items.Add(mi);
                    });
                }
            }

            // These items apply only to a cached security that is not an index.
            if (sdStock != null && !sdStock.Get<StockInfo>().IsIndex)
            {
                // Offered only for the full-session single-day view.
                if (diagram.Days == 1 && !diagram.Half)
                {
                    ToolStripMenuItem beforeOrderMenuItem = new ToolStripMenuItem("集合竞价", null,
                    (sender, e) =>
                    {
                        diagram.BeforeOrder = !diagram.BeforeOrder;
                        Draw();
                        DrawActiveObjects();
                    });
                    beforeOrderMenuItem.Checked = diagram.BeforeOrder;
                    menu.Items.Add(beforeOrderMenuItem);
                }


                if (diagram.TradeDate.Date == 0)
                {

                    // The order-ticket toggles are offered only to that data level, in the live
                    // view. Turning one on requests its data at once, because no Request runs
                    // here; turning it off only repaints.
                    if (remoting.Identity.Right.DataLevel == UserDataLevel.机构)
                    {
                        ToolStripMenuItem orderTicketsPriceMenuItem = new ToolStripMenuItem("盘口隧道", null,
                            (sender, e) =>
                            {
                                diagram.OrderTicketsPrice = !diagram.OrderTicketsPrice;
                                if (diagram.OrderTicketsPrice)
                                {
                                    // 开通道时，要请求盘口数据
                                    RequestOrderTickets();
                                }
                                Draw();
                                DrawActiveObjects();
                            });
                        orderTicketsPriceMenuItem.Checked = diagram.OrderTicketsPrice;
                        menu.Items.Add(orderTicketsPriceMenuItem);

                        ToolStripMenuItem orderTicketsVolumeMenuItem = new ToolStripMenuItem("操盘线", null,
                            (sender, e) =>
                            {
                                diagram.OrderTicketsVolume = !diagram.OrderTicketsVolume;
                                if (diagram.OrderTicketsVolume)
                                {
                                    // 开通道时，要请求盘口数据
                                    RequestOrderTickets();
                                }
                                Draw();
                                DrawActiveObjects();
                            });
                        orderTicketsVolumeMenuItem.Checked = diagram.OrderTicketsVolume;
                        menu.Items.Add(orderTicketsVolumeMenuItem);
                    }
                }

                // The form opens without blocking. Choosing a group opens a document whose address
                // is built from a format string and the group's ID.
                ToolStripMenuItem stockungroup = new ToolStripMenuItem("所属板块", null,
                    (sender, e) =>
                    {
                        GroupOfStockFrm form = new GroupOfStockFrm();
                        form.Init(StockCode, ParentForm);
                        form.OnShowStockOfGroup += (obj, arg) =>addInContainer.LoadDocument(string.Format(VersionUtility.GetObject<string>("QuoteTableByStockGroup"), arg.Item.ID));
                        form.Show();
                    });
                menu.Items.Add(stockungroup);
            }


            if (sdStock != null)
            {
                if (StockCode.Exchange != ExchangeType.Exponent)
                {
                    ToolStripMenuItem miAddStockToGroup = new ToolStripMenuItem("加入到自选股", null,
                        (sender, e) =>
                        {
                            UserDefineFactory.GetInstance().InsertStockToUserDefineGroup(StockCode);
                        });
                    menu.Items.Add(miAddStockToGroup);
                }

                // Price alerts are offered only for the live view.
                if (diagram.TradeDate.Date == 0)
                {
                    ToolStripMenuItem addtoalarm = new ToolStripMenuItem("价位预警", null,
                        (sender, e) =>
                        {
                            AlarmStockManage.AddAlarmStock(StockCode, TopLevelControl as Form);
                            Draw();
                            DrawActiveObjects();
                        });
                    menu.Items.Add(addtoalarm);
                }
            }

            // Shown at the click point, relative to this control.
            menu.Show(this, x, y);
        }

        /// <summary>
        /// Tag holds the int day count set in PopUp; any other sender type is ignored.
        /// </summary>
        private void SetDays(object sender, System.EventArgs e)
        {
            if (sender is ToolStripItem)
            {
                ToolStripItem toolStripItem = (ToolStripItem)sender;
                this.diagram.Days = (int)toolStripItem.Tag;
                Draw();
                DrawActiveObjects();
            }
        }
    }
}
