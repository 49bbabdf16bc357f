namespace FenneTor
{
    public interface IPlatformHelpers
    {
        bool IsGooglePlayServicesAvailable();
        /// <summary>
        /// On Android the argument is "storeURL,directURL"; elsewhere it is the store URL alone.
        /// </summary>
        void OpenAppInStore(string url);
        string ApplicationVersion();
        void MakeCall(string phoneNumber);
    }
}
