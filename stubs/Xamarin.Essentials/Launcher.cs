// Stand-in for Xamarin.Essentials Launcher: hands the address to the platform (Device.OpenUri), which the phone shows.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Device.OpenUri(uri);
            return Task.CompletedTask;
        }
    }
}
