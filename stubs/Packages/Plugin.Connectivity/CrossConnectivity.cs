// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity): the app only imports its namespaces; reachability is
// checked by BackendHelper.IsReachable.
namespace Plugin.Connectivity
{
    /// <summary>Entry point of the plugin; nothing of it is called.</summary>
    public static class CrossConnectivity
    {
    }
}

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>The plugin's interface; nothing of it is called.</summary>
    public interface IConnectivity
    {
    }
}
