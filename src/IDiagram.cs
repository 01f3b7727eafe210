using System;
using System.Drawing;
using BRITEZA.DBY.Entity;
using BRITEZA.DBY.Client.Common;
using BRITEZA.DBY.Controls;

namespace BRITEZA.DBY.AddIns
{
    /// <summary>
    /// A layer of the intraday chart that is drawn slot by slot (DrawElement, for the shown day's slots)
    /// and that may add to the cursor layer (DrawActiveObject).
    /// </summary>
    interface IDiagram
    {
        void Reset(StockData sd);
        void Init(MinuteDataItem[] items, StockData sd, XYStatus xyStatus);
        void DrawElement(int ii, int x, float w, Style style, Graphics g);
        void DrawActiveObject(Action<Rectangle> cacheRectange, Style style, Graphics g);
    }

    /// <summary>A layer of the intraday chart that is drawn once over the whole chart.</summary>
    interface IRTMinDiagram
    {
        void Draw(StockCode stockCode, Style style, Graphics g);
    }

    public delegate void BoundsChanged(RectangleF bounds);
}
