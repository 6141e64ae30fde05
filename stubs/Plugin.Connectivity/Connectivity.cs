// Replacement of Xam.Plugin.Connectivity: IsConnected reads this machine's network interfaces.
// Loopback counts as a connection (Linux may report its state as Unknown), because the
// replacement server runs on this machine and the app must reach it without any other network.
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; set; } = new MachineConnectivity();
    }

    internal sealed class MachineConnectivity : IConnectivity
    {
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
            || (n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Unknown));
    }
}
