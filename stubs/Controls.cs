// Stand-in for the client platform's chart controls (BRITEZA.DBY.Controls): the buffered chart base
// classes, the colour style with its drawing helpers, and the slot/value mapping of a chart panel.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BRITEZA.DBY.Controls
{
    /// <summary>
    /// A buffered chart. Draw paints the static layer and the tier layer into a buffer; DrawActiveObjects
    /// copies that buffer, paints the active layer (cursor, read-outs) over the copy and shows it.
    /// </summary>
    public class JChart : UserControl
    {
        private Bitmap buffer;
        private Bitmap screen;

        public JChart()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public void ReDraw()
        {
            if (buffer != null)
            {
                buffer.Dispose();
                screen.Dispose();
                buffer = null;
            }
            Draw();
        }

        /// <summary>Nothing is drawn before the window exists.</summary>
        public void Draw()
        {
            if (!IsHandleCreated || Width <= 0 || Height <= 0)
                return;
            if (buffer == null)
            {
                buffer = new Bitmap(Width, Height);
                screen = new Bitmap(Width, Height);
            }
            using (Graphics g = Graphics.FromImage(buffer))
            {
                OnDraw(g, ClientRectangle);
                OnDrawTier(g, ClientRectangle);
            }
        }

        public void DrawActiveObjects()
        {
            if (buffer == null)
                return;
            using (Graphics g = Graphics.FromImage(screen))
            {
                g.DrawImageUnscaled(buffer, 0, 0);
                OnDrawActiveObjects(g, ClientRectangle, Invalidate);
            }
            Invalidate();
        }

        protected virtual void OnDraw(Graphics g, RectangleF bounds)
        {
        }

        protected virtual void OnDrawTier(Graphics g, RectangleF bounds)
        {
        }

        protected virtual void OnDrawActiveObjects(Graphics g, RectangleF bounds, Action<Rectangle> cacheRectange)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (screen != null)
                e.Graphics.DrawImageUnscaled(screen, 0, 0);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ReDraw();
            DrawActiveObjects();
        }
    }

    /// <summary>A chart with a tier layer (OnDrawTier) over its static layer.</summary>
    public class TierChart : JChart
    {
    }

    public class Style
    {
        public Color BackColor = Color.Black;
        public Color ForeColor = Color.FromArgb(160, 0, 0);
        public Color TagColor = Color.White;
        public Color UpColor = Color.Red;
        public Color DownColor = Color.FromArgb(0, 230, 0);
        public Color EqualColor = Color.LightGray;
        public Color VolumeColor = Color.Yellow;
        public Color VolumeUpColor = Color.FromArgb(255, 80, 80);
        public Color VolumeDownColor = Color.FromArgb(80, 255, 80);
        public Color VolumeFreezeColor = Color.FromArgb(200, 200, 200);
        public Color OtherColor = Color.Cyan;
        public Color ShadowColor = Color.FromArgb(40, 40, 40);
        public Color[] DefineColors = { Color.White, Color.Magenta, Color.DeepSkyBlue, Color.Orange, Color.Violet };
        public Font DefaultFont = new Font(FontFamily.GenericSansSerif, 9f);
        public float RowHeight = 18;

        /// <summary>In the rectangle, or, when it has no size, at its corner: Far ends the text there.</summary>
        public void DrawString(string text, Color color, RectangleF rect, StringAlignment alignment, Graphics g)
        {
            using (SolidBrush brush = new SolidBrush(color))
            using (StringFormat format = new StringFormat { Alignment = alignment })
            {
                if (rect.Width == 0 && rect.Height == 0)
                    g.DrawString(text, DefaultFont, brush, rect.Location, format);
                else
                    g.DrawString(text, DefaultFont, brush, rect, format);
            }
        }

        public void DrawString(string text, Color color, RectangleF rect, Graphics g)
        {
            DrawString(text, color, rect, StringAlignment.Near, g);
        }

        public void FillRectangle(RectangleF rect, Color color, Graphics g)
        {
            using (SolidBrush brush = new SolidBrush(color))
                g.FillRectangle(brush, rect);
        }

        public void DrawRectangle(RectangleF rect, Color color, Graphics g)
        {
            using (Pen pen = new Pen(color))
                g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void DrawLine(PointF p1, PointF p2, Color color, int width, Graphics g)
        {
            using (Pen pen = new Pen(color, width))
                g.DrawLine(pen, p1, p2);
        }

        public void DrawHLine(float y, RectangleF bounds, Color color, DashStyle dashStyle, Graphics g)
        {
            using (Pen pen = new Pen(color) { DashStyle = dashStyle })
                g.DrawLine(pen, bounds.Left, y, bounds.Right, y);
        }

        public void DrawHLine(float y, RectangleF bounds, Color color, Graphics g)
        {
            DrawHLine(y, bounds, color, DashStyle.Solid, g);
        }

        public void DrawVLine(float x, RectangleF bounds, Color color, DashStyle dashStyle, Graphics g)
        {
            using (Pen pen = new Pen(color) { DashStyle = dashStyle })
                g.DrawLine(pen, x, bounds.Top, x, bounds.Bottom);
        }

        public void DrawVLine(float x, RectangleF bounds, Color color, Graphics g)
        {
            DrawVLine(x, bounds, color, DashStyle.Solid, g);
        }

        public void DrawPath(Graphics g, GraphicsPath path, Color color)
        {
            if (path.PointCount == 0)
                return;
            using (Pen pen = new Pen(color))
                g.DrawPath(pen, path);
        }
    }

    public class PortionInfo
    {
        public RectangleF Bounds;
        public float Range;
        public float Offset;
    }

    /// <summary>Count slots in all, N of them shown from Offset; Current is the cursor's slot.</summary>
    public class XYStatus
    {
        private int current;

        public XYStatus(int count, int n, int offset)
        {
            Count = count;
            N = n;
            Offset = offset;
        }

        public int Count;
        public int N;
        public int Offset;
        public int X;
        public int Y;

        public int End { get { return Offset + N - 1; } }

        public int Current
        {
            get { return current; }
            set { current = Math.Max(Offset, Math.Min(End, value)); }
        }
    }

    public static class XYUtility
    {
        public static float GetSpaceX(int n, RectangleF bounds)
        {
            return bounds.Width / n;
        }

        public static int GetX(int i, int n, int offset, RectangleF bounds)
        {
            return (int)(bounds.X + (i - offset) * bounds.Width / n);
        }

        public static int GetIndex(float x, int n, int offset, RectangleF bounds)
        {
            return offset + (int)((x - bounds.X) / (bounds.Width / n));
        }

        public static float GetY(float value, float range, float offset, RectangleF bounds)
        {
            if (range == 0)
                return bounds.Y + bounds.Height / 2f;
            return bounds.Bottom - (value + offset) / range * bounds.Height;
        }

        public static float GetData(float y, float range, float offset, RectangleF bounds)
        {
            return (bounds.Bottom - y) / bounds.Height * range - offset;
        }
    }
}
