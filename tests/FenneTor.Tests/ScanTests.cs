/*
 * Checks the scan page, which turns a scanned or typed code into a password from the API. It
 * covers the camera permission asked when the page opens, the scanner pausing while the result
 * dialog shows, the cut to code length, the error and no-internet paths, and scanning working
 * again after a push leads away and back. ApiPassword asks the REST service directly for the same
 * code, so the dialog text is compared with what the API itself gives.
 */
using FenneTor.ViewModels;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace FenneTor.Tests
{
    public class ScanTests : PhoneTest
    {
        /// <summary>
        /// .Result blocks until the permission check finishes.
        /// </summary>
        PermissionStatus Camera() => CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera).Result;

        string ApiPassword(string code) => Phone.OnMain(() => App.Instance.RestService.GeneratePassword(code)).Result.Password;

        [Fact]
        public void ScannedOrTypedCodeShowsTheApisPassword()
        {
            SignedIn();
            // The permission is unknown before the page opens and granted once it is shown.
            Assert.Equal(PermissionStatus.Unknown, Camera());
            Phone.Do("tap password");
            Assert.True(Phone.WaitFor("=== ScanPage"));
            Assert.Equal(PermissionStatus.Granted, Camera());
            var vm = (ScanPageViewModel)Phone.CurrentPage.BindingContext;
            var scanner = Phone.CurrentPage.FindByName<ZXingScannerView>("ScannerView");
            Assert.True(scanner.IsScanning);

            // The camera sees a code: scanning stops, the progress popup shows, then the password.
            Phone.Do("qr ABCD12345");
            Assert.True(Phone.WaitFor("AddDeviceDialog: " + ApiPassword("ABCD12345")));
            // Scanning stays on, but analysing stops while the dialog is up; Retry turns analysing
            // back on.
            Assert.False(scanner.IsAnalyzing);
            Assert.Equal("Generating password...", Phone.OnMain(() => App.Instance.GeneratePasswordDialog.FindByName<Label>("PasswordLbl").Text));

            // A typed code is cut to 16 characters.
            Phone.Do("tap Retry");
            Phone.Do("type CodeEntry = EFGH5678IJKL9012MNOP");
            // Twenty typed characters are kept as the first sixteen.
            Assert.Equal("EFGH5678IJKL9012", vm.CodeValue);
            Phone.Do("tap Submit");
            Assert.True(Phone.WaitFor("AddDeviceDialog: " + ApiPassword("EFGH5678IJKL9012")));

            Phone.Do("tap Retry");
            // Submit right after Retry shows no popup.
            Assert.DoesNotContain("--- popup", Phone.Do("tap Submit"));

            Phone.Do("type CodeEntry = 12345678");
            Phone.Do("tap Submit");
            // A code the API refuses shows its error code in the dialog.
            Assert.True(Phone.WaitFor("AddDeviceDialog: Error code: 102"));
            Phone.Do("tap Retry");
            Assert.True(scanner.IsAnalyzing);

            // With the network off, a scan shows the no-internet popup instead of a password.
            Phone.Do("network off");
            Phone.Do("qr WXYZ98765");
            Assert.True(Phone.WaitFor("--- popup NoInternetDialogPage"));
            Phone.Do("tap OK");
            Phone.Do("network on");

            Assert.True(PageTellsItsChanges());

            // A push's View leads to the device; back on this page a scan works again.
            Phone.Do("push Alarm|Pump trip|201");
            Phone.Do("tap View");
            Assert.True(Phone.WaitFor("NWW-19XR-0201", 30000));
            // Back from the device details returns to this scan page, where the next scan must
            // work.
            Assert.Contains("=== ScanPage", Phone.Do("back"));
            Phone.Do("qr ABCD12345");
            Assert.True(Phone.WaitFor("AddDeviceDialog: " + ApiPassword("ABCD12345")));
            Phone.Do("tap Retry");

            Phone.Do("tap back");
            Assert.True(Phone.WaitFor("=== MainPage"));
        }
    }
}
