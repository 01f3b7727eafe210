using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BRITEZA.DBY.AddIns;
using BRITEZA.DBY.Controls;
using RTMinHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RTMin.Tests
{
    /// <summary>The host example on a copy of the sample data, shown, with the means to act as a user.</summary>
    public sealed class Host : IDisposable
    {
        public static readonly Style Style = new Style();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "rtmin-" + Guid.NewGuid().ToString("N"));
        public readonly HostForm Form;
        public readonly List<string> Requested = new List<string>();

        public Host(params string[] args)
        {
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            Form = new HostForm(Folder, args);
            Form.Quote.MinuteDataResponsed += (sender, e) => Requested.Add(e.Data.StockCode + "@" + e.Data.Data);
            Form.Quote.Responsed += (sender, e) => Requested.Add("command" + e.Data.Command);
            Form.StartPosition = FormStartPosition.Manual;
            Form.Location = new Point(2000, 2000);
            Form.Show();
            Pump();
        }

        public RTMinView View { get { return Form.View; } }

        /// <summary>The chart area of the view: 60 pixels of axis labels at each side, a row above and below.</summary>
        public Rectangle Chart { get { return new Rectangle(60, 18, View.Width - 120, View.Height - 36); } }
        public Rectangle PricePanel { get { return new Rectangle(Chart.X + 1, Chart.Y + 1, Chart.Width - 2, Chart.Height * 2 / 3 - 2); } }
        public Rectangle VolumePanel { get { return new Rectangle(Chart.X + 1, PricePanel.Bottom + 3, Chart.Width - 2, Chart.Height / 3 - 3); } }

        /// <summary>The price panel's scale, as the view's diagram keeps it.</summary>
        public PortionInfo PriceScale
        {
            get
            {
                object diagram = typeof(RTMinView).GetField("diagram", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View);
                return ((IList<PortionInfo>)diagram.GetType().GetProperty("Portions").GetValue(diagram))[0];
            }
        }

        public static void Pump()
        {
            for (int i = 0; i < 5; i++)
                Application.DoEvents();
        }

        /// <summary>Pumps until the condition holds, for at most five seconds.</summary>
        public static bool Wait(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        public Bitmap Render()
        {
            Pump();
            Bitmap bitmap = new Bitmap(View.Width, View.Height);
            View.DrawToBitmap(bitmap, new Rectangle(Point.Empty, View.Size));
            return bitmap;
        }

        /// <summary>The pixels of the colour in the area, text's smoothed edges aside.</summary>
        public static int Count(Bitmap bitmap, Color color, Rectangle area)
        {
            int n = 0;
            for (int x = area.Left; x < area.Right; x++)
            {
                for (int y = area.Top; y < area.Bottom; y++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    if (Math.Abs(c.R - color.R) <= 30 && Math.Abs(c.G - color.G) <= 30 && Math.Abs(c.B - color.B) <= 30)
                        n++;
                }
            }
            return n;
        }

        /// <summary>Calls one of the view's protected handlers, as the window would.</summary>
        public void Raise(string handler, EventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(View, new object[] { e });
            Pump();
        }

        public void Key(Keys key)
        {
            Raise("OnKeyDown", new KeyEventArgs(key));
            Raise("OnKeyUp", new KeyEventArgs(key));
        }

        /// <summary>Right-clicks the chart and returns the context menu it shows, or null.</summary>
        public ContextMenuStrip PopUp()
        {
            MenuFinder finder = new MenuFinder();
            Application.AddMessageFilter(finder);
            Raise("OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 200, 200, 0));
            Application.RemoveMessageFilter(finder);
            return finder.Menu;
        }

        private static ToolStripMenuItem Find(ToolStripItemCollection items, string text)
        {
            return items.OfType<ToolStripMenuItem>().First(i => i.Text == text);
        }

        /// <summary>Clicks the menu item at the path, such as "多日分时图", "最近3日".</summary>
        public void Menu(params string[] path)
        {
            ContextMenuStrip menu = PopUp();
            menu.Close();
            ToolStripMenuItem item = Find(menu.Items, path[0]);
            foreach (string text in path.Skip(1))
                item = Find(item.DropDownItems, text);
            item.PerformClick();
            Pump();
        }

        /// <summary>The texts of the context menu's items, or of the submenu at the path; the menu is closed again.</summary>
        public string[] MenuTexts(params string[] path)
        {
            ContextMenuStrip menu = PopUp();
            menu.Close();
            ToolStripItemCollection items = menu.Items;
            foreach (string text in path)
                items = Find(items, text).DropDownItems;
            return items.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray();
        }

        /// <summary>Runs action on the next dialog that opens, from within its modal loop.</summary>
        public static void OnDialog(Action<Form> action)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog != null)
                {
                    timer.Dispose();
                    action(dialog);
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            Pump();
            Directory.Delete(Folder, true);
        }

        private class MenuFinder : IMessageFilter
        {
            public ContextMenuStrip Menu;

            public bool PreFilterMessage(ref Message m)
            {
                ContextMenuStrip menu = Control.FromHandle(m.HWnd) as ContextMenuStrip;
                if (menu != null && menu.Visible)
                    Menu = menu;
                return false;
            }
        }
    }
}
