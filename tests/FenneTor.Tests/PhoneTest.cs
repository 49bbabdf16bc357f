using System;
using Device;
using Xamarin.Forms;
using Xunit;

namespace FenneTor.Tests
{
    /// <summary>Each test gets a fresh phone (its own data folder and API data) with the app started on it.</summary>
    public abstract class PhoneTest : IDisposable
    {
        protected Phone Phone { get; private set; }

        protected PhoneTest()
        {
            Phone = new Phone();
            Phone.Start();
        }

        /// <summary>Starts the app again on the same data folder, as after closing it.</summary>
        protected void Restart()
        {
            var folder = Phone.DataFolder;
            Phone.Dispose();
            Phone = new Phone(folder);
            Phone.Start();
        }

        /// <summary>Accepts the terms if shown, then signs in on the B2C page; returns the screen after it.</summary>
        protected string SignIn(string email, string password)
        {
            if (Phone.Screen().Contains("TermOfUseDialogPage"))
                Phone.Do("tap ACCEPT");
            Phone.Do("tap SignInBtn");
            Phone.Do("type email = " + email);
            Phone.Do("type password = " + password);
            return Phone.Do("tap Sign in");
        }

        /// <summary>Signs in and waits for the dashboard (MSAL finishes off the main thread).</summary>
        protected void SignedIn(string email = "alice@vendor.example", string password = "Alice#2024")
        {
            SignIn(email, password);
            Assert.True(Phone.WaitFor("=== MainPage", 60000), Phone.Screen());
        }

        /// <summary>Whether the page on screen tells its listeners that one of its properties (its padding) changed.</summary>
        protected bool PageTellsItsChanges() => Phone.OnMain(() =>
        {
            var told = false;
            Phone.CurrentPage.PropertyChanged += (s, e) => told |= e.PropertyName == nameof(Page.Padding);
            Phone.CurrentPage.Padding = new Thickness(1);
            return told;
        });

        public void Dispose() => Phone.Dispose();
    }
}
