/*
 * Stand-in for Xam.Plugin.DeviceInfo: the platform is the one the phone stand-in plays
 * (Device.RuntimePlatform), and app ids are new GUIDs between the given prefix and suffix.
 */
using System;
using Plugin.DeviceInfo.Abstractions;
using Xamarin.Forms;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Unknown,
        Android,
        iOS,
        UWP
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        public Platform Platform => Enum.TryParse(Device.RuntimePlatform, out Platform platform) ? platform : Platform.Unknown;

        public string GenerateAppId(bool usingPhoneId = false, string prefix = null, string suffix = null)
        {
            return prefix + Guid.NewGuid().ToString("N") + suffix;
        }
    }
}
