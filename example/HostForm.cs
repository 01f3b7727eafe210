using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using BRITEZA.DBY.AddIn;
using BRITEZA.DBY.AddIns;
using BRITEZA.DBY.Client.Common;
using BRITEZA.DBY.Controls;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Remoting;

namespace RTMinHost
{
    /// <summary>
    /// The host example: does the host's part for one RTMinView. It sets the view's dependencies, its start
    /// parameters (a code, and optionally a trade date with its previous close), routes the quote service's
    /// topics to the view's subscriptions, and shows the documents the view asks for in its status line.
    /// </summary>
    public class HostForm : Form, IAddInContainer
    {
        public readonly StockQuote Quote;
        public readonly Remoting Remoting = new Remoting();
        public readonly RTMinView View = new RTMinView { Dock = DockStyle.Fill };
        public readonly ToolStripStatusLabel Status = new ToolStripStatusLabel();

        /// <param name="args">SH600000 [yyyyMMdd previous-close]</param>
        public HostForm(string dataFolder, string[] args)
        {
            Text = "分时走势";
            ClientSize = new System.Drawing.Size(800, 600);
            Quote = new StockQuote(dataFolder);

            View.Remoting = Remoting;
            View.StockQuote = Quote;
            View.Style = new Style();
            View.AddInContainer = this;
            View.StockChanged += (sender, e) => Text = "分时走势 " + e.Data;
            Quote.QuoteDataUpdate += View.OnQuoteDataUpdate;
            Quote.Responsed += View.OnResponsed;
            Quote.MinuteDataResponsed += View.OnMinuteDataResponsed;
            if (args.Length > 0)
                View.StockCode = StockCode.Parse(args[0]);
            if (args.Length > 2)
                View.TradeDate = new TradeDate(int.Parse(args[1]), float.Parse(args[2], CultureInfo.InvariantCulture));

            ToolStrip tools = new ToolStrip { Dock = DockStyle.Top };
            foreach (ActionStatus status in Enum.GetValues(typeof(ActionStatus)))
            {
                ActionStatus value = status;
                tools.Items.Add(new ToolStripButton(status.ToString(), null, delegate { View.ActionStatus = value; }));
            }
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(Status);
            Controls.Add(View);
            Controls.Add(tools);
            Controls.Add(statusStrip);
        }

        public void LoadDocument(string document)
        {
            Status.Text = document;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Quote.Dispose();
            base.OnFormClosed(e);
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"]);
            Application.Run(new HostForm(folder, args));
        }
    }
}
