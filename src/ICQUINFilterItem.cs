/*
 * Holds a UIN filter record: header, address block, a 16-byte zero-terminated ASCII UIN, its
 * compare value and a raw direction byte, 79 bytes in all. Writing and reading use the same order.
 */
namespace IPFilterGUI
{
	internal class ICQUINFilterItem : FilterHeaderClass
	{
		public int Size = 79;
		
		public IP4Address addr;

		public string uin = string.Empty;
		public FilterValue uin_equal = FilterValue.Equal;
		public byte direction;

		public ICQUINFilterItem()
		{
			head.SetDefVal(FilterType.ICQUIN);
			addr.SetDefVal();
		}

		public void ToByteArray(byte[] array,ref int pos)
		{
			head.ToByteArray(array, ref pos);
			addr.ToByteArray(array, ref pos);

			if(uin != null)
			{
				// At most 15 characters are kept so the terminating zero fits in the 16-byte
				// field; for example, a 9-digit UIN writes 9 bytes and then a 0 at pos+9.
				int len = uin.Length > 15 ? 15 : uin.Length;
				System.Text.Encoding.ASCII.GetBytes(uin, 0, len, array, pos);
				array[pos+len] = 0;
			}
			else
				array[pos] = 0;
			
			// The cursor moves past the whole field whatever the UIN's length.
			pos += 16;
			array[pos++] = (byte)uin_equal;
			array[pos++] = direction;
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			head.FromByteArray(array, ref pos);
			addr.FromByteArray(array, ref pos);

			// A zero first byte means no UIN (shown as "Any"). Otherwise the UIN ends at its
			// terminating zero.
			if(array[pos] != 0)
				uin = System.Text.Encoding.ASCII.GetString(array, pos, 16).Split('\0')[0];
			else
				uin = null;

			pos += 16;
			uin_equal = (FilterValue)array[pos++];
			direction = array[pos++];
		}
	}
}
