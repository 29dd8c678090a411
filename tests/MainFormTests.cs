/*
 * Tests MainForm against a rule block file. Each test first points IPFILTER_RULES at a fresh file
 * through Ui.NewRuleStore, so a new MainForm starts from that file and Apply writes to it. The
 * tests cover loading a block into the rule list, the row markers for unapplied and moved rules, a
 * failed Apply, and a round trip of every rule kind through Apply and a fresh start. A row's Text
 * holds the active flag with any marker characters in front of it. SubItems[1] holds the log flag,
 * SubItems[2] the type and SubItems[3] the name.
 */
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace IPFilterGUI.Tests
{
	public class MainFormTests
	{
		[Fact]
		public void StartShowsTheRulesTheDriverHolds()
		{
			string store = Ui.NewRuleStore();
			IP4FilterItem rule = new IP4FilterItem();
			rule.head.name = "block all";
			// The block is exactly one rule of Size bytes, filled by ToByteArray, which takes pos
			// by ref as its write offset.
			byte[] block = new byte[rule.Size];
			int pos = 0;
			rule.ToByteArray(block, ref pos);
			File.WriteAllBytes(store, block);

			using (MainForm mf = new MainForm())
			{
				ListView list = Ui.Find<ListView>(mf, "FilterList");
				Assert.Single(list.Items);
				// A loaded rule shows its active flag with no marker in front of it.
				Assert.Equal("True", list.Items[0].Text);
				Assert.Equal("IP4", list.Items[0].SubItems[2].Text);
				Assert.Equal("block all", list.Items[0].SubItems[3].Text);
			}
		}

		[Fact]
		public void ListCommandsSwitchFlagsAndMoveRules()
		{
			Ui.NewRuleStore();
			using (MainForm setup = new MainForm())
			{
				setup.Show();
				TCPUDPFilterItem udp = new TCPUDPFilterItem(FilterType.UDP);
				udp.head.index = 99999;
				setup.AddNewItem(FilterType.IP4, new IP4FilterItem());
				setup.AddNewItem(FilterType.UDP, udp);
				// A '*' marks a row that has not been applied. The Apply below writes both rules,
				// so the second MainForm loads them.
				Assert.Equal("*True", Ui.Find<ListView>(setup, "FilterList").Items[1].Text);
				Ui.Click(setup, "ApplyButton");
			}

			using (MainForm mf = new MainForm())
			{
				mf.Show();
				ListView list = Ui.Find<ListView>(mf, "FilterList");
				list.Items[0].Selected = true;
				Assert.Equal("Any adapter", Ui.Find<Label>(mf, "AdapterLabel").Text);
				Assert.NotEqual(Color.Red, list.Items[0].ForeColor);

				// An adapter index that adapter_info lacks: a red row with no adapter name.
				FilterListItem row = (FilterListItem)list.Items[1];
				row.Selected = true;
				Assert.Equal(Color.Red, row.ForeColor);
				Assert.Equal("", Ui.Find<Label>(mf, "AdapterLabel").Text);
				Assert.Equal(row.desc, Ui.Find<Label>(mf, "DescLabel").Text);

				// ActiveButton and LogButton flip the selected row's flags both in the row text
				// and in the item's header. The row gains a '*' as not applied.
				Ui.Click(mf, "ActiveButton");
				Ui.Click(mf, "LogButton");
				Assert.Equal("*False", row.Text);
				Assert.Equal("True", row.SubItems[1].Text);
				Assert.False(((FilterHeaderClass)row.filterdata).head.active);
				Assert.True(((FilterHeaderClass)row.filterdata).head.log);

				// Moving a row marks both it and the row it swapped with by '^', after any '*'.
				Ui.Click(mf, "UpButton");
				Assert.Same(row, list.Items[0]);
				Assert.Equal("*^False", row.Text);
				Assert.Equal("^True", list.Items[1].Text);

				// Back at their loaded places, both rules lose the moved marker.
				Ui.Click(mf, "DownButton");
				Assert.Same(row, list.Items[1]);
				Assert.Equal("*False", row.Text);
				Assert.Equal("True", list.Items[0].Text);

				// Applied, the new order is the loaded one.
				Ui.Click(mf, "UpButton");
				Ui.Click(mf, "ApplyButton");
				Assert.Equal("False", row.Text);
				Ui.Click(mf, "DownButton");
				Assert.Equal("^False", row.Text);
			}
		}

		[Fact]
		public void ApplyRefusedByTheDriverKeepsTheMarkers()
		{
			Ui.NewRuleStore();
			using (MainForm mf = new MainForm())
			{
				mf.Show();
				mf.AddNewItem(FilterType.ICMP, new ICMPFilterItem());
				// The store path now lies in a folder that does not exist, so Apply's write fails
				// and an Error box opens.
				System.Environment.SetEnvironmentVariable("IPFILTER_RULES", "/nonexistent/IPFilter.rules");
				string caption = null;
				Ui.WhenOpen(form => form != mf, form => { caption = form.Text; form.Close(); });
				Ui.Click(mf, "ApplyButton");

				Assert.Equal("Error", caption);
				// The failed Apply leaves the added row's '*' in place.
				Assert.Equal("*True", Ui.Find<ListView>(mf, "FilterList").Items[0].Text);
			}
		}

		[Fact]
		public void ApplyWritesEveryRuleAndTheNextStartReadsThemBack()
		{
			string store = Ui.NewRuleStore();
			// Each rule kind gets non-default fields, so the round trip compares more than
			// defaults.
			IP4FilterItem ip = new IP4FilterItem();
			ip.prot = 47;
			ip.addr.SetSource("10.1.2.0", "255.255.255.0");
			TCPUDPFilterItem tcp = new TCPUDPFilterItem(FilterType.TCP);
			tcp.d_port = 40000;
			tcp.dp_equal = FilterValue.GEqual;
			tcp.tcp_con_init = FilterFlag.True;
			TCPUDPFilterItem limited = new TCPUDPFilterItem(FilterType.TCP);
			limited.speed = 64;
			TCPUDPFilterItem udp = new TCPUDPFilterItem(FilterType.UDP);
			udp.s_port = 53;
			udp.addr.SetDestination("192.0.2.1", "255.255.255.255");
			ICQUINFilterItem icq = new ICQUINFilterItem();
			icq.uin = "123456";
			ICMPFilterItem icmp = new ICMPFilterItem();
			icmp.type = 8;
			icmp.code_equal = FilterValue.NotEqual;
			ASCIITextFilterItem text = new ASCIITextFilterItem();
			text.ascii_string = "GET /";
			// The pattern's bytes are copied into ascii by hand, with two more bytes after them;
			// the final byte comparison expects all of them to come back.
			Encoding.ASCII.GetBytes(text.ascii_string).CopyTo(text.ascii, 0);
			text.ascii[5] = 255;
			text.ascii[6] = 0;

			// These are the type column texts per rule in add order; the ASCII text rule shows as
			// Content.
			string[] types = { "IP4", "TCP", "TCP", "UDP", "ICQUIN", "ICMP", "Content" };
			string[] descs = new string[types.Length];
			byte[] applied;
			using (MainForm mf = new MainForm())
			{
				mf.Show();
				mf.AddNewItem(FilterType.IP4, ip);
				mf.AddNewItem(FilterType.TCP, tcp);
				mf.AddNewItem(FilterType.TCP, limited);
				mf.AddNewItem(FilterType.UDP, udp);
				mf.AddNewItem(FilterType.ICQUIN, icq);
				mf.AddNewItem(FilterType.ICMP, icmp);
				mf.AddNewItem(FilterType.Content, text);
				ListView list = Ui.Find<ListView>(mf, "FilterList");
				// The descriptions are taken before Apply so they can be compared with those
				// rebuilt from the file.
				for (int i = 0; i < types.Length; i++)
					descs[i] = ((FilterListItem)list.Items[i]).desc;
				Ui.Click(mf, "ApplyButton");
				applied = File.ReadAllBytes(store);
			}
			// Bytes per rule in add order are IP4 63, TCP 69, speed-limited TCP 93, UDP 69, ICQUIN
			// 79, ICMP 66 and Content 199, 638 in all. A TCP rule with a speed limit takes 24
			// bytes more than one without.
			Assert.Equal(63 + 69 + 93 + 69 + 79 + 66 + 199, applied.Length);

			using (MainForm mf = new MainForm())
			{
				mf.Show();
				ListView list = Ui.Find<ListView>(mf, "FilterList");
				Assert.Equal(types.Length, list.Items.Count);
				for (int i = 0; i < types.Length; i++)
				{
					// Every loaded row is active and carries no marker.
					Assert.Equal("True", list.Items[i].Text);
					Assert.Equal(types[i], list.Items[i].SubItems[2].Text);
					Assert.Equal(descs[i], ((FilterListItem)list.Items[i]).desc);
				}
				Assert.Contains("Speed limit = 64 Kb/s", descs[2]);
				Assert.Contains("Text = GET /", descs[6]);

				// Applied again untouched, the loaded rules give the same block, the content
				// rule's pattern among them.
				Ui.Click(mf, "ApplyButton");
				// The file must match the first Apply byte for byte.
				Assert.Equal(applied, File.ReadAllBytes(store));
			}
		}
	}
}
