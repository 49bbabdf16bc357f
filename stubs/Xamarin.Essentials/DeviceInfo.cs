// Stand-in for Xamarin.Essentials DeviceInfo and AppInfo: an Android 13 phone running version 1.0 of the app.
using System;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string devicePlatform;

        DevicePlatform(string devicePlatform) { this.devicePlatform = devicePlatform; }

        /// <summary>
        /// Only Android is defined here; Xamarin.Essentials also defines iOS, UWP and other
        /// platforms.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => devicePlatform == other.devicePlatform;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => devicePlatform?.GetHashCode() ?? 0;

        public override string ToString() => devicePlatform ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string VersionString => "13";
    }

    public static class AppInfo
    {
        public static string VersionString => "1.0";
    }
}
