using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace IPFilterGUI.Tests
{
	// The driver's stand-in reads the machine's packets only as root.
	public class IPMonitorTests
	{
		/// <summary>
		/// Sends a datagram on the loopback from client to port until the monitor shows the row
		/// whose text is row; null when it does not within ten seconds.
		/// </summary>
		static ListViewItem SendUntilShown(IPMonitor monitor, UdpClient client, int port, string row)
		{
			ListView list = Ui.Find<ListView>(monitor, "IPMonitorList");
			for (int i = 0; i < 50; i++)
			{
				client.Send(new byte[100], 100, new IPEndPoint(IPAddress.Loopback, port));
				for (int j = 0; j < 10; j++)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
				foreach (ListViewItem item in list.Items)
					if (item.Text == row)
						return item;
			}
			return null;
		}

		static int Port(UdpClient client)
		{
			return ((IPEndPoint)client.Client.LocalEndPoint).Port;
		}

		[Fact]
		public void MonitorShowsALoopbackDatagram()
		{
			Ui.NewRuleStore();
			using (MainForm mf = new MainForm())
			using (IPMonitor monitor = new IPMonitor(mf))
			using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				monitor.Show();
				ListViewItem row = SendUntilShown(monitor, client, Port(server),
					"127.0.0.1:" + Port(client) + " -> 127.0.0.1:" + Port(server));
				monitor.Close();

				Assert.NotNull(row);
				Assert.Equal("lo", row.SubItems[1].Text);
				Assert.Equal("UDP", row.SubItems[2].Text);
			}
		}

		[Fact]
		public void MonitorRowsOpenTheirRuleDialogsAndOKAddsTheRule()
		{
			Ui.NewRuleStore();
			using (MainForm mf = new MainForm())
			using (IPMonitor monitor = new IPMonitor(mf))
			using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				monitor.Show();
				MenuItem addRule = Ui.Find<ListView>(monitor, "IPMonitorList").ContextMenu.MenuItems[0];
				ListView rules = Ui.Find<ListView>(mf, "FilterList");

				// The datagram is seen going out first: the rule is for its destination.
				SendUntilShown(monitor, client, Port(server),
					"127.0.0.1:" + Port(client) + " -> 127.0.0.1:" + Port(server)).Selected = true;
				bool speedEnabled = true;
				Ui.WhenOpen(form => form is TCPUDPFilter, form =>
				{
					speedEnabled = Ui.Find<NumericUpDown>(form, "Speed").Enabled;
					Ui.Click(form, "ButtonOK");
				});
				addRule.PerformClick();
				Assert.False(speedEnabled);
				Assert.Single(rules.Items);
				Assert.Equal("UDP", rules.Items[0].SubItems[2].Text);
				TCPUDPFilterItem udp = (TCPUDPFilterItem)((FilterListItem)rules.Items[0]).filterdata;
				Assert.Equal(Port(server), udp.d_port);
				Assert.Equal("127.0.0.1", udp.addr.d_addr);

				// A datagram to a closed port is answered by ICMP; Cancel adds nothing.
				int closed = Port(server);
				server.Close();
				SendUntilShown(monitor, client, closed, "127.0.0.1 -> 127.0.0.1").Selected = true;
				bool icmpOpened = false;
				Ui.WhenOpen(form => form is ICMPFilter, form =>
				{
					icmpOpened = true;
					Ui.Click(form, "ButtonCancel");
				});
				addRule.PerformClick();
				monitor.Close();

				Assert.True(icmpOpened);
				Assert.Single(rules.Items);
			}
		}
	}
}
