/*
 * Shows a rule's shared header and IPv4 address fields in a fixed dialog and reads them back. A
 * subclass adds its own controls, calls ShowHeader once from its constructor, and overrides Save,
 * which the OK handler runs; Save is expected to call ReadHeader and throw on bad input. Each
 * drop-down's item order doubles as its enum's values, so fields and enums go through plain casts
 * in both directions. The adapter choices come from the static MainForm.adapter_info.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace IPFilterGUI
{
	/// <summary>
	/// The header and address part of the rule dialogs (ICMPFilter, TCPUDPFilter), with OK and
	/// Cancel. The dialogs put their own fields in the right half and write them back in Save.
	/// </summary>
	internal class FilterDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label NameLabel;
		private System.Windows.Forms.TextBox NameBox;
		private System.Windows.Forms.Label EqualActionLabel;
		/// <summary>
		/// Items are Drop, Pass, Next in enum order; ShowHeader and ReadHeader cast FilterAction to
		/// and from SelectedIndex, so reordering the items changes the saved action.
		/// </summary>
		private System.Windows.Forms.ComboBox EqualAction;
		private System.Windows.Forms.Label NotEqualActionLabel;
		private System.Windows.Forms.ComboBox NotEqualAction;
		private System.Windows.Forms.Label DirectionLabel;
		private System.Windows.Forms.ComboBox Direction;
		private System.Windows.Forms.Label AdapterLabel;
		/// <summary>
		/// Item 0 is always "Any adapter" (index uint -1); the rest are adapter names, which
		/// ReadHeader matches back to a key by name.
		/// </summary>
		private System.Windows.Forms.ComboBox Adapter;
		private System.Windows.Forms.CheckBox LogBox;
		private System.Windows.Forms.Label SrcLabel;
		private System.Windows.Forms.ComboBox SrcEqual;
		private System.Windows.Forms.TextBox SrcAddr;
		private System.Windows.Forms.TextBox SrcMask;
		private System.Windows.Forms.Label DstLabel;
		private System.Windows.Forms.ComboBox DstEqual;
		private System.Windows.Forms.TextBox DstAddr;
		private System.Windows.Forms.TextBox DstMask;
		private System.Windows.Forms.Label AddrModeLabel;
		private System.Windows.Forms.ComboBox AddrMode;
		/// <summary>
		/// It has no DialogResult, so the dialog closes only when Save succeeds in ButtonOK_Click;
		/// Cancel closes without calling Save.
		/// </summary>
		private System.Windows.Forms.Button ButtonOK;
		private System.Windows.Forms.Button ButtonCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Constructors
		public FilterDialog()
		{
			InitializeComponent();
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
			this.NameLabel = new System.Windows.Forms.Label();
			this.NameBox = new System.Windows.Forms.TextBox();
			this.EqualActionLabel = new System.Windows.Forms.Label();
			this.EqualAction = new System.Windows.Forms.ComboBox();
			this.NotEqualActionLabel = new System.Windows.Forms.Label();
			this.NotEqualAction = new System.Windows.Forms.ComboBox();
			this.DirectionLabel = new System.Windows.Forms.Label();
			this.Direction = new System.Windows.Forms.ComboBox();
			this.AdapterLabel = new System.Windows.Forms.Label();
			this.Adapter = new System.Windows.Forms.ComboBox();
			this.LogBox = new System.Windows.Forms.CheckBox();
			this.SrcLabel = new System.Windows.Forms.Label();
			this.SrcEqual = new System.Windows.Forms.ComboBox();
			this.SrcAddr = new System.Windows.Forms.TextBox();
			this.SrcMask = new System.Windows.Forms.TextBox();
			this.DstLabel = new System.Windows.Forms.Label();
			this.DstEqual = new System.Windows.Forms.ComboBox();
			this.DstAddr = new System.Windows.Forms.TextBox();
			this.DstMask = new System.Windows.Forms.TextBox();
			this.AddrModeLabel = new System.Windows.Forms.Label();
			this.AddrMode = new System.Windows.Forms.ComboBox();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// NameLabel
			// 
			this.NameLabel.Location = new System.Drawing.Point(8, 11);
			this.NameLabel.Name = "NameLabel";
			this.NameLabel.Size = new System.Drawing.Size(100, 16);
			this.NameLabel.Text = "Name";
			// 
			// NameBox
			// 
			this.NameBox.Location = new System.Drawing.Point(112, 8);
			this.NameBox.MaxLength = 31;
			this.NameBox.Name = "NameBox";
			this.NameBox.Size = new System.Drawing.Size(264, 20);
			this.NameBox.TabIndex = 0;
			// 
			// EqualActionLabel
			// 
			this.EqualActionLabel.Location = new System.Drawing.Point(8, 39);
			this.EqualActionLabel.Name = "EqualActionLabel";
			this.EqualActionLabel.Size = new System.Drawing.Size(100, 16);
			this.EqualActionLabel.Text = "On match";
			// 
			// EqualAction
			// 
			this.EqualAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.EqualAction.Items.AddRange(new object[] {"Drop", "Pass", "Next"});
			this.EqualAction.Location = new System.Drawing.Point(112, 36);
			this.EqualAction.Name = "EqualAction";
			this.EqualAction.Size = new System.Drawing.Size(264, 21);
			this.EqualAction.TabIndex = 1;
			// 
			// NotEqualActionLabel
			// 
			this.NotEqualActionLabel.Location = new System.Drawing.Point(8, 67);
			this.NotEqualActionLabel.Name = "NotEqualActionLabel";
			this.NotEqualActionLabel.Size = new System.Drawing.Size(100, 16);
			this.NotEqualActionLabel.Text = "Otherwise";
			// 
			// NotEqualAction
			// 
			this.NotEqualAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.NotEqualAction.Items.AddRange(new object[] {"Drop", "Pass", "Next"});
			this.NotEqualAction.Location = new System.Drawing.Point(112, 64);
			this.NotEqualAction.Name = "NotEqualAction";
			this.NotEqualAction.Size = new System.Drawing.Size(264, 21);
			this.NotEqualAction.TabIndex = 2;
			// 
			// DirectionLabel
			// 
			this.DirectionLabel.Location = new System.Drawing.Point(8, 95);
			this.DirectionLabel.Name = "DirectionLabel";
			this.DirectionLabel.Size = new System.Drawing.Size(100, 16);
			this.DirectionLabel.Text = "Direction";
			// 
			// Direction
			// 
			this.Direction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Direction.Items.AddRange(new object[] {"In", "Out", "In and out"});
			this.Direction.Location = new System.Drawing.Point(112, 92);
			this.Direction.Name = "Direction";
			this.Direction.Size = new System.Drawing.Size(264, 21);
			this.Direction.TabIndex = 3;
			// 
			// AdapterLabel
			// 
			this.AdapterLabel.Location = new System.Drawing.Point(8, 123);
			this.AdapterLabel.Name = "AdapterLabel";
			this.AdapterLabel.Size = new System.Drawing.Size(100, 16);
			this.AdapterLabel.Text = "Adapter";
			// 
			// Adapter
			// 
			this.Adapter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Adapter.Location = new System.Drawing.Point(112, 120);
			this.Adapter.Name = "Adapter";
			this.Adapter.Size = new System.Drawing.Size(264, 21);
			this.Adapter.TabIndex = 4;
			// 
			// LogBox
			// 
			this.LogBox.Location = new System.Drawing.Point(112, 148);
			this.LogBox.Name = "LogBox";
			this.LogBox.Size = new System.Drawing.Size(264, 20);
			this.LogBox.TabIndex = 5;
			this.LogBox.Text = "Log";
			// 
			// SrcLabel
			// 
			this.SrcLabel.Location = new System.Drawing.Point(8, 179);
			this.SrcLabel.Name = "SrcLabel";
			this.SrcLabel.Size = new System.Drawing.Size(100, 16);
			this.SrcLabel.Text = "Source, mask";
			// 
			// SrcEqual
			// 
			this.SrcEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SrcEqual.Items.AddRange(new object[] {"=", "<>"});
			this.SrcEqual.Location = new System.Drawing.Point(112, 176);
			this.SrcEqual.Name = "SrcEqual";
			this.SrcEqual.Size = new System.Drawing.Size(48, 21);
			this.SrcEqual.TabIndex = 6;
			// 
			// SrcAddr
			// 
			this.SrcAddr.Location = new System.Drawing.Point(164, 176);
			this.SrcAddr.Name = "SrcAddr";
			this.SrcAddr.Size = new System.Drawing.Size(104, 20);
			this.SrcAddr.TabIndex = 7;
			// 
			// SrcMask
			// 
			this.SrcMask.Location = new System.Drawing.Point(272, 176);
			this.SrcMask.Name = "SrcMask";
			this.SrcMask.Size = new System.Drawing.Size(104, 20);
			this.SrcMask.TabIndex = 8;
			// 
			// DstLabel
			// 
			this.DstLabel.Location = new System.Drawing.Point(8, 207);
			this.DstLabel.Name = "DstLabel";
			this.DstLabel.Size = new System.Drawing.Size(100, 16);
			this.DstLabel.Text = "Destination, mask";
			// 
			// DstEqual
			// 
			this.DstEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DstEqual.Items.AddRange(new object[] {"=", "<>"});
			this.DstEqual.Location = new System.Drawing.Point(112, 204);
			this.DstEqual.Name = "DstEqual";
			this.DstEqual.Size = new System.Drawing.Size(48, 21);
			this.DstEqual.TabIndex = 9;
			// 
			// DstAddr
			// 
			this.DstAddr.Location = new System.Drawing.Point(164, 204);
			this.DstAddr.Name = "DstAddr";
			this.DstAddr.Size = new System.Drawing.Size(104, 20);
			this.DstAddr.TabIndex = 10;
			// 
			// DstMask
			// 
			this.DstMask.Location = new System.Drawing.Point(272, 204);
			this.DstMask.Name = "DstMask";
			this.DstMask.Size = new System.Drawing.Size(104, 20);
			this.DstMask.TabIndex = 11;
			// 
			// AddrModeLabel
			// 
			this.AddrModeLabel.Location = new System.Drawing.Point(8, 235);
			this.AddrModeLabel.Name = "AddrModeLabel";
			this.AddrModeLabel.Size = new System.Drawing.Size(100, 16);
			this.AddrModeLabel.Text = "Addresses";
			// 
			// AddrMode
			// 
			this.AddrMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.AddrMode.Items.AddRange(new object[] {"AND", "OR"});
			this.AddrMode.Location = new System.Drawing.Point(112, 232);
			this.AddrMode.Name = "AddrMode";
			this.AddrMode.Size = new System.Drawing.Size(264, 21);
			this.AddrMode.TabIndex = 12;
			// 
			// ButtonOK
			// 
			this.ButtonOK.Location = new System.Drawing.Point(464, 268);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.Size = new System.Drawing.Size(80, 24);
			this.ButtonOK.TabIndex = 30;
			this.ButtonOK.Text = "OK";
			this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonCancel.Location = new System.Drawing.Point(552, 268);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new System.Drawing.Size(80, 24);
			this.ButtonCancel.TabIndex = 31;
			this.ButtonCancel.Text = "Cancel";
			// 
			// FilterDialog
			// 
			this.AcceptButton = this.ButtonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.ButtonCancel;
			this.ClientSize = new System.Drawing.Size(640, 300);
			this.Controls.Add(this.NameLabel);
			this.Controls.Add(this.NameBox);
			this.Controls.Add(this.EqualActionLabel);
			this.Controls.Add(this.EqualAction);
			this.Controls.Add(this.NotEqualActionLabel);
			this.Controls.Add(this.NotEqualAction);
			this.Controls.Add(this.DirectionLabel);
			this.Controls.Add(this.Direction);
			this.Controls.Add(this.AdapterLabel);
			this.Controls.Add(this.Adapter);
			this.Controls.Add(this.LogBox);
			this.Controls.Add(this.SrcLabel);
			this.Controls.Add(this.SrcEqual);
			this.Controls.Add(this.SrcAddr);
			this.Controls.Add(this.SrcMask);
			this.Controls.Add(this.DstLabel);
			this.Controls.Add(this.DstEqual);
			this.Controls.Add(this.DstAddr);
			this.Controls.Add(this.DstMask);
			this.Controls.Add(this.AddrModeLabel);
			this.Controls.Add(this.AddrMode);
			this.Controls.Add(this.ButtonOK);
			this.Controls.Add(this.ButtonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FilterDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);

		}
		#endregion

		internal void ShowHeader(FilterHeader head, IP4Address addr)
		{
			this.NameBox.Text = head.name;
			// The SelectedIndex setter throws for an enum value past the item count, so these
			// enums must start at 0 and follow the item order.
			this.EqualAction.SelectedIndex = (int)head.equal_action;
			this.NotEqualAction.SelectedIndex = (int)head.notequal_action;
			this.Direction.SelectedIndex = (int)head.direction;
			this.LogBox.Checked = head.log;

			// Items are appended, not replaced, so ShowHeader must run only once per dialog.
			this.Adapter.Items.Add("Any adapter");
			foreach(string name in MainForm.adapter_info.Values)
				this.Adapter.Items.Add(name);
			// An index that adapter_info lacks selects nothing and is kept.
			if(head.index == unchecked((uint)-1))
				this.Adapter.SelectedIndex = 0;
			else
				this.Adapter.SelectedItem = MainForm.adapter_info[head.index];

			this.SrcEqual.SelectedIndex = (int)addr.s_equal;
			this.SrcAddr.Text = addr.s_addr;
			this.SrcMask.Text = addr.s_mask;
			this.DstEqual.SelectedIndex = (int)addr.d_equal;
			this.DstAddr.Text = addr.d_addr;
			this.DstMask.Text = addr.d_mask;
			this.AddrMode.SelectedIndex = (int)addr.addr_mode;
		}

		/// <summary>
		/// Writes the edited values into head and addr; throws, leaving both as they were, when
		/// an address is refused.
		/// </summary>
		internal void ReadHeader(ref FilterHeader head, ref IP4Address addr)
		{
			IP4Address a = addr;

			// Set before the addresses, so that an empty one resets them as IP4Address does.
			a.s_equal = (FilterValue)this.SrcEqual.SelectedIndex;
			a.d_equal = (FilterValue)this.DstEqual.SelectedIndex;
			a.addr_mode = (FilterMode)this.AddrMode.SelectedIndex;
			a.SetSource(this.SrcAddr.Text, this.SrcMask.Text);
			a.SetDestination(this.DstAddr.Text, this.DstMask.Text);
			// head is written only after both addresses are set, so a refused address leaves head
			// untouched.
			addr = a;

			head.name = (this.NameBox.Text.Length == 0) ? null : this.NameBox.Text;
			head.equal_action = (FilterAction)this.EqualAction.SelectedIndex;
			head.notequal_action = (FilterAction)this.NotEqualAction.SelectedIndex;
			head.direction = (FilterDirection)this.Direction.SelectedIndex;
			head.log = this.LogBox.Checked;

			if(this.Adapter.SelectedIndex == 0)
				head.index = unchecked((uint)-1);
			// Matching is by name; if two adapters share a name, the key enumerated last wins.
			foreach(DictionaryEntry entry in MainForm.adapter_info)
			{
				if(entry.Value.Equals(this.Adapter.SelectedItem))
					head.index = (uint)entry.Key;
			}
		}

		/// <summary>
		/// Writes the dialog's values back into its rule; throws when one is refused.
		/// </summary>
		protected virtual void Save()
		{
		}

		private void ButtonOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				Save();
				// Setting DialogResult on a modal form closes it; when Save throws, this line is
				// skipped and the dialog stays open for correction.
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
