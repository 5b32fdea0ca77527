// Stand-in for the Plugin.Connectivity package (not served here): ConnectivityChanged follows this
// machine's network changes; IsReachable tries a real TCP connection to the host.
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
	public class ConnectivityChangedEventArgs : EventArgs
	{
	}
}

namespace Plugin.Connectivity
{
	public static class CrossConnectivity
	{
		public static MachineConnectivity Current { get; } = new MachineConnectivity();
	}

	public class MachineConnectivity
	{
		public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

		internal MachineConnectivity()
		{
			NetworkChange.NetworkAddressChanged += (sender, args) => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs());
		}

		public async Task<bool> IsReachable(string host, int msTimeout = 5000)
		{
			using (var client = new TcpClient())
			{
				Task connect = client.ConnectAsync(host, 80);
				return await Task.WhenAny(connect, Task.Delay(msTimeout)) == connect && client.Connected;
			}
		}
	}
}
