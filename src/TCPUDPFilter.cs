/*
 * Shows a TCP or UDP rule in a dialog and writes the edited values back into the same
 * TCPUDPFilterItem object the caller passed in. The constructor copies each field of the item into
 * its control, and the base dialog's ShowHeader handles the header. Save copies the values back in
 * the same pairs, and ReadHeader handles the header. Each drop-down's selected index is the
 * matching enum value cast to int, so the order of items in each list must agree with its enum's
 * order.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace IPFilterGUI
{
	/// <summary>
	/// Edits a TCP or UDP rule; on OK tuf holds the edited values. Connection initiation and the
	/// speed limit are TCP's only, so a UDP rule has them disabled.
	/// </summary>
	internal class TCPUDPFilter : FilterDialog
	{
		private System.Windows.Forms.Label SrcPortLabel;
		private System.Windows.Forms.ComboBox SrcPortEqual;
		private System.Windows.Forms.NumericUpDown SrcPort;
		private System.Windows.Forms.Label DstPortLabel;
		private System.Windows.Forms.ComboBox DstPortEqual;
		private System.Windows.Forms.NumericUpDown DstPort;
		private System.Windows.Forms.Label PortModeLabel;
		private System.Windows.Forms.ComboBox PortMode;
		private System.Windows.Forms.Label ConInitLabel;
		private System.Windows.Forms.ComboBox ConInit;
		private System.Windows.Forms.Label SpeedLabel;
		private System.Windows.Forms.NumericUpDown Speed;

		public TCPUDPFilterItem tuf;

		#region Constructors
		/// <summary>
		/// Setting Value or SelectedIndex outside a control's range throws. The item's ports must
		/// lie in 0..65535 and its speed in 0..int.MaxValue. Each enum value must fall within its
		/// list, which has 4, 2 or 3 entries.
		/// </summary>
		public TCPUDPFilter(TCPUDPFilterItem tuf, bool udp)
		{
			// This must run first, because it creates the controls and fills the lists that the
			// following lines index into.
			InitializeComponent();
			this.tuf = tuf;

			ShowHeader(tuf.head, tuf.addr);
			this.SrcPort.Value = tuf.s_port;
			this.SrcPortEqual.SelectedIndex = (int)tuf.sp_equal;
			this.DstPort.Value = tuf.d_port;
			this.DstPortEqual.SelectedIndex = (int)tuf.dp_equal;
			this.PortMode.SelectedIndex = (int)tuf.port_mode;
			this.ConInit.SelectedIndex = (int)tuf.tcp_con_init;
			this.Speed.Value = tuf.speed;
			// The disabled controls still hold the loaded values, so Save writes them back
			// unchanged for a UDP rule.
			this.ConInit.Enabled = !udp;
			this.Speed.Enabled = !udp;
			this.Text = udp ? "UDP rule" : "TCP rule";
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SrcPortLabel = new System.Windows.Forms.Label();
			this.SrcPortEqual = new System.Windows.Forms.ComboBox();
			this.SrcPort = new System.Windows.Forms.NumericUpDown();
			this.DstPortLabel = new System.Windows.Forms.Label();
			this.DstPortEqual = new System.Windows.Forms.ComboBox();
			this.DstPort = new System.Windows.Forms.NumericUpDown();
			this.PortModeLabel = new System.Windows.Forms.Label();
			this.PortMode = new System.Windows.Forms.ComboBox();
			this.ConInitLabel = new System.Windows.Forms.Label();
			this.ConInit = new System.Windows.Forms.ComboBox();
			this.SpeedLabel = new System.Windows.Forms.Label();
			this.Speed = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.SrcPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DstPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.Speed)).BeginInit();
			this.SuspendLayout();
			// 
			// SrcPortLabel
			// 
			this.SrcPortLabel.Location = new System.Drawing.Point(392, 11);
			this.SrcPortLabel.Name = "SrcPortLabel";
			this.SrcPortLabel.Size = new System.Drawing.Size(96, 16);
			this.SrcPortLabel.Text = "Source port";
			// 
			// SrcPortEqual
			// 
			this.SrcPortEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SrcPortEqual.Items.AddRange(new object[] {"=", "<>", ">=", "<="});
			this.SrcPortEqual.Location = new System.Drawing.Point(492, 8);
			this.SrcPortEqual.Name = "SrcPortEqual";
			this.SrcPortEqual.Size = new System.Drawing.Size(48, 21);
			this.SrcPortEqual.TabIndex = 13;
			// 
			// SrcPort
			// 
			this.SrcPort.Location = new System.Drawing.Point(544, 8);
			this.SrcPort.Maximum = new decimal(65535);
			this.SrcPort.Name = "SrcPort";
			this.SrcPort.Size = new System.Drawing.Size(88, 20);
			this.SrcPort.TabIndex = 14;
			// 
			// DstPortLabel
			// 
			this.DstPortLabel.Location = new System.Drawing.Point(392, 39);
			this.DstPortLabel.Name = "DstPortLabel";
			this.DstPortLabel.Size = new System.Drawing.Size(96, 16);
			this.DstPortLabel.Text = "Destination port";
			// 
			// DstPortEqual
			// 
			this.DstPortEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DstPortEqual.Items.AddRange(new object[] {"=", "<>", ">=", "<="});
			this.DstPortEqual.Location = new System.Drawing.Point(492, 36);
			this.DstPortEqual.Name = "DstPortEqual";
			this.DstPortEqual.Size = new System.Drawing.Size(48, 21);
			this.DstPortEqual.TabIndex = 15;
			// 
			// DstPort
			// 
			this.DstPort.Location = new System.Drawing.Point(544, 36);
			this.DstPort.Maximum = new decimal(65535);
			this.DstPort.Name = "DstPort";
			this.DstPort.Size = new System.Drawing.Size(88, 20);
			this.DstPort.TabIndex = 16;
			// 
			// PortModeLabel
			// 
			this.PortModeLabel.Location = new System.Drawing.Point(392, 67);
			this.PortModeLabel.Name = "PortModeLabel";
			this.PortModeLabel.Size = new System.Drawing.Size(96, 16);
			this.PortModeLabel.Text = "Ports";
			// 
			// PortMode
			// 
			this.PortMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.PortMode.Items.AddRange(new object[] {"AND", "OR"});
			this.PortMode.Location = new System.Drawing.Point(492, 64);
			this.PortMode.Name = "PortMode";
			this.PortMode.Size = new System.Drawing.Size(140, 21);
			this.PortMode.TabIndex = 17;
			// 
			// ConInitLabel
			// 
			this.ConInitLabel.Location = new System.Drawing.Point(392, 95);
			this.ConInitLabel.Name = "ConInitLabel";
			this.ConInitLabel.Size = new System.Drawing.Size(96, 16);
			this.ConInitLabel.Text = "Connection init.";
			// 
			// ConInit
			// 
			this.ConInit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ConInit.Items.AddRange(new object[] {"Any", "False", "True"});
			this.ConInit.Location = new System.Drawing.Point(492, 92);
			this.ConInit.Name = "ConInit";
			this.ConInit.Size = new System.Drawing.Size(140, 21);
			this.ConInit.TabIndex = 18;
			// 
			// SpeedLabel
			// 
			this.SpeedLabel.Location = new System.Drawing.Point(392, 123);
			this.SpeedLabel.Name = "SpeedLabel";
			this.SpeedLabel.Size = new System.Drawing.Size(96, 16);
			this.SpeedLabel.Text = "Speed, Kb/s";
			// 
			// Speed
			// 
			this.Speed.Location = new System.Drawing.Point(492, 120);
			this.Speed.Maximum = new decimal(int.MaxValue);
			this.Speed.Name = "Speed";
			this.Speed.Size = new System.Drawing.Size(140, 20);
			this.Speed.TabIndex = 19;
			// 
			// TCPUDPFilter
			// 
			this.Controls.Add(this.SrcPortLabel);
			this.Controls.Add(this.SrcPortEqual);
			this.Controls.Add(this.SrcPort);
			this.Controls.Add(this.DstPortLabel);
			this.Controls.Add(this.DstPortEqual);
			this.Controls.Add(this.DstPort);
			this.Controls.Add(this.PortModeLabel);
			this.Controls.Add(this.PortMode);
			this.Controls.Add(this.ConInitLabel);
			this.Controls.Add(this.ConInit);
			this.Controls.Add(this.SpeedLabel);
			this.Controls.Add(this.Speed);
			this.Name = "TCPUDPFilter";
			((System.ComponentModel.ISupportInitialize)(this.SrcPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DstPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.Speed)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		protected override void Save()
		{
			ReadHeader(ref this.tuf.head, ref this.tuf.addr);
			this.tuf.s_port = (int)this.SrcPort.Value;
			// Each list index is cast straight to its enum. For example, picking "<=" at index 3
			// stores (FilterValue)3.
			this.tuf.sp_equal = (FilterValue)this.SrcPortEqual.SelectedIndex;
			this.tuf.d_port = (int)this.DstPort.Value;
			this.tuf.dp_equal = (FilterValue)this.DstPortEqual.SelectedIndex;
			this.tuf.port_mode = (FilterMode)this.PortMode.SelectedIndex;
			this.tuf.tcp_con_init = (FilterFlag)this.ConInit.SelectedIndex;
			this.tuf.speed = (int)this.Speed.Value;
		}
	}
}
