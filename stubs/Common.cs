// Stand-in for the client platform's common library (BRITEZA.DBY.Client.Common): the quote cache that the
// quote service stand-in fills, the minute-time table, the host's settings, and the small dialogs and user
// data (stock picker, groups, own stocks, price alarms) that the add-in's context menu opens.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BRITEZA.DBY.Entity;

namespace BRITEZA.DBY.Client.Common
{
    /// <summary>The quote cache: one StockData a security, the markets, and named data.</summary>
    public static class StockDA
    {
        private static readonly Dictionary<StockCode, StockData> stocks = new Dictionary<StockCode, StockData>();
        private static readonly List<StockCode> codes = new List<StockCode>();
        private static readonly Dictionary<ExchangeType, MarketInfo> markets = new Dictionary<ExchangeType, MarketInfo>();
        private static readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public static StockData Get(StockCode code)
        {
            StockData sd;
            return stocks.TryGetValue(code, out sd) ? sd : null;
        }

        public static MarketInfo Get(ExchangeType exchange)
        {
            MarketInfo mi;
            markets.TryGetValue(exchange, out mi);
            return mi;
        }

        public static void Set<T>(StockCode code, T value)
        {
            StockData sd = Get(code);
            if (sd == null)
            {
                stocks[code] = sd = new StockData();
                codes.Add(code);
            }
            sd.Set(value);
        }

        public static T GetData<T>(string key)
        {
            object value;
            return data.TryGetValue(key, out value) ? (T)value : default(T);
        }

        /// <summary>The security step places on in the code list, wrapping around.</summary>
        public static StockCode Next(StockCode code, int step)
        {
            if (codes.Count == 0)
                return code;
            int i = codes.IndexOf(code);
            return codes[((i + step) % codes.Count + codes.Count) % codes.Count];
        }

        internal static IEnumerable<StockCode> Codes { get { return codes; } }

        internal static void Set(ExchangeType exchange, MarketInfo info)
        {
            markets[exchange] = info;
        }

        internal static void SetData(string key, object value)
        {
            data[key] = value;
        }

        internal static void Clear()
        {
            stocks.Clear();
            codes.Clear();
            markets.Clear();
            data.Clear();
        }
    }

    public class StockData
    {
        private readonly Dictionary<Type, object> values = new Dictionary<Type, object>();
        private readonly Dictionary<string, object> tempData = new Dictionary<string, object>();

        /// <summary>The value kept for the type, or its default.</summary>
        public T Get<T>()
        {
            object value;
            return values.TryGetValue(typeof(T), out value) ? (T)value : default(T);
        }

        /// <summary>Data kept under a key, such as a trade day's minute data under its date.</summary>
        public T GetTempData<T>(string key)
        {
            object value;
            return tempData.TryGetValue(key, out value) ? (T)value : default(T);
        }

        internal void Set<T>(T value)
        {
            values[typeof(T)] = value;
        }

        internal void SetTempData(string key, object value)
        {
            tempData[key] = value;
        }
    }

    public static class DataUtility
    {
        private static readonly int[] mainland = Times(915, 924).Concat(Times(930, 1130)).Concat(Times(1301, 1500)).ToArray();
        private static readonly int[] hongKong = Times(930, 1200).Concat(Times(1301, 1500)).ToArray();

        /// <summary>The HHmm of each minute slot of a trade day.</summary>
        public static int[] RTMinTimes(ExchangeType exchange)
        {
            return exchange == ExchangeType.Hong_Kong ? hongKong : mainland;
        }

        private static IEnumerable<int> Times(int from, int to)
        {
            for (int m = from / 100 * 60 + from % 100; m <= to / 100 * 60 + to % 100; m++)
                yield return m / 60 * 100 + m % 60;
        }
    }

    /// <summary>The host's settings, from its App.config.</summary>
    public static class VersionUtility
    {
        public static T GetObject<T>(string key)
        {
            return (T)Convert.ChangeType(ConfigurationManager.AppSettings[key], typeof(T));
        }
    }

    /// <summary>A small modal dialog of labelled text fields with 确定 and 取消.</summary>
    public class InputForm : Form
    {
        public InputForm(string title, params string[] labels)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(220, labels.Length * 28 + 44);
            Fields = new TextBox[labels.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Left = 8, Top = i * 28 + 11, Width = 60 });
                Controls.Add(Fields[i] = new TextBox { Left = 72, Top = i * 28 + 8, Width = 140 });
            }
            Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Left = 56, Top = labels.Length * 28 + 12, Width = 74 };
            Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Left = 138, Top = ok.Top, Width = 74 };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public TextBox[] Fields { get; }
    }

    public class StockPicker
    {
        /// <summary>Asks for a code; an empty code on Cancel or when the cache does not know it.</summary>
        public StockCode Pick()
        {
            using (InputForm form = new InputForm("选择证券", "代码"))
            {
                if (form.ShowDialog() != DialogResult.OK)
                    return new StockCode();
                StockCode code = StockCode.Parse(form.Fields[0].Text.Trim());
                return StockDA.Get(code) != null ? code : new StockCode();
            }
        }
    }

    /// <summary>A group (板块) of securities.</summary>
    public class StockGroup
    {
        public string ID;
        public string Name;
        public StockCode[] Codes;

        public override string ToString()
        {
            return Name;
        }
    }

    public class StockGroupEventArgs : EventArgs
    {
        public StockGroupEventArgs(StockGroup item)
        {
            Item = item;
        }

        public StockGroup Item { get; }
    }

    /// <summary>Lists the groups that hold a security; choosing one raises OnShowStockOfGroup.</summary>
    public class GroupOfStockFrm : Form
    {
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill };

        public event EventHandler<StockGroupEventArgs> OnShowStockOfGroup;

        public GroupOfStockFrm()
        {
            Text = "所属板块";
            Size = new System.Drawing.Size(240, 300);
            Button ok = new Button { Text = "确定", Dock = DockStyle.Bottom };
            ok.Click += delegate
            {
                if (list.SelectedItem != null && OnShowStockOfGroup != null)
                    OnShowStockOfGroup(this, new StockGroupEventArgs((StockGroup)list.SelectedItem));
                Close();
            };
            list.DoubleClick += delegate { ok.PerformClick(); };
            Controls.Add(list);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public void Init(StockCode code, Form owner)
        {
            Owner = owner;
            StockGroup[] groups = StockDA.GetData<StockGroup[]>("Groups") ?? new StockGroup[0];
            list.Items.AddRange(groups.Where(g => g.Codes.Contains(code)).ToArray());
        }
    }

    /// <summary>The user's own group (自选股), kept one code a line in userdefine.txt of the data folder.</summary>
    public class UserDefineFactory
    {
        private static readonly UserDefineFactory instance = new UserDefineFactory();

        public static UserDefineFactory GetInstance()
        {
            return instance;
        }

        public void InsertStockToUserDefineGroup(StockCode code)
        {
            string path = Path.Combine(StockDA.GetData<string>("DataFolder"), "userdefine.txt");
            List<string> group = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            if (!group.Contains(code.ToString()))
            {
                group.Add(code.ToString());
                File.WriteAllLines(path, group);
            }
        }
    }

    /// <summary>Price alarms (价位预警): an upper and a lower price per security.</summary>
    public static class AlarmStockManage
    {
        private static readonly Dictionary<StockCode, float[]> alarms = new Dictionary<StockCode, float[]>();

        public static event EventHandler Reset;

        /// <summary>Asks for the two prices; Cancel or a field that is not a number keeps nothing.</summary>
        public static void AddAlarmStock(StockCode code, Form owner)
        {
            using (InputForm form = new InputForm("价位预警 " + code, "上限价", "下限价"))
            {
                float upper, lower;
                if (form.ShowDialog(owner) == DialogResult.OK
                    && float.TryParse(form.Fields[0].Text, out upper) && float.TryParse(form.Fields[1].Text, out lower))
                {
                    alarms[code] = new[] { upper, lower };
                    if (Reset != null)
                        Reset(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>The upper and lower alarm prices of the security, or null.</summary>
        public static float[] GetAlarmPrices(StockCode code)
        {
            float[] prices;
            return alarms.TryGetValue(code, out prices) ? prices : null;
        }
    }
}
