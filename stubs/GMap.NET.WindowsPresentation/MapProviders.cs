// Stand-in for GMap.NET's map providers: a provider here is only a name, since the stand-in
// fetches no tiles.
namespace GMap.NET.MapProviders
{
    /// <summary>
    /// Each Bing provider exists as one static Instance, built by a private constructor that sets
    /// its display name.
    /// </summary>
    public abstract class GMapProvider
    {
        protected GMapProvider(string name)
        {
            Name = name;
        }

        public static LanguageType Language { get; set; }

        public string Name { get; }
    }

    public class BingMapProvider : GMapProvider
    {
        public static readonly BingMapProvider Instance = new BingMapProvider();

        BingMapProvider() : base("Bing Map") { }
    }

    public class BingSatelliteMapProvider : GMapProvider
    {
        public static readonly BingSatelliteMapProvider Instance = new BingSatelliteMapProvider();

        BingSatelliteMapProvider() : base("Bing Satellite") { }
    }

    public class BingHybridMapProvider : GMapProvider
    {
        public static readonly BingHybridMapProvider Instance = new BingHybridMapProvider();

        BingHybridMapProvider() : base("Bing Hybrid") { }
    }
}
