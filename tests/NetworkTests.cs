// Network servers and shares, through the native stand-ins in stubs/Win32.
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Quest.Toad.SqlServer.NetworkUtils;
using Quest.Toad.SqlServer.NetworkUtils.Share;
using Xunit;

namespace Tests
{
	public class NetworkTests
	{
		private sealed class Owner : IWin32Window
		{
			public IntPtr Handle { get { return IntPtr.Zero; } }
		}

		[Fact]
		public void FindServersListsThisMachineWithItsAddressAndNoneInAForeignDomain()
		{
			ServerInfo me = ServerInfo.FindServers(ServerInfo.ServerType.SQLSERVER)
				.Single(s => string.Equals(s.Name, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase));
			bool changed = false;
			me.Changed += (s, e) => changed = true;
			IPAddress address = me.GetIPAddress();
			Assert.True(changed);
			Assert.Same(address, me.IPAddress);
			Assert.Contains(address, Dns.GetHostAddresses(me.Name));
			Assert.Null(ServerInfo.FindServers(ServerInfo.ServerType.SQLSERVER, "NO-SUCH-DOMAIN"));
		}

		[Fact]
		public void ConnectedShareDisconnectsAndUnknownOneRaisesTheSystemError()
		{
			string share = @"\\" + Dns.GetHostName() + @"\NetworkTests";
			Assert.True(AcessToShare.AddConnectionToShare(new Owner(), share));
			Assert.True(AcessToShare.RemoveConnectionToShare(share));
			AccessToShareException ex = Assert.Throws<AccessToShareException>(() => AcessToShare.RemoveConnectionToShare(share));
			Assert.Equal(2250, ex.SystemErrorCode);
			Assert.Equal("This network connection does not exist.\r\n", ex.Message);
		}
	}
}
