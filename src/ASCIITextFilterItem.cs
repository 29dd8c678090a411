/*
 * Holds a content filter: a header, an address block, source and destination port tests, a
 * protocol test and a text pattern. ToByteArray and FromByteArray walk the fields in the same
 * order and advance the shared pos cursor, so a record written at an offset reads back from that
 * offset. The pattern sits in a 128-byte block that ends with a 255, 0 marker.
 */
namespace IPFilterGUI
{
	internal class ASCIITextFilterItem : FilterHeaderClass
	{
		/// <summary>
		/// Byte length of one record, which FilterListItem copies into filter_size: 42 header + 19
		/// address + 7 ports + 2 protocol + 128 pattern + 1 compare byte = 199.
		/// </summary>
		public int Size = 199;

		public IP4Address addr;

		public int s_port = 0;
		public FilterValue sp_equal = FilterValue.Equal;
		public int d_port = 0;
		public FilterValue dp_equal = FilterValue.Equal;
		public FilterMode port_mode = FilterMode.And;
		public int prot = 0;
		public FilterValue prot_equal = FilterValue.Equal;
		public byte[] ascii = new byte[128];
		public string ascii_string = null;
		public FilterValue ascii_equal = FilterValue.Equal;

		public ASCIITextFilterItem()
		{
			head.SetDefVal(FilterType.Content);
			addr.SetDefVal();
			// An empty pattern is just the 255, 0 marker at the start of the block.
			ascii[0]= 255;
			ascii[1]= 0;
		}

		public void ToByteArray(byte[] array, ref int pos)
		{
			head.ToByteArray(array, ref pos);
			addr.ToByteArray(array, ref pos);
			MainForm.Int16ToArray(array, ref pos, s_port);
			array[pos++] = (byte)sp_equal;
			MainForm.Int16ToArray(array, ref pos, d_port);
			array[pos++] = (byte)dp_equal;
			array[pos++] = (byte)port_mode;
			array[pos++] = (byte)prot;
			array[pos++] = (byte)prot_equal;
			if(ascii_string != null)
			{
				// Only the first 126 bytes of ascii are copied, and the marker is forced into the
				// last two slots so a reader always finds a terminator inside the block.
				System.Array.Copy(ascii, 0, array, pos, 126);
				array[pos+126] = 255;
				array[pos+127] = 0;
			}
			else
			{
				// With no pattern string, only the start marker is written; the other 126 bytes
				// keep whatever the buffer held.
				array[pos] = 255;
				array[pos+1] = 0;
			}
			pos += 128;
			array[pos++] = (byte)ascii_equal;
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			head.FromByteArray(array, ref pos);
			addr.FromByteArray(array, ref pos);
			s_port = MainForm.ArrayToInt16(array, ref pos);
			sp_equal = (FilterValue)array[pos++];
			d_port = MainForm.ArrayToInt16(array, ref pos);
			dp_equal = (FilterValue)array[pos++];
			port_mode = (FilterMode)array[pos++];
			prot = array[pos++];
			prot_equal = (FilterValue)array[pos++];
			System.Array.Copy(array, pos, ascii, 0, 128);
			// Forcing the marker at 126 and 127 keeps the scan below inside the block even if the
			// stored bytes carry no marker.
			ascii[126] = 255;
			ascii[127] = 0;
			// The pattern text is rebuilt from the bytes before the first 255, 0 marker; an empty
			// pattern gives null.
			int end = 0;
			while(ascii[end] != 255 || ascii[end+1] != 0)
				end++;
			ascii_string = (end == 0) ? null : System.Text.Encoding.Default.GetString(ascii, 0, end);
			pos += 128;
			ascii_equal = (FilterValue)array[pos++];
		}
	}
}
