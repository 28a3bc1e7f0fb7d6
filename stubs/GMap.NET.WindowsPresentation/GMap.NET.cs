// Stand-in for GMap.NET: the core types that the map window uses.
namespace GMap.NET
{
    /// <summary>A geographic position in degrees.</summary>
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    /// <summary>A position on the control in whole pixels.</summary>
    public struct GPoint
    {
        public GPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public long X { get; set; }
        public long Y { get; set; }
    }

    public enum AccessMode
    {
        ServerAndCache
    }

    public enum LanguageType
    {
        Japanese
    }

    /// <summary>Map-wide settings.</summary>
    public class GMaps
    {
        public static readonly GMaps Instance = new GMaps();

        public AccessMode Mode { get; set; }
    }

    public delegate void MapZoomChanged();

    public delegate void MapDrag();
}
