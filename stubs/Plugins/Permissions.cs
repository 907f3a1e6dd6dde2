/*
 * Stand-in for Plugin.Permissions: a plain stand-in of the phone's permission prompt. A permission
 * is unknown until it is asked for, and granted once asked.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Calendar
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        readonly Dictionary<Permission, PermissionStatus> statuses = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            foreach (var permission in permissions)
            {
                Console.WriteLine($"[Permission] {permission} granted");
                // Every permission asked for is recorded as granted without any prompt, whereas
                // Plugin.Permissions lets the platform ask the user, who may deny it.
                statuses[permission] = PermissionStatus.Granted;
            }
            return Task.FromResult(new Dictionary<Permission, PermissionStatus>(statuses));
        }

        public bool OpenAppSettings()
        {
            Console.WriteLine("[Permission] app settings opened");
            return true;
        }
    }
}
