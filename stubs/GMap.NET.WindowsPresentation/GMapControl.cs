// Stand-in for GMap.NET's WPF map control. It has no tile server: it draws the 256-pixel tile grid
// of the Web Mercator map at its position and zoom, and its keyword search, standing in for the
// geocoding server, knows only a few places.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsPresentation
{
    /// <summary>
    /// Keeps one centre and one zoom level, and converts between latitude/longitude, whole-map
    /// pixels and control pixels with the Web Mercator formulas, with the control's middle pixel
    /// mapping to Position. Setting Position, Zoom, MapProvider or ShowCenter triggers a redraw.
    /// Zoom is clamped to MinZoom..MaxZoom and raises OnMapZoomChanged only when the clamped value
    /// differs from the current one. A right-button drag shifts the centre by the cursor's movement
    /// and raises OnMapDrag, and each wheel event changes the zoom by one level, whatever its
    /// delta.
    /// </summary>
    public class GMapControl : Control
    {
        const double MaxLatitude = 85.05112878;

        static readonly Dictionary<string, PointLatLng> Places = new Dictionary<string, PointLatLng>(StringComparer.OrdinalIgnoreCase)
        {
            { "Tokyo, Japan", new PointLatLng(35.6895, 139.6917) },
            { "Osaka, Japan", new PointLatLng(34.6937, 135.5023) },
            { "Kyoto, Japan", new PointLatLng(35.0116, 135.7681) },
            { "Sapporo, Japan", new PointLatLng(43.0621, 141.3544) },
            { "London, UK", new PointLatLng(51.5074, -0.1278) },
        };

        PointLatLng position;
        double zoom = 1;
        GMapProvider mapProvider;
        bool showCenter = true;
        Point? dragFrom;

        public event MapZoomChanged OnMapZoomChanged;
        public event MapDrag OnMapDrag;

        public int MinZoom { get; set; } = 1;
        public int MaxZoom { get; set; } = 20;

        /// <summary>The map centre.</summary>
        public PointLatLng Position
        {
            get { return position; }
            set { position = value; InvalidateVisual(); }
        }

        public double Zoom
        {
            get { return zoom; }
            set
            {
                double z = Math.Max(MinZoom, Math.Min(MaxZoom, value));
                if (z == zoom)
                    return;
                zoom = z;
                InvalidateVisual();
                OnMapZoomChanged?.Invoke();
            }
        }

        public GMapProvider MapProvider
        {
            get { return mapProvider; }
            set { mapProvider = value; InvalidateVisual(); }
        }

        public bool ShowCenter
        {
            get { return showCenter; }
            set { showCenter = value; InvalidateVisual(); }
        }

        double WorldSize => 256 * Math.Pow(2, zoom);

        // Web Mercator: the pixel of a position on the whole world map at the current zoom.
        Point ToWorld(PointLatLng point)
        {
            double sin = Math.Sin(Math.Max(-MaxLatitude, Math.Min(MaxLatitude, point.Lat)) * Math.PI / 180);
            return new Point((point.Lng + 180) / 360 * WorldSize,
                (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * WorldSize);
        }

        PointLatLng FromWorld(Point pixel)
        {
            double n = Math.PI * (1 - 2 * pixel.Y / WorldSize);
            return new PointLatLng(Math.Atan(Math.Sinh(n)) * 180 / Math.PI, pixel.X / WorldSize * 360 - 180);
        }

        public GPoint FromLatLngToLocal(PointLatLng point)
        {
            Point world = ToWorld(point), centre = ToWorld(position);
            return new GPoint((long)Math.Round(world.X - centre.X + ActualWidth / 2), (long)Math.Round(world.Y - centre.Y + ActualHeight / 2));
        }

        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            Point centre = ToWorld(position);
            return FromWorld(new Point(centre.X + x - ActualWidth / 2, centre.Y + y - ActualHeight / 2));
        }

        /// <summary>Centres the map on a known place; returns false, leaving the position, when the words are not found.</summary>
        public bool SetPositionByKeywords(string keys)
        {
            PointLatLng place;
            if (!Places.TryGetValue(keys.Trim(), out place))
                return false;
            Position = place;
            return true;
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            dragFrom = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            dragFrom = null;
            ReleaseMouseCapture();
        }

        // A right-button drag moves the map with the cursor.
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragFrom == null || e.RightButton != MouseButtonState.Pressed)
                return;
            Point to = e.GetPosition(this), centre = ToWorld(position);
            Position = FromWorld(new Point(centre.X - (to.X - dragFrom.Value.X), centre.Y - (to.Y - dragFrom.Value.Y)));
            dragFrom = to;
            OnMapDrag?.Invoke();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            Zoom += Math.Sign(e.Delta);
        }

        // Stand-in for the tile server: a plain background with the tile grid, so that panning and
        // zooming show.
        protected override void OnRender(DrawingContext dc)
        {
            double width = ActualWidth, height = ActualHeight;
            dc.DrawRectangle(Brushes.WhiteSmoke, null, new Rect(0, 0, width, height));
            Point centre = ToWorld(position);
            double left = centre.X - width / 2, top = centre.Y - height / 2;
            Pen grid = new Pen(Brushes.LightGray, 1);
            for (double x = Math.Ceiling(left / 256) * 256 - left; x < width; x += 256)
                dc.DrawLine(grid, new Point(x, 0), new Point(x, height));
            for (double y = Math.Ceiling(top / 256) * 256 - top; y < height; y += 256)
                dc.DrawLine(grid, new Point(0, y), new Point(width, y));
            if (mapProvider != null)
                dc.DrawText(new FormattedText(mapProvider.Name, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 12, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip), new Point(4, height - 20));
            if (showCenter)
            {
                Pen mark = new Pen(Brushes.Red, 1);
                dc.DrawLine(mark, new Point(width / 2 - 6, height / 2), new Point(width / 2 + 6, height / 2));
                dc.DrawLine(mark, new Point(width / 2, height / 2 - 6), new Point(width / 2, height / 2 + 6));
            }
        }
    }
}
