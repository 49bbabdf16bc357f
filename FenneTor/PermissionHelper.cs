/*
 * Makes sure a runtime permission is granted, asking the system when needed and pointing the user
 * to the app settings when it is refused. The result is true when the permission is already
 * granted or the request grants it. Each refusal path shows a dialog whose confirm button opens
 * the settings, and then returns false.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FenneTor
{
    public static class PermissionHelper
    {
        public static async Task<bool> CheckPermissions(Permission permission)
        {
            var checkStatusResult = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            // This is set only for a denied status off iOS. It forces the request below, which
            // also runs for any other status except Granted.
            bool shouldCheckIfUserNeedsAnExplanation = false;

            if (checkStatusResult == PermissionStatus.Denied)
            {
                // On iOS a denied permission is not requested again. The user is sent toward the
                // settings, and the call ends with false whatever they choose.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    string permissionRequested = string.Format(Resx.AppResource.permission_Permission, permission);
                    string settingsChangeRequested = string.Format(Resx.AppResource.permission_PermissionChangeRequired, permission);
                    string okButton = Resx.AppResource.settings_Title;
                    string cancelButton = Resx.AppResource.permission_Later;

                    // With no application or main page, the null-conditional chain yields null
                    // instead of a task, and the method returns false without asking.
                    var dialogTask = Application.Current?.MainPage?.DisplayAlert(permissionRequested, settingsChangeRequested, okButton, cancelButton);
                    if (dialogTask == null)
                    {
                        return false;
                    }
                    var goToSettings = await dialogTask;
                    if (goToSettings)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    
                    return false;
                }
                else
                {
                    shouldCheckIfUserNeedsAnExplanation = true;
                }
            }

            if (shouldCheckIfUserNeedsAnExplanation || checkStatusResult != PermissionStatus.Granted)
            {
                // Ask the system for the permission.
                var requestPermissionStatus =  await CrossPermissions.Current.RequestPermissionsAsync(permission);
                // A result map that lacks the permission skips this branch, and the method then
                // reports true.
                if ((requestPermissionStatus.ContainsKey(permission)) && (requestPermissionStatus[permission] != PermissionStatus.Granted))
                {
                    string permissionRequested = string.Format(Resx.AppResource.permission_Permission, permission);
                    string settingsChangeRequested = string.Format(Resx.AppResource.permission_PermissionRequired, permission);
                    string okButton = Resx.AppResource.settings_Title;
                    string cancelButton = Resx.AppResource.permission_Later;

                    var dialogTask = Application.Current?.MainPage?.DisplayAlert(permissionRequested, settingsChangeRequested, okButton, cancelButton);
                    if (dialogTask == null)
                    {
                        return false;
                    }

                    var goToSettings = await dialogTask;
                    if (goToSettings)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    return false;
                }
            }

            return true;
        }
    }
}
