/*
 * Lets the user draw straight analysis lines on the price panel with the left mouse button, or
 * select one, depending on the view's ActionStatus; Delete removes the selected line. Each line is
 * stored as two slot and price pairs, so it redraws at the current scale. Lines are kept in lists
 * keyed by stock code and DrawInfoObj.DataPeriods. The panel's bounds arrive through the diagram's
 * portions0BoundChanged event, and ResetDrawObjsEvents attaches the mouse and key handlers. Every
 * change calls Refresh, which redraws the view and its active objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Controls;

namespace BRITEZA.DBY.AddIns
{
    /// <summary>What a left mouse button does on the chart: select an analysis line, or draw one.</summary>
    public enum ActionStatus
    {
        点击选择,
        画线
    }

    /// <summary>What the analysis lines are kept for, besides the stock.</summary>
    class DrawInfoObj
    {
        public DataPeriods DataPeriods { get; set; }
    }

    /// <summary>
    /// Analysis lines (画线) on the price panel, kept per stock and period in slot and price terms, so that
    /// they follow the scale and the panel's bounds.
    /// </summary>
    class DrawAnalysisLine
    {
        private class Line
        {
            public int Slot1, Slot2;
            public float Price1, Price2;
        }

        private readonly RTMinView view;
        private readonly RTMinDiagram diagram;
        private readonly Dictionary<string, List<Line>> lines = new Dictionary<string, List<Line>>();
        /// <summary>
        /// The panel stays empty until portions0BoundChanged fires. Until then OnMouseDown's
        /// Contains test fails, so no line can be started.
        /// </summary>
        private RectangleF panel;
        /// <summary>
        /// This is the line being dragged, and it is null when no drag is in progress. The selected
        /// field is compared by reference in Draw and OnKeyDown.
        /// </summary>
        private Line drawing;
        private Line selected;

        public DrawAnalysisLine(RTMinView view, RTMinDiagram diagram)
        {
            this.view = view;
            this.diagram = diagram;
            DrawInfoObj = new DrawInfoObj();
            diagram.portions0BoundChanged += bounds => panel = bounds;
        }

        public DrawInfoObj DrawInfoObj { get; }

        private List<Line> Lines
        {
            get
            {
                List<Line> list;
                // A new stock or period switches to another list. Lists are created on first use
                // and are never dropped, so a stock's lines come back when it is shown again.
                string key = diagram.StockCode + "/" + DrawInfoObj.DataPeriods;
                if (!lines.TryGetValue(key, out list))
                    lines[key] = list = new List<Line>();
                return list;
            }
        }

        /// <summary>
        /// Removing before adding keeps each handler attached exactly once, however often this
        /// method is called.
        /// </summary>
        public void ResetDrawObjsEvents()
        {
            view.MouseDown -= OnMouseDown;
            view.MouseMove -= OnMouseMove;
            view.MouseUp -= OnMouseUp;
            view.KeyDown -= OnKeyDown;
            view.MouseDown += OnMouseDown;
            view.MouseMove += OnMouseMove;
            view.MouseUp += OnMouseUp;
            view.KeyDown += OnKeyDown;
        }

        /// <summary>Drops a line being drawn.</summary>
        public void EndDrawLine()
        {
            drawing = null;
        }

        private int Slot(int x)
        {
            // Slots are taken against the whole diagram's bounds, while prices are taken against
            // the panel.
            return XYUtility.GetIndex(x, diagram.XYStatus.N, diagram.XYStatus.Offset, diagram.Bounds);
        }

        private float Price(int y)
        {
            // y is clamped to the panel, so a drag past the panel's edge gives the price at its
            // top or bottom.
            return XYUtility.GetData(Math.Max(panel.Top, Math.Min(panel.Bottom, y)), diagram.Portions[0].Range, diagram.Portions[0].Offset, panel);
        }

        private PointF Point(int slot, float price)
        {
            return new PointF(XYUtility.GetX(slot, diagram.XYStatus.N, diagram.XYStatus.Offset, diagram.Bounds),
                XYUtility.GetY(price, diagram.Portions[0].Range, diagram.Portions[0].Offset, panel));
        }

        private void Refresh()
        {
            view.Draw();
            view.DrawActiveObjects();
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Input is ignored when more than one day is shown, when the press falls outside the
            // panel, or when the panel has no range.
            if (e.Button != MouseButtons.Left || diagram.Days > 1 || !panel.Contains(e.Location) || diagram.Portions[0].Range == 0)
                return;
            if (view.ActionStatus == ActionStatus.点击选择)
            {
                // The first line within 4 pixels is selected. A click away from every line leaves
                // selected null, which clears the selection.
                selected = Lines.Find(line => Distance(line, e.Location) < 4);
            }
            else
            {
                // Both ends start at the press point, so a click without a drag makes a
                // zero-length line that OnMouseUp drops.
                drawing = new Line { Slot1 = Slot(e.X), Price1 = Price(e.Y), Slot2 = Slot(e.X), Price2 = Price(e.Y) };
            }
            Refresh();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (drawing != null && e.Button == MouseButtons.Left)
            {
                drawing.Slot2 = Slot(e.X);
                drawing.Price2 = Price(e.Y);
                Refresh();
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (drawing == null)
                return;
            // A line is kept only if its two ends differ in slot or in price. Pressing and
            // releasing at the same slot and price keeps nothing.
            if (drawing.Slot1 != drawing.Slot2 || drawing.Price1 != drawing.Price2)
                Lines.Add(drawing);
            drawing = null;
            Refresh();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Remove returns false when the selected line is not in the current stock and period's
            // list, and then nothing changes.
            if (e.KeyCode == Keys.Delete && selected != null && Lines.Remove(selected))
            {
                selected = null;
                Refresh();
            }
        }

        /// <summary>The distance from the point to the line, in pixels.</summary>
        private float Distance(Line line, Point p)
        {
            PointF a = Point(line.Slot1, line.Price1), b = Point(line.Slot2, line.Price2);
            float dx = b.X - a.X, dy = b.Y - a.Y;
            // t is the projection of p onto the segment, clamped to 0..1, so a point beyond an end
            // is measured to that end. A zero-length segment uses its first point. Example:
            // a=(0,0), b=(10,0), p=(15,3) gives t=min(1,150/100)=1, nearest point (10,0), distance
            // √34≈5.83, which is too far to select.
            float t = dx == 0 && dy == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / (dx * dx + dy * dy)));
            return (float)Math.Sqrt(Math.Pow(p.X - a.X - t * dx, 2) + Math.Pow(p.Y - a.Y - t * dy, 2));
        }

        public void Draw(Graphics g)
        {
            if (diagram.Portions[0].Range == 0)
                return;
            foreach (Line line in Lines)
            {
                // The selected line is drawn white and 2 pixels wide; every other line is gold and
                // 1 pixel wide.
                using (Pen pen = new Pen(line == selected ? Color.White : Color.Gold, line == selected ? 2 : 1))
                    g.DrawLine(pen, Point(line.Slot1, line.Price1), Point(line.Slot2, line.Price2));
            }
            if (drawing != null)
            {
                using (Pen pen = new Pen(Color.Gold))
                    g.DrawLine(pen, Point(drawing.Slot1, drawing.Price1), Point(drawing.Slot2, drawing.Price2));
            }
        }
    }
}
