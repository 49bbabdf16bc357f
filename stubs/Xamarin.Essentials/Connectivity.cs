// Stand-in for Xamarin.Essentials Connectivity: the phone's network state, online unless the phone switches it off.
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }
}
