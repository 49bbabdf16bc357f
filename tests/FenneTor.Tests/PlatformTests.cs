/*
 * Drives the app through the phone harness to check its platform services. These are the storage
 * service, which writes under the Documents folder of the phone's data folder and keeps sign-in
 * marks across a restart; the mapping from the phone's locale to the app culture; and the support
 * mail composed for a device that was not found. Each test starts on the fresh, started phone that
 * the base class builds, and reaches app objects only through Phone.OnMain or Phone.Run.
 */
using System.IO;
using FenneTor.ViewModels;
using Java.Util;
using Xunit;

namespace FenneTor.Tests
{
    public class PlatformTests : PhoneTest
    {
        /// <summary>
        /// The sign-in mark read after the restart is keyed by "UniqueUserId_" followed by this id,
        /// and its stored value equals that key.
        /// </summary>
        const string AliceOid = "11111111-0000-0000-0000-000000000001";

        [Fact]
        public void StorageKeepsFilesInTheDocumentsFolderAndTheSignInInTheProperties()
        {
            SignedIn();
            // Fetched once here; Restart disposes this phone and builds a new one, so the service
            // has to be fetched again after it.
            var storage = Phone.OnMain(() => App.Instance.StorageService);
            var documents = Path.Combine(Phone.DataFolder, "Documents");
            // Each write is checked through a different path than the one that made it: SaveAsync
            // on disk, Save through LoadAsync and Load, and Write through Read.
            Phone.OnMain(() => storage.SaveAsync("notes.txt", "first")).Wait();
            Assert.Equal("first", File.ReadAllText(Path.Combine(documents, "notes.txt")));
            Phone.Run(() => storage.Save("notes.txt", "second"));
            Assert.Equal("second", Phone.OnMain(() => storage.LoadAsync("notes.txt")).Result);
            Assert.Equal("second", Phone.OnMain(() => storage.Load("notes.txt")));
            Phone.Run(() => storage.Write("{\"a\":1}", "data.json"));
            Assert.Equal("{\"a\":1}", Phone.OnMain(() => storage.Read("data.json")));

            // A stream just filled is saved whole.
            var stream = new MemoryStream();
            // After this write the stream's position is 3, at its end, yet both saves must still
            // produce all three bytes, and the second save reuses the stream the first one already
            // read.
            stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            Phone.OnMain(() => storage.SaveAsync("a.bin", "application/octet-stream", stream)).Wait();
            Phone.Run(() => storage.SaveStream("b.bin", "application/octet-stream", stream));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(documents, "a.bin")));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(documents, "b.bin")));

            Assert.True(Phone.OnMain(() => storage.FileExists("a.bin")));
            Phone.Run(() => storage.DeleteFile("a.bin"));
            // Deleting a file that is already gone must not throw.
            Phone.Run(() => storage.DeleteFile("a.bin"));
            Assert.False(Phone.OnMain(() => storage.FileExists("a.bin")));

            // A failed save leaves the saves after it free to run.
            Assert.ThrowsAny<IOException>(() => Phone.OnMain(() => storage.SaveAsync("no-folder/notes.txt", "lost")).GetAwaiter().GetResult());
            // Wait(5000) returns false on timeout, so this fails if the failed save left later
            // saves blocked.
            Assert.True(Phone.OnMain(() => storage.SaveAsync("notes.txt", "third")).Wait(5000));
            var closed = new MemoryStream();
            closed.Dispose();
            // Saving from a disposed stream fails, and Wait wraps the task's exception in an
            // AggregateException.
            Assert.Throws<System.AggregateException>(() => Phone.OnMain(() => storage.SaveAsync("c.bin", "application/octet-stream", closed)).Wait(5000));
            Assert.True(Phone.OnMain(() => storage.SaveAsync("notes.txt", "third")).Wait(5000));
            // Called without a key, LoadUserToken gives null here.
            Assert.Null(Phone.OnMain(() => storage.LoadUserToken()));

            // The sign-in marked this phone registered for Alice; it survives a restart.
            Restart();
            storage = Phone.OnMain(() => App.Instance.StorageService);
            // A key for another id gives null, so the mark is kept per user id.
            Assert.Equal("UniqueUserId_" + AliceOid, Phone.OnMain(() => storage.LoadUserToken("UniqueUserId_" + AliceOid)));
            Assert.Null(Phone.OnMain(() => storage.LoadUserToken("UniqueUserId_other")));
            // The user name stored at sign-in and the text saved before the restart are both read
            // on the new phone, which uses the same data folder.
            Assert.Equal("Alice Jones", Phone.OnMain(() => storage.LoadUserName()));
            Assert.Equal("third", Phone.OnMain(() => storage.Load("notes.txt")));
        }

        [Fact]
        public void PhoneLocaleBecomesTheAppCulture()
        {
            // Locale.SetDefault changes the process-wide Java default, so the finally block resets
            // it for the tests that follow.
            try
            {
                Locale.SetDefault(new Locale("zh", "HK"));
                // The authentication provider takes its culture at start-up, which is why Restart
                // comes before reading it.
                Restart();
                Assert.Equal("zh-TW", App.AuthenticationProvider.MobileCurrentCulture.Name);
                // Android writes a script as "_#Hant"; such names are no .NET culture, so the fallback rules decide.
                foreach (var (language, country, culture) in new[] { ("en", "US", "en-US"), ("in", "ID", "id-ID"), ("en", "ES", "en"),
                    ("zh", "HK_#Hant", "zh-TW"), ("zh", "MO_#Hans", "zh-CN"), ("zh", "ES", "zh-CN"), ("gsw", "ES", "de-CH"), ("qq", "ZZ", "en") })
                {
                    // The localization service is asked again for each locale without a restart,
                    // so it must read the current default every time. For example, "in"/"ID" gives
                    // id-ID, "en"/"ES" falls back to plain en, and the unknown "qq"/"ZZ" gives en.
                    Locale.SetDefault(new Locale(language, country));
                    Assert.Equal(culture, Phone.OnMain(() => App.Instance.LocalizationService.GetCurrentCultureInfo()).Name);
                }
            }
            finally
            {
                Locale.SetDefault(new Locale("en", "US"));
            }
        }

        [Fact]
        public void DeviceNotFoundComposesAMailToSupport()
        {
            SignedIn();
            // The dashboard's binding context is the main page view model; EmailSupport takes the
            // serial that was not found.
            var vm = (MainPageViewModel)Phone.CurrentPage.BindingContext;
            Phone.Run(() => vm.EmailSupport("NWE-99XX-0999"));
            var screen = Phone.Screen();
            // Opened links appear on screen as "> open: ". The subject comes from a constant, and
            // the body must carry the serial.
            Assert.Contains($"> open: mailto:{Constants.CarrierSupportEmail}?subject={Constants.DeviceNotFoundSubject}&body=", screen);
            Assert.Contains("NWE-99XX-0999", screen);
        }
    }
}
