// Stand-in for Xamarin.Auth: the Account data carrier (Json.NET round-trips its public properties).
using System.Collections.Generic;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }
}
