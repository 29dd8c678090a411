/*
 * Edits an ICMP rule: the base dialog shows the header and addresses, and this class adds the
 * type, the code and their combine mode on the right. The constructor fills every field from the
 * item, and Save, run by the OK button, writes back into icmpf only after every field has been
 * read.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace IPFilterGUI
{
	/// <summary>
	/// Edits an ICMP rule; on OK icmpf holds the edited values.
	/// </summary>
	internal class ICMPFilter : FilterDialog
	{
		private System.Windows.Forms.Label TypeLabel;
		private System.Windows.Forms.ComboBox TypeEqual;
		private System.Windows.Forms.TextBox TypeBox;
		private System.Windows.Forms.Label CodeLabel;
		private System.Windows.Forms.ComboBox CodeEqual;
		private System.Windows.Forms.TextBox CodeBox;
		private System.Windows.Forms.Label ModeLabel;
		private System.Windows.Forms.ComboBox TypeAndCodeMode;

		public ICMPFilterItem icmpf;

		#region Constructors
		public ICMPFilter(ICMPFilterItem icmpf)
		{
			// The base constructor has already built the shared controls, and this call adds the
			// ICMP ones beside them.
			InitializeComponent();
			this.icmpf = icmpf;

			ShowHeader(icmpf.head, icmpf.addr);
			// -1, any type or code, shows blank.
			this.TypeBox.Text = (icmpf.type == -1) ? "" : icmpf.type.ToString();
			this.TypeEqual.SelectedIndex = (int)icmpf.type_equal;
			this.CodeBox.Text = (icmpf.code == -1) ? "" : icmpf.code.ToString();
			this.CodeEqual.SelectedIndex = (int)icmpf.code_equal;
			this.TypeAndCodeMode.SelectedIndex = (int)icmpf.type_and_code_mode;
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.TypeLabel = new System.Windows.Forms.Label();
			this.TypeEqual = new System.Windows.Forms.ComboBox();
			this.TypeBox = new System.Windows.Forms.TextBox();
			this.CodeLabel = new System.Windows.Forms.Label();
			this.CodeEqual = new System.Windows.Forms.ComboBox();
			this.CodeBox = new System.Windows.Forms.TextBox();
			this.ModeLabel = new System.Windows.Forms.Label();
			this.TypeAndCodeMode = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// TypeLabel
			// 
			this.TypeLabel.Location = new System.Drawing.Point(392, 11);
			this.TypeLabel.Name = "TypeLabel";
			this.TypeLabel.Size = new System.Drawing.Size(96, 16);
			this.TypeLabel.Text = "Type";
			// 
			// TypeEqual
			// 
			this.TypeEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TypeEqual.Items.AddRange(new object[] {"=", "<>"});
			this.TypeEqual.Location = new System.Drawing.Point(492, 8);
			this.TypeEqual.Name = "TypeEqual";
			this.TypeEqual.Size = new System.Drawing.Size(48, 21);
			this.TypeEqual.TabIndex = 13;
			// 
			// TypeBox
			// 
			this.TypeBox.Location = new System.Drawing.Point(544, 8);
			this.TypeBox.Name = "TypeBox";
			this.TypeBox.Size = new System.Drawing.Size(88, 20);
			this.TypeBox.TabIndex = 14;
			// 
			// CodeLabel
			// 
			this.CodeLabel.Location = new System.Drawing.Point(392, 39);
			this.CodeLabel.Name = "CodeLabel";
			this.CodeLabel.Size = new System.Drawing.Size(96, 16);
			this.CodeLabel.Text = "Code";
			// 
			// CodeEqual
			// 
			this.CodeEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CodeEqual.Items.AddRange(new object[] {"=", "<>"});
			this.CodeEqual.Location = new System.Drawing.Point(492, 36);
			this.CodeEqual.Name = "CodeEqual";
			this.CodeEqual.Size = new System.Drawing.Size(48, 21);
			this.CodeEqual.TabIndex = 15;
			// 
			// CodeBox
			// 
			this.CodeBox.Location = new System.Drawing.Point(544, 36);
			this.CodeBox.Name = "CodeBox";
			this.CodeBox.Size = new System.Drawing.Size(88, 20);
			this.CodeBox.TabIndex = 16;
			// 
			// ModeLabel
			// 
			this.ModeLabel.Location = new System.Drawing.Point(392, 67);
			this.ModeLabel.Name = "ModeLabel";
			this.ModeLabel.Size = new System.Drawing.Size(96, 16);
			this.ModeLabel.Text = "Type and code";
			// 
			// TypeAndCodeMode
			// 
			this.TypeAndCodeMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TypeAndCodeMode.Items.AddRange(new object[] {"AND", "OR"});
			this.TypeAndCodeMode.Location = new System.Drawing.Point(492, 64);
			this.TypeAndCodeMode.Name = "TypeAndCodeMode";
			this.TypeAndCodeMode.Size = new System.Drawing.Size(140, 21);
			this.TypeAndCodeMode.TabIndex = 17;
			// 
			// ICMPFilter
			// 
			this.Controls.Add(this.TypeLabel);
			this.Controls.Add(this.TypeEqual);
			this.Controls.Add(this.TypeBox);
			this.Controls.Add(this.CodeLabel);
			this.Controls.Add(this.CodeEqual);
			this.Controls.Add(this.CodeBox);
			this.Controls.Add(this.ModeLabel);
			this.Controls.Add(this.TypeAndCodeMode);
			this.Name = "ICMPFilter";
			this.Text = "ICMP rule";
			this.ResumeLayout(false);

		}
		#endregion

		protected override void Save()
		{
			// Blank means any (-1); the item's own fields are set only once all are read.
			int type = (this.TypeBox.Text.Length == 0) ? -1 : int.Parse(this.TypeBox.Text);
			int code = (this.CodeBox.Text.Length == 0) ? -1 : int.Parse(this.CodeBox.Text);

			// ReadHeader runs after both parses, so a bad number (int.Parse throws) leaves the
			// whole item unchanged; the type and code fields follow only once ReadHeader has
			// accepted the addresses.
			ReadHeader(ref this.icmpf.head, ref this.icmpf.addr);
			this.icmpf.type = type;
			this.icmpf.type_equal = (FilterValue)this.TypeEqual.SelectedIndex;
			this.icmpf.code = code;
			this.icmpf.code_equal = (FilterValue)this.CodeEqual.SelectedIndex;
			this.icmpf.type_and_code_mode = (FilterMode)this.TypeAndCodeMode.SelectedIndex;
		}
	}
}
