/*
 * Main window that lists the filter driver's rules and sends edited rules back. On start it maps
 * each IPv4 adapter's index to its name in the static adapter_info, which the rule dialogs also
 * read; LoadFilters then parses the driver's byte block into one row per rule. The buttons toggle,
 * reorder or mark rows, and Apply serializes every row in list order into a new block with the
 * little-endian helpers and hands it to SetFilters. Rows keep filter_index, Moved and Changed to
 * track how they differ from what the driver last took.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace IPFilterGUI
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView FilterList;
		private System.Windows.Forms.ColumnHeader ListActive;
		private System.Windows.Forms.ColumnHeader ListLog;
		private System.Windows.Forms.ColumnHeader ListType;
		private System.Windows.Forms.ColumnHeader ListName;
		private System.Windows.Forms.ColumnHeader ListEqualAction;
		private System.Windows.Forms.ColumnHeader ListNotEqualAction;
		private System.Windows.Forms.ColumnHeader ListDirection;
		private System.Windows.Forms.ColumnHeader ListAdapter;
		private System.Windows.Forms.Label DescLabel;
		private System.Windows.Forms.Label AdapterLabel;
		private System.Windows.Forms.Button ActiveButton;
		private System.Windows.Forms.Button LogButton;
		private System.Windows.Forms.Button UpButton;
		private System.Windows.Forms.Button DownButton;
		private System.Windows.Forms.Button MonitorButton;
		private System.Windows.Forms.Button ApplyButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Adapter index (boxed uint) to adapter name.
		/// </summary>
		public static Hashtable adapter_info = new Hashtable();

		// The filter driver's library.
		[DllImport("IPFilter")]
		public static extern int GetPacket(uint[] desc);

		/// <summary>
		/// Copies at most size bytes of the driver's rule block into array and returns the
		/// block's whole size.
		/// </summary>
		[DllImport("IPFilter")]
		private static extern int GetFilters(byte[] array, int size);

		/// <summary>
		/// Hands the driver a new rule block; 0 when it is not taken.
		/// </summary>
		[DllImport("IPFilter")]
		private static extern int SetFilters(byte[] array, int size);

		#region Constructors
		public MainForm()
		{
			InitializeComponent();

			foreach(NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				if(ni.Supports(NetworkInterfaceComponent.IPv4))
					adapter_info[(uint)ni.GetIPProperties().GetIPv4Properties().Index] = ni.Name;
			}

			LoadFilters();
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
			this.FilterList = new System.Windows.Forms.ListView();
			this.ListActive = new System.Windows.Forms.ColumnHeader();
			this.ListLog = new System.Windows.Forms.ColumnHeader();
			this.ListType = new System.Windows.Forms.ColumnHeader();
			this.ListName = new System.Windows.Forms.ColumnHeader();
			this.ListEqualAction = new System.Windows.Forms.ColumnHeader();
			this.ListNotEqualAction = new System.Windows.Forms.ColumnHeader();
			this.ListDirection = new System.Windows.Forms.ColumnHeader();
			this.ListAdapter = new System.Windows.Forms.ColumnHeader();
			this.DescLabel = new System.Windows.Forms.Label();
			this.AdapterLabel = new System.Windows.Forms.Label();
			this.ActiveButton = new System.Windows.Forms.Button();
			this.LogButton = new System.Windows.Forms.Button();
			this.UpButton = new System.Windows.Forms.Button();
			this.DownButton = new System.Windows.Forms.Button();
			this.MonitorButton = new System.Windows.Forms.Button();
			this.ApplyButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// FilterList
			// 
			this.FilterList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						  this.ListActive,
																						  this.ListLog,
																						  this.ListType,
																						  this.ListName,
																						  this.ListEqualAction,
																						  this.ListNotEqualAction,
																						  this.ListDirection,
																						  this.ListAdapter});
			this.FilterList.FullRowSelect = true;
			this.FilterList.GridLines = true;
			this.FilterList.HideSelection = false;
			this.FilterList.Location = new System.Drawing.Point(8, 8);
			this.FilterList.MultiSelect = false;
			this.FilterList.Name = "FilterList";
			this.FilterList.Size = new System.Drawing.Size(744, 288);
			this.FilterList.TabIndex = 0;
			this.FilterList.View = System.Windows.Forms.View.Details;
			this.FilterList.SelectedIndexChanged += new System.EventHandler(this.FilterList_SelectedIndexChanged);
			// 
			// ListActive
			// 
			this.ListActive.Text = "Active";
			this.ListActive.Width = 60;
			// 
			// ListLog
			// 
			this.ListLog.Text = "Log";
			this.ListLog.Width = 45;
			// 
			// ListType
			// 
			this.ListType.Text = "Type";
			this.ListType.Width = 60;
			// 
			// ListName
			// 
			this.ListName.Text = "Name";
			this.ListName.Width = 200;
			// 
			// ListEqualAction
			// 
			this.ListEqualAction.Text = "On match";
			this.ListEqualAction.Width = 80;
			// 
			// ListNotEqualAction
			// 
			this.ListNotEqualAction.Text = "Otherwise";
			this.ListNotEqualAction.Width = 80;
			// 
			// ListDirection
			// 
			this.ListDirection.Text = "Direction";
			this.ListDirection.Width = 80;
			// 
			// ListAdapter
			// 
			this.ListAdapter.Text = "Adapter";
			this.ListAdapter.Width = 60;
			// 
			// DescLabel
			// 
			this.DescLabel.Location = new System.Drawing.Point(8, 304);
			this.DescLabel.Name = "DescLabel";
			this.DescLabel.Size = new System.Drawing.Size(744, 40);
			this.DescLabel.TabIndex = 1;
			// 
			// AdapterLabel
			// 
			this.AdapterLabel.Location = new System.Drawing.Point(8, 348);
			this.AdapterLabel.Name = "AdapterLabel";
			this.AdapterLabel.Size = new System.Drawing.Size(744, 16);
			this.AdapterLabel.TabIndex = 2;
			// 
			// ActiveButton
			// 
			this.ActiveButton.Location = new System.Drawing.Point(8, 372);
			this.ActiveButton.Name = "ActiveButton";
			this.ActiveButton.Size = new System.Drawing.Size(80, 24);
			this.ActiveButton.TabIndex = 3;
			this.ActiveButton.Text = "Active";
			this.ActiveButton.Click += new System.EventHandler(this.ActiveButton_Click);
			// 
			// LogButton
			// 
			this.LogButton.Location = new System.Drawing.Point(96, 372);
			this.LogButton.Name = "LogButton";
			this.LogButton.Size = new System.Drawing.Size(80, 24);
			this.LogButton.TabIndex = 4;
			this.LogButton.Text = "Log";
			this.LogButton.Click += new System.EventHandler(this.LogButton_Click);
			// 
			// UpButton
			// 
			this.UpButton.Location = new System.Drawing.Point(184, 372);
			this.UpButton.Name = "UpButton";
			this.UpButton.Size = new System.Drawing.Size(80, 24);
			this.UpButton.TabIndex = 5;
			this.UpButton.Text = "Up";
			this.UpButton.Click += new System.EventHandler(this.UpButton_Click);
			// 
			// DownButton
			// 
			this.DownButton.Location = new System.Drawing.Point(272, 372);
			this.DownButton.Name = "DownButton";
			this.DownButton.Size = new System.Drawing.Size(80, 24);
			this.DownButton.TabIndex = 6;
			this.DownButton.Text = "Down";
			this.DownButton.Click += new System.EventHandler(this.DownButton_Click);
			// 
			// MonitorButton
			// 
			this.MonitorButton.Location = new System.Drawing.Point(584, 372);
			this.MonitorButton.Name = "MonitorButton";
			this.MonitorButton.Size = new System.Drawing.Size(80, 24);
			this.MonitorButton.TabIndex = 7;
			this.MonitorButton.Text = "IP Monitor";
			this.MonitorButton.Click += new System.EventHandler(this.MonitorButton_Click);
			// 
			// ApplyButton
			// 
			this.ApplyButton.Location = new System.Drawing.Point(672, 372);
			this.ApplyButton.Name = "ApplyButton";
			this.ApplyButton.Size = new System.Drawing.Size(80, 24);
			this.ApplyButton.TabIndex = 8;
			this.ApplyButton.Text = "Apply";
			this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(760, 404);
			this.Controls.Add(this.FilterList);
			this.Controls.Add(this.DescLabel);
			this.Controls.Add(this.AdapterLabel);
			this.Controls.Add(this.ActiveButton);
			this.Controls.Add(this.LogButton);
			this.Controls.Add(this.UpButton);
			this.Controls.Add(this.DownButton);
			this.Controls.Add(this.MonitorButton);
			this.Controls.Add(this.ApplyButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.Text = "IP Filter";
			this.ResumeLayout(false);

		}
		#endregion

		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}

		// The rule block's numbers, little-endian; each call moves pos on by its bytes.
		public static void Int16ToArray(byte[] array, ref int pos, int val)
		{
			// Low byte first, and only the low 16 bits are kept: 0x1234 writes 0x34 then 0x12, and
			// 0x12345 writes the same two bytes.
			array[pos++] = (byte)val;
			array[pos++] = (byte)(val >> 8);
		}

		public static int ArrayToInt16(byte[] array, ref int pos)
		{
			// The value is not sign-extended: bytes FF FF read as 65535, not -1.
			int val = array[pos] | (array[pos+1] << 8);
			pos += 2;
			return val;
		}

		public static void UInt32ToArray(byte[] array, ref int pos, uint val)
		{
			// Low half first, so 0x12345678 lands as 78 56 34 12.
			Int16ToArray(array, ref pos, (int)(val & 0xffff));
			Int16ToArray(array, ref pos, (int)(val >> 16));
		}

		public static uint ArrayToUInt32(byte[] array, ref int pos)
		{
			uint val = (uint)ArrayToInt16(array, ref pos);
			return val | ((uint)ArrayToInt16(array, ref pos) << 16);
		}

		public static void Int32ToArray(byte[] array, ref int pos, int val)
		{
			// The value goes through uint, so -1 is written as FF FF FF FF, and ArrayToInt32 reads
			// it back as -1.
			UInt32ToArray(array, ref pos, (uint)val);
		}

		public static int ArrayToInt32(byte[] array, ref int pos)
		{
			return (int)ArrayToUInt32(array, ref pos);
		}

		/// <summary>
		/// One row per rule of the driver's block, in its order; the header's first byte is the
		/// rule's type.
		/// </summary>
		private void LoadFilters()
		{
			// A null, zero-size call only asks for the block's size, so the array can be made at
			// its exact size.
			int size = GetFilters(null, 0);
			byte[] array = new byte[size];
			int pos = 0;

			GetFilters(array, size);
			// Each FromByteArray must move pos past its rule, or the loop would stay on the same
			// bytes.
			while(pos < size)
			{
				FilterType ft = (FilterType)array[pos];
				object filterdata;

				switch(ft)
				{
				case FilterType.IP4 :{
						IP4FilterItem f = new IP4FilterItem();
						f.FromByteArray(array, ref pos);
						filterdata = f;
						break;
					}
				case FilterType.TCP :
				case FilterType.UDP :
				case FilterType.Speed :{
						TCPUDPFilterItem f = new TCPUDPFilterItem(ft);
						f.FromByteArray(array, ref pos);
						// A Speed rule reads back as TCP.
						ft = f.head.type;
						filterdata = f;
						break;
					}
				case FilterType.ICQUIN :{
						ICQUINFilterItem f = new ICQUINFilterItem();
						f.FromByteArray(array, ref pos);
						filterdata = f;
						break;
					}
				case FilterType.ICMP :{
						ICMPFilterItem f = new ICMPFilterItem();
						f.FromByteArray(array, ref pos);
						filterdata = f;
						break;
					}
				case FilterType.Content :{
						ASCIITextFilterItem f = new ASCIITextFilterItem();
						f.FromByteArray(array, ref pos);
						filterdata = f;
						break;
					}
				default :
					// The size of an unknown rule is not known, so nothing after it can be read.
					return;
				}

				FilterListItem item = new FilterListItem(ft, filterdata);
				this.FilterList.Items.Add(item);
				// Index is only valid once the row is in the list; recording it and clearing
				// Changed marks the row as matching the driver.
				item.filter_index = item.Index;
				item.Changed = false;
			}
		}

		internal void AddNewItem(FilterType ft, object filterdata)
		{
			// Appended rows skip the filter_index and Changed settings that LoadFilters gives to
			// loaded rows.
			this.FilterList.Items.Add(new FilterListItem(ft, filterdata));
		}

		private FilterListItem SelectedFilter
		{
			get
			{
				if(this.FilterList.SelectedItems.Count == 0)
					return null;

				return (FilterListItem)this.FilterList.SelectedItems[0];
			}
		}

		private void FilterList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			FilterListItem item = this.SelectedFilter;

			this.DescLabel.Text = (item == null) ? "" : item.desc;
			this.AdapterLabel.Text = (item == null) ? "" : item.adapter_name;
		}

		private void ActiveButton_Click(object sender, System.EventArgs e)
		{
			FilterListItem item = this.SelectedFilter;

			if(item == null)
				return;

			item.active = !item.active;
			item.Changed = true;
		}

		private void LogButton_Click(object sender, System.EventArgs e)
		{
			FilterListItem item = this.SelectedFilter;

			if(item == null)
				return;

			item.log = !item.log;
			item.Changed = true;
		}

		/// <summary>
		/// Swaps the selected rule with its neighbour step rows away; both are marked moved.
		/// </summary>
		private void MoveSelected(int step)
		{
			FilterListItem item = this.SelectedFilter;
			// No selection gives -1, which the range check turns away just like a move past either
			// end.
			int index = (item == null) ? -1 : item.Index+step;

			if(index < 0 || index >= this.FilterList.Items.Count)
				return;

			FilterListItem other = (FilterListItem)this.FilterList.Items[index];
			// Remove then Insert swaps the neighbours in both directions. With the item at row 3,
			// step -1 gives index 2, and the item goes before the old row 2. Step +1 gives index
			// 4: the removal shifts row 4 up to 3, and inserting at 4 puts the item after it.
			this.FilterList.Items.Remove(item);
			this.FilterList.Items.Insert(index, item);
			item.Moved = true;
			other.Moved = true;
			// The row is re-selected so that the next Up or Down click moves the same rule.
			item.Selected = true;
		}

		private void UpButton_Click(object sender, System.EventArgs e)
		{
			MoveSelected(-1);
		}

		private void DownButton_Click(object sender, System.EventArgs e)
		{
			MoveSelected(1);
		}

		private void MonitorButton_Click(object sender, System.EventArgs e)
		{
			IPMonitor monitor = new IPMonitor(this);
			monitor.ShowDialog(this);
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
			monitor.Dispose();
		}

		/// <summary>
		/// Writes every rule, in list order, into one block and hands it to the driver.
		/// </summary>
		private void ApplyButton_Click(object sender, System.EventArgs e)
		{
			int size = 0;
			int pos = 0;

			// The first pass sums each row's filter_size so the block is allocated at its exact
			// size before writing.
			foreach(FilterListItem item in this.FilterList.Items)
				size += item.filter_size;

			byte[] array = new byte[size];
			foreach(FilterListItem item in this.FilterList.Items)
			{
				// There is no Speed case because loaded Speed rules take their row type from the
				// header, which reads back as TCP.
				switch(item.ft)
				{
				case FilterType.IP4 :
					((IP4FilterItem)item.filterdata).ToByteArray(array, ref pos);
					break;
				case FilterType.TCP :
				case FilterType.UDP :
					((TCPUDPFilterItem)item.filterdata).ToByteArray(array, ref pos);
					break;
				case FilterType.ICQUIN :
					((ICQUINFilterItem)item.filterdata).ToByteArray(array, ref pos);
					break;
				case FilterType.ICMP :
					((ICMPFilterItem)item.filterdata).ToByteArray(array, ref pos);
					break;
				case FilterType.Content :
					((ASCIITextFilterItem)item.filterdata).ToByteArray(array, ref pos);
					break;
				}
			}

			// On refusal the rows keep their Moved and Changed marks, since the driver still holds
			// its old rules.
			if(SetFilters(array, size) == 0)
			{
				MessageBox.Show("The filter driver did not take the rules", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			foreach(FilterListItem item in this.FilterList.Items)
			{
				// Only after the driver takes the block do the rows record their new positions and
				// drop their marks.
				item.filter_index = item.Index;
				item.Moved = false;
				item.Changed = false;
			}
		}
	}
}
