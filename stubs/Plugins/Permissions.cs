// Stand-in for Plugin.Permissions: the person holding the phone allows every permission the app asks for.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Camera
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);

        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation : IPermissions
    {
        // Kept per phone (its data folder): a new phone has granted nothing yet.
        readonly Dictionary<string, PermissionStatus> statuses = new Dictionary<string, PermissionStatus>();

        static string Key(Permission permission) => Environment.GetEnvironmentVariable("HOME") + "|" + permission;

        public static PermissionsImplementation Current => (PermissionsImplementation)CrossPermissions.Current;

        /// <summary>
        /// This gives Unknown until the permission is requested; the library reports the platform's
        /// real status.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (statuses)
                return Task.FromResult(statuses.TryGetValue(Key(permission), out var status) ? status : PermissionStatus.Unknown);
        }

        /// <summary>
        /// Each requested permission is granted and stored at once, with no prompt; the library
        /// instead asks the platform and returns what the user chose.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            lock (statuses)
            {
                foreach (var permission in permissions)
                    results[permission] = statuses[Key(permission)] = PermissionStatus.Granted;
            }
            return Task.FromResult(results);
        }

        public bool OpenAppSettings()
        {
            Device.OpenUri(new Uri("app-settings:"));
            return true;
        }
    }
}
