/*
 * Shows live IP traffic as one list row per flow and lets the user turn a row into a filter rule.
 * A one-second timer drains packet descriptors from MainForm.GetPacket, folds them into rows keyed
 * by endpoints, interface and protocol, and every fifth tick drops rows idle over ten seconds and
 * refreshes the speed and size columns of the rest. The hashtable listtbl and the list's items
 * must stay in step, since each row is reached through both. Double-click or the Ctrl+R menu
 * prefills an ICMP or TCP/UDP filter dialog from the selected row and passes the accepted result
 * to MainForm.AddNewItem.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace IPFilterGUI
{
	public class IPMonitor : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView IPMonitorList;
		private System.Windows.Forms.ColumnHeader ListAddr;
		private System.Windows.Forms.ColumnHeader ListProtocol;
		private System.Windows.Forms.ColumnHeader ListSpeed;
		private System.Windows.Forms.ColumnHeader ListIndex;
		private System.Windows.Forms.ColumnHeader ListSize;
		private System.Windows.Forms.ColumnHeader AvListSpeed;
		private MainForm mf;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// One list row per flow; after construction its sub-items are, in order, interface,
		/// protocol, current speed, average speed and size, matching the column order set in
		/// InitializeComponent.
		/// </summary>
		private class IPListItem : System.Windows.Forms.ListViewItem
		{
			public string source;
			public string dest;
			public string address;
			public bool  incoming =  false;
			public DateTime starttime;
			public DateTime lastaccess;
			public byte  prot;
			public string hashcode;
			public uint  i_index;
			public uint  sp;
			public uint  dp;
			public ulong size = 0;
			/// <summary>
			/// Baseline time and byte count from which the current speed is measured.
			/// </summary>
			private DateTime last_speed = DateTime.Now;
			private ulong    last_size = 0;

			/// <summary>
			/// Current speed is bytes since the baseline over seconds since the baseline, in KB/s:
			/// 20480 new bytes over 2 s gives 10, shown as "10 Kb/s". Values under 10 get two
			/// decimals, and zero shows as a bare "0". Nothing is updated when no time has passed,
			/// so there is no division by zero.
			/// </summary>
			public void ShowSpeed()
			{
				DateTime t = DateTime.Now;
				double   f = (t - last_speed).TotalSeconds;
				double   sp;
				String   str;

				if (f != 0)
				{
					sp = (double)(size-last_size) / f / 1024d;
					str = sp == 0 ? "0" : (sp >= 10 ? sp.ToString("F0") : sp.ToString("F2")) + " Kb/s";
					this.SubItems[3].Text = str;

					// f is reused here for the row's whole age, so the average is total bytes over
					// lifetime.
					f = (t - starttime).TotalSeconds;
					sp= (double)(size) / f / 1024d;
					str = sp == 0 ? "0" : (sp >= 10 ? sp.ToString("F0") : sp.ToString("F2")) + " Kb/s";
					this.SubItems[4].Text = str;
				
					// Under 102400 bytes the raw count is shown; 5,000,000 bytes gives "4882 KB",
					// 300 MiB gives "300 MB".
					if (size < 1024*100)
						this.SubItems[5].Text = size.ToString();
					else if (size < 1024*1024*100)
						this.SubItems[5].Text = (size / 1024).ToString() + " KB";
					else if (size < (ulong)(1024*1024)*1024*100)
						this.SubItems[5].Text = (size / 1024 / 1024).ToString() + " MB";
					else
						this.SubItems[5].Text = (size / 1024 / 1024 / 1024).ToString() + " GB";
				
					// f now holds the age since starttime, so once the row is over a second old
					// every call moves the baseline to now.
					if (f > 1.0)
					{
						last_speed = t;
						last_size = size;
					}
				}
			}

			public IPListItem(uint source, uint dest, uint index, uint sp, uint dp, byte prot, ulong size)
			{
				this.source = String.Format("{0}.{1}.{2}.{3}",
					source &  0xff, (source >> 8) & 0xff, (source >> 16) & 0xff, (source >> 24) & 0xff);
				this.dest = String.Format("{0}.{1}.{2}.{3}",
					dest &  0xff, (dest >> 8) & 0xff, (dest >> 16) & 0xff, (dest >> 24) & 0xff);
				if (prot == (byte)IPPROTOCOL.TCP || prot == (byte)IPPROTOCOL.UDP)
					this.address = String.Format("{0}:{1} -> {2}:{3}", this.source, sp, this.dest, dp);
				else
					this.address = String.Format("{0} -> {1}", this.source, this.dest);
				this.sp = sp;
				this.dp = dp;
				this.size = size;

				i_index = index;
				this.Text = this.address;
				// The adapter name is used when the lookup yields a string, else the numeric
				// index.
				String str = MainForm.adapter_info[index] as string;
				if (str != null)
					this.SubItems.Add(str);
				else
					this.SubItems.Add(index.ToString());
				this.prot = prot;
				switch (prot)
				{
					case (byte)IPPROTOCOL.ICMP:
						this.SubItems.Add("ICMP");
						break;
					case (byte)IPPROTOCOL.TCP:
						this.SubItems.Add("TCP");
						break;
					case (byte)IPPROTOCOL.UDP:
						this.SubItems.Add("UDP");
						break;
					default:
						this.SubItems.Add(prot.ToString());
						break;
				}
				// Placeholders for speed, average speed and size, filled in later by ShowSpeed.
				this.SubItems.Add("0");
				this.SubItems.Add("0");
				this.SubItems.Add(this.size.ToString());

				// lastaccess is what the timer's ten-second idle check reads; starttime anchors
				// the average speed.
				this.starttime = DateTime.Now;
				this.lastaccess = starttime;
			}

			public override string ToString()
			{
				return this.address;
			}
		};

		/// <summary>
		/// Windows Forms timer, so Tick runs on the UI thread.
		/// </summary>
		private Timer tmr = new Timer();
		#region Constructors
		public IPMonitor(MainForm mf)
		{
			InitializeComponent();
			this.mf = mf;
		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.IPMonitorList = new System.Windows.Forms.ListView();
			this.ListAddr = new System.Windows.Forms.ColumnHeader();
			this.ListIndex = new System.Windows.Forms.ColumnHeader();
			this.ListProtocol = new System.Windows.Forms.ColumnHeader();
			this.ListSpeed = new System.Windows.Forms.ColumnHeader();
			this.ListSize = new System.Windows.Forms.ColumnHeader();
			this.AvListSpeed = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// IPMonitorList
			// 
			this.IPMonitorList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.ListAddr,
																							this.ListIndex,
																							this.ListProtocol,
																							this.ListSpeed,
																							this.AvListSpeed,
																							this.ListSize});
			this.IPMonitorList.FullRowSelect = true;
			this.IPMonitorList.GridLines = true;
			this.IPMonitorList.Location = new System.Drawing.Point(8, 8);
			this.IPMonitorList.MultiSelect = false;
			this.IPMonitorList.Name = "IPMonitorList";
			this.IPMonitorList.Size = new System.Drawing.Size(744, 352);
			this.IPMonitorList.TabIndex = 0;
			this.IPMonitorList.View = System.Windows.Forms.View.Details;
			this.IPMonitorList.DoubleClick += new System.EventHandler(this.IPMonitorList_DoubleClick);
			// 
			// ListAddr
			// 
			this.ListAddr.Text = "Addresses";
			this.ListAddr.Width = 235;
			// 
			// ListIndex
			// 
			this.ListIndex.Text = "Interface";
			this.ListIndex.Width = 239;
			// 
			// ListProtocol
			// 
			this.ListProtocol.Text = "Prot.";
			this.ListProtocol.Width = 40;
			// 
			// ListSpeed
			// 
			this.ListSpeed.Text = "Speed";
			this.ListSpeed.Width = 70;
			// 
			// ListSize
			// 
			this.ListSize.Text = "Size";
			this.ListSize.Width = 63;
			// 
			// AvListSpeed
			// 
			this.AvListSpeed.Text = "Av. speed";
			this.AvListSpeed.Width = 70;
			// 
			// IPMonitor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(764, 368);
			this.Controls.Add(this.IPMonitorList);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "IPMonitor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "IP Monitor";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.IPMonitor_Closing);
			this.Load += new System.EventHandler(this.IPMonitor_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Maps each flow key string to its IPListItem; showtime counts ticks up to the fifth, when
		/// rows are refreshed.
		/// </summary>
		Hashtable listtbl = new Hashtable();
		int showtime  = 0;
		/// <summary>
		/// Descriptor slots as read here: 0 source, 1 destination, 2 source port, 3 destination
		/// port, 4 byte count, 5 interface index, 6 protocol in the low byte and incoming flag in
		/// the next byte.
		/// </summary>
		private void tmr_Tick(object sender, System.EventArgs e)
		{
			try
			{
				lock (this)
				{
					uint[] desc = new uint[7];
					IPListItem a;
					DateTime t;
					string hashcode;

					// BeginUpdate holds repainting until every queued packet has been applied.
					this.IPMonitorList.BeginUpdate();
					this.showtime ++;
					if (this.showtime == 5)
					{
						this.showtime = 0;
						t = DateTime.Now;
						foreach (IPListItem item in this.IPMonitorList.Items)
						{
							if ((t- item.lastaccess).TotalSeconds > 10)
							{
								this.listtbl.Remove(item.hashcode);
								item.Remove();
							}
							else
								item.ShowSpeed();
						}							
					}
					// Loops until GetPacket returns 0, so one tick empties the whole queue.
					while (MainForm.GetPacket(desc) != 0)
					{
						byte prot = (byte)(desc[6] & 0xff);
						// ulong leaves room for the 32-bit shift below, which puts the address in
						// the high half and the port in the low half.
						ulong s = desc[0], d = desc[1];
						switch (prot)
						{
							case (byte)IPPROTOCOL.TCP:
							case (byte)IPPROTOCOL.UDP:
								// The key holds both ends, address and port, the lower end first,
								// then the interface index and the protocol; swapping source and
								// destination gives the same key, so both directions of a flow
								// share one row.
								s = (s << 32) | desc[2];
								d = (d << 32) | desc[3];
								break;
							default:
								break;
						}
						hashcode = String.Format("{0} {1} {2} {3}", Math.Min(s, d), Math.Max(s, d), desc[5], prot);
						if (!this.listtbl.ContainsKey(hashcode))
						{
							a = new IPListItem(
								desc[0],
								desc[1],
								desc[5],
								desc[2],
								desc[3],
								prot,
								desc[4]
								);
							// The direction comes from the flow's first packet only; later packets
							// just add bytes.
							a.incoming = ((desc[6]>>8) & 0xff) == 0 ? false : true;
							a.hashcode = hashcode;

							this.listtbl.Add(hashcode, a);
							this.IPMonitorList.Items.Add(a);
						}
						else               // it's already here;
						{
							a = this.listtbl[hashcode] as IPListItem;
							if (a == null)
								return;
							// The new bytes show up at the next fifth-tick refresh, not right
							// away.
							a.size += desc[4];
							a.lastaccess = DateTime.Now;
						}
					}
					this.IPMonitorList.EndUpdate();
				}
			}
			catch (Exception ex)
			{
				// Stopping the timer keeps one error from popping up a message every second;
				// EndUpdate balances the BeginUpdate above.
				this.tmr.Stop();
				this.IPMonitorList.EndUpdate();
				MessageBox.Show(ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// The rule targets the remote end: the source of an incoming flow or the destination of an
		/// outgoing one. That address goes into both source and destination under Or with a host
		/// mask, so the rule matches the host in either direction; TCP and UDP ports follow the
		/// same choice. The rule is added only if the dialog returns OK.
		/// </summary>
		private void AddRule( object sender, System.EventArgs e )
		{
			try
			{
				IPListItem item;
				
				lock(this)
				{
					if (this.IPMonitorList.SelectedItems.Count == 0)
						return;
					item = this.IPMonitorList.SelectedItems[0] as IPListItem;
				}
				switch (item.prot)
				{
					case (byte)IPPROTOCOL.ICMP:
						ICMPFilterItem ifi =new ICMPFilterItem();
						ifi.addr.SetDefVal();
						ifi.addr.addr_mode = FilterMode.Or;
						ifi.addr.s_equal = FilterValue.Equal;
						ifi.addr.d_equal = FilterValue.Equal;
						if (item.incoming)
						{
							ifi.addr.SetSource(item.source, "255.255.255.255");
							ifi.addr.SetDestination(item.source, "255.255.255.255");
						}
						else
						{
							ifi.addr.SetSource(item.dest, "255.255.255.255");
							ifi.addr.SetDestination(item.dest, "255.255.255.255");
						}
						ifi.head.index = item.i_index;
						ICMPFilter ictf = new ICMPFilter(ifi);
						if (ictf.ShowDialog() == DialogResult.OK)
							this.mf.AddNewItem(FilterType.ICMP, ictf.icmpf);
						break;
					case (byte)IPPROTOCOL.TCP:
					case (byte)IPPROTOCOL.UDP:
						TCPUDPFilterItem tuif;
						if (item.prot == (byte)IPPROTOCOL.UDP)
							tuif = new TCPUDPFilterItem(FilterType.UDP);
						else
							tuif = new TCPUDPFilterItem(FilterType.TCP);
						tuif.addr.SetDefVal();
						tuif.addr.addr_mode = FilterMode.Or;
						tuif.addr.s_equal = FilterValue.Equal;
						tuif.addr.d_equal = FilterValue.Equal;
						tuif.sp_equal = FilterValue.Equal;
						tuif.dp_equal = FilterValue.Equal;
						tuif.port_mode = FilterMode.Or;
						if (item.incoming)
						{
							tuif.addr.SetSource(item.source, "255.255.255.255");
							tuif.addr.SetDestination(item.source, "255.255.255.255");
							tuif.s_port = (int)item.sp;
							tuif.d_port = (int)item.sp;
						}
						else
						{
							tuif.addr.SetSource(item.dest, "255.255.255.255");
							tuif.addr.SetDestination(item.dest, "255.255.255.255");
							tuif.s_port = (int)item.dp;
							tuif.d_port = (int)item.dp;
						}
						tuif.head.index = item.i_index;
						if (item.prot == (byte)IPPROTOCOL.UDP)
						{
							TCPUDPFilter tcpudpf = new TCPUDPFilter(tuif, true);
							if (tcpudpf.ShowDialog() == DialogResult.OK)
								this.mf.AddNewItem(FilterType.UDP, tcpudpf.tuf);
						}
						else
						{
							TCPUDPFilter tcpudpf = new TCPUDPFilter(tuif, false);
							if (tcpudpf.ShowDialog() == DialogResult.OK)
								this.mf.AddNewItem(FilterType.TCP, tcpudpf.tuf);
						}
						break;
					default:
						MessageBox.Show("Unknown protocol", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
				}
			}
			catch (Exception ee)
			{
				MessageBox.Show(ee.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Double-click does the same as the context menu entry.
		/// </summary>
		private void IPMonitorList_DoubleClick(object sender, System.EventArgs e)
		{
			this.AddRule(sender, e);
		}

		/// <summary>
		/// The menu entry and the timer are set up on Load, so polling begins only once the form
		/// shows.
		/// </summary>
		private void IPMonitor_Load(object sender, System.EventArgs e)
		{
			this.IPMonitorList.ContextMenu = new ContextMenu();
			this.IPMonitorList.ContextMenu.MenuItems.Add(
				new MenuItem("Add to rule list", new System.EventHandler(this.AddRule), Shortcut.CtrlR)
				);
			this.tmr.Tick += new EventHandler(tmr_Tick);
			this.tmr.Interval = 1000;
			this.tmr.Start();
		}

		/// <summary>
		/// Stopping here ends polling before the form goes away.
		/// </summary>
		private void IPMonitor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.tmr.Stop();
		}
	}
}
