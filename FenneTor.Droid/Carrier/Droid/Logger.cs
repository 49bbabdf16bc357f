using Android.Util;
using FenneTor;
using Xamarin.Forms;

[assembly: Dependency(typeof(Carrier.Droid.Logger))]
namespace Carrier.Droid
{
    public class Logger : ILogger
    {
        public void WriteLine(string message)
        {
            // Logs at debug level under the "FenneTor" tag, so messages show up in logcat.
            Log.Debug("FenneTor", message);
        }
    }
}
