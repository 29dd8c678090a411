/*
 * Holds a TCP or UDP filter record. A speed above 0 makes ToByteArray write it as a Speed record
 * with a 4-byte limit and 20 more bytes. FromByteArray recognises a Speed header and turns it back
 * into TCP with its speed set.
 */
namespace IPFilterGUI
{
	internal class TCPUDPFilterItem : FilterHeaderClass
	{
		public int s_port = 0;
		public FilterValue sp_equal = FilterValue.Equal;
		public int d_port = 0;
		public FilterValue dp_equal = FilterValue.Equal;
		public FilterMode port_mode = FilterMode.And;
		public FilterFlag tcp_con_init = FilterFlag.Any;
		public int speed = 0;

		/// <summary>
		/// 69 is 42 header + 19 address + 7 ports + 1 connection flag; 93 adds 4 bytes for speed
		/// and the 20 skipped bytes.
		/// </summary>
		public int Size
		{
			get
			{
				if(speed == 0)
					return 69;
				else
					return 93;
			}
		}

		public IP4Address addr;

		public TCPUDPFilterItem(FilterType ft)
		{
			head.SetDefVal(ft);
			addr.SetDefVal();
		}

		public void ToByteArray(byte[] array, ref int pos)
		{
			// The header type is switched to Speed only for writing, and the in-memory type is
			// then set to TCP.
			if(speed > 0)
				head.type = FilterType.Speed;

			head.ToByteArray(array, ref pos);

			if(speed > 0)
				head.type = FilterType.TCP;

			addr.ToByteArray(array, ref pos);
			MainForm.Int16ToArray(array, ref pos, s_port);
			array[pos++] = (byte)sp_equal;
			MainForm.Int16ToArray(array, ref pos, d_port);
			array[pos++] = (byte)dp_equal;
			array[pos++] = (byte)port_mode;
			array[pos++] = (byte)tcp_con_init;
			if(speed > 0)
			{
				MainForm.Int32ToArray(array, ref pos, speed);
				// The 20 bytes are skipped, not written, so they keep whatever the buffer held.
				pos += 20;
			}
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
			tcp_con_init = (FilterFlag)array[pos++];

			// A Speed header is stored in memory as TCP, so speed is read only for such records
			// and otherwise stays as it was.
			if(head.type == FilterType.Speed)
			{
				head.type = FilterType.TCP;
				speed = MainForm.ArrayToInt32(array, ref pos);
				pos += 20;
			}
		}
	}
}
