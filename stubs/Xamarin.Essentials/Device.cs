// Stand-in for the device side of Xamarin.Essentials: this machine is the device. A permission is
// the user's answer on standard input (a line "y" grants it; anything else or end of input denies
// it), kept as Android keeps it, in <app data folder>/.xamarin_essentials/permissions.json; one not
// asked yet is Unknown. The network state comes from the machine's interfaces (loopback counts, so
// a server on this machine is reachable), the machine has no location fix (null), distances are
// great-circle, sharing prints the file.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
    }

    public static class DeviceInfo
    {
        public static Version Version => Environment.OSVersion.Version;
        public static DevicePlatform Platform => new DevicePlatform(Environment.OSVersion.Platform.ToString());
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(FileStore.Get("permissions", typeof(TPermission).Name, PermissionStatus.Unknown));

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            Console.Write("Allow the app the permission " + typeof(TPermission).Name + "? [allow: y] > ");
            var status = Console.ReadLine()?.Trim().ToLowerInvariant() == "y" ? PermissionStatus.Granted : PermissionStatus.Denied;
            Console.WriteLine();
            FileStore.Set("permissions", typeof(TPermission).Name, status);
            return Task.FromResult(status);
        }
    }

    public class FeatureNotSupportedException : Exception
    {
    }

    public class FeatureNotEnabledException : Exception
    {
    }

    public class PermissionException : Exception
    {
    }

    public enum GeolocationAccuracy
    {
        Medium
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    public enum DistanceUnits
    {
        Kilometers
    }

    public class Location
    {
        public double Latitude { get; }
        public double Longitude { get; }

        // Great-circle distance (haversine) on a sphere of the earth's mean radius, 6371 km.
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double rad = Math.PI / 180;
            double a = Math.Pow(Math.Sin((latitudeEnd - latitudeStart) * rad / 2), 2)
                + Math.Cos(latitudeStart * rad) * Math.Cos(latitudeEnd * rad) * Math.Pow(Math.Sin((longitudeEnd - longitudeStart) * rad / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Sqrt(a));
        }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult<Location>(null);

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult<Location>(null);
    }

    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
            || (n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Unknown)) ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine("Share: " + request.Title + ": " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // RequestAsync above takes its answer at once, so no request waits for the activity's result.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
