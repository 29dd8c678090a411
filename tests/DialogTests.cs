/*
 * Drives the rule dialogs as a user would. Each test shows a dialog non-modally, sets its controls
 * found by name, clicks a button and then checks the rule item the dialog was given. The first two
 * tests check that OK copies every edited field into the item, header and address fields included.
 * The third checks that a rejected address leaves both the dialog and the item as they were.
 * Ui.WhenOpen is armed before any click that opens a modal box, so the test thread is not stuck in
 * that box's loop.
 */
using System.Windows.Forms;
using Xunit;

namespace IPFilterGUI.Tests
{
	public class DialogTests
	{
		[Fact]
		public void TCPUDPFilterWritesEditedValuesBackOnOK()
		{
			TCPUDPFilterItem item = new TCPUDPFilterItem(FilterType.TCP);
			using (TCPUDPFilter dialog = new TCPUDPFilter(item, false))
			{
				dialog.Show();
				// NameBox, EqualAction, LogBox and the address boxes are not among TCPUDPFilter's
				// own controls; Save reads them back through ReadHeader.
				Ui.Find<TextBox>(dialog, "NameBox").Text = "web";
				Ui.Find<ComboBox>(dialog, "EqualAction").SelectedIndex = (int)FilterAction.Pass;
				Ui.Find<CheckBox>(dialog, "LogBox").Checked = true;
				Ui.Find<TextBox>(dialog, "SrcAddr").Text = "10.0.0.0";
				Ui.Find<TextBox>(dialog, "SrcMask").Text = "255.0.0.0";
				Ui.Find<TextBox>(dialog, "DstAddr").Text = "192.0.2.1";
				// DstMask is filled so that the destination address is accepted; the third test
				// shows that an address without a mask is refused.
				Ui.Find<TextBox>(dialog, "DstMask").Text = "255.255.255.255";
				Ui.Find<ComboBox>(dialog, "AddrMode").SelectedIndex = (int)FilterMode.Or;
				Ui.Find<NumericUpDown>(dialog, "DstPort").Value = 443;
				Ui.Find<ComboBox>(dialog, "DstPortEqual").SelectedIndex = (int)FilterValue.LEqual;
				Ui.Find<ComboBox>(dialog, "ConInit").SelectedIndex = (int)FilterFlag.True;
				Ui.Find<NumericUpDown>(dialog, "Speed").Value = 64;
				Ui.Click(dialog, "ButtonOK");

				Assert.Equal(DialogResult.OK, dialog.DialogResult);
				Assert.Equal("web", item.head.name);
				Assert.Equal(FilterAction.Pass, item.head.equal_action);
				Assert.True(item.head.log);
				Assert.Equal("10.0.0.0", item.addr.s_addr);
				Assert.Equal("255.0.0.0", item.addr.s_mask);
				Assert.Equal("192.0.2.1", item.addr.d_addr);
				Assert.Equal(FilterMode.Or, item.addr.addr_mode);
				Assert.Equal(443, item.d_port);
				Assert.Equal(FilterValue.LEqual, item.dp_equal);
				Assert.Equal(FilterFlag.True, item.tcp_con_init);
				Assert.Equal(64, item.speed);
			}
		}

		[Fact]
		public void ICMPFilterWritesEditedValuesBackOnOK()
		{
			ICMPFilterItem item = new ICMPFilterItem();
			// This sets type 3 and leaves code at its default, which the blank CodeBox below shows
			// to be Any.
			item.type = 3;
			using (ICMPFilter dialog = new ICMPFilter(item))
			{
				dialog.Show();
				// Any (-1) shows blank.
				Assert.Equal("3", Ui.Find<TextBox>(dialog, "TypeBox").Text);
				Assert.Equal("", Ui.Find<TextBox>(dialog, "CodeBox").Text);
				// Clearing TypeBox turns type back into Any, which is stored as -1, as the
				// assertion on item.type shows.
				Ui.Find<TextBox>(dialog, "TypeBox").Text = "";
				Ui.Find<TextBox>(dialog, "CodeBox").Text = "1";
				Ui.Find<ComboBox>(dialog, "CodeEqual").SelectedIndex = (int)FilterValue.NotEqual;
				Ui.Find<ComboBox>(dialog, "TypeAndCodeMode").SelectedIndex = (int)FilterMode.Or;
				Ui.Find<ComboBox>(dialog, "Direction").SelectedIndex = (int)FilterDirection.In;
				Ui.Click(dialog, "ButtonOK");

				Assert.Equal(DialogResult.OK, dialog.DialogResult);
				Assert.Equal(-1, item.type);
				Assert.Equal(1, item.code);
				Assert.Equal(FilterValue.NotEqual, item.code_equal);
				Assert.Equal(FilterMode.Or, item.type_and_code_mode);
				Assert.Equal(FilterDirection.In, item.head.direction);
			}
		}

		[Fact]
		public void AnAddressWithoutAMaskKeepsTheDialogOpenAndTheRuleAsItWas()
		{
			TCPUDPFilterItem item = new TCPUDPFilterItem(FilterType.UDP);
			using (TCPUDPFilter dialog = new TCPUDPFilter(item, true))
			{
				dialog.Show();
				Ui.Find<TextBox>(dialog, "NameBox").Text = "dns";
				Ui.Find<NumericUpDown>(dialog, "SrcPort").Value = 53;
				Ui.Find<TextBox>(dialog, "DstAddr").Text = "10.0.0.1";
				string caption = null;
				// This is registered before the click because the error box is modal. The timer
				// records the box's caption and closes it from inside that box's loop.
				Ui.WhenOpen(form => form != dialog, form => { caption = form.Text; form.Close(); });
				Ui.Click(dialog, "ButtonOK");

				Assert.Equal("Error", caption);
				Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
				Assert.True(dialog.Visible);
				// Nothing was copied back: the name and port set before OK are absent from item,
				// so the address check runs before any field is written.
				Assert.Null(item.head.name);
				Assert.Equal(0, item.s_port);
				Assert.Null(item.addr.d_addr);
			}
		}
	}
}
