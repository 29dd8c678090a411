namespace IPFilterGUI
{
	internal struct FilterHeader
	{
		public string name;         // 32 bytes
		public FilterType type;     // 1 byte
		public bool active;         // 1 byte
		public FilterAction equal_action;    // 1 byte
		public FilterAction notequal_action; // 1 byte
		public bool log;            // 1 byte
		public FilterDirection direction;    // 1 byte
		public uint index;          // 4 bytes

		/// <summary>
		/// Write order differs from the field order above: type, active, then the 32-byte name
		/// block, then the remaining bytes and the index, 42 bytes in all.
		/// </summary>
		public void ToByteArray(byte[] array, ref int pos)
		{
			array[pos++] = (byte)type;
			array[pos++] = (byte)(active ? 1 : 0);
			
			if(name != null)
			{
				// At most 31 characters, and no more than 31 bytes in the system code page, are
				// kept so a terminating zero always fits inside the 32-byte block.
				int len = name.Length > 31 ? 31 : name.Length;
				while(System.Text.Encoding.Default.GetByteCount(name.Substring(0, len)) > 31)
					len--;
				len = System.Text.Encoding.Default.GetBytes(name, 0, len, array, pos);
				array[pos+len] = 0;
			}
			else
				array[pos] = 0;

			// The name block always advances 32 bytes whatever the name length, so the fields
			// after it stay at fixed offsets.
			pos += 32;
			array[pos++] = (byte)equal_action;
			array[pos++] = (byte)notequal_action;
			array[pos++] = (byte)(log ? 1 : 0);
			array[pos++] = (byte)direction;
			MainForm.UInt32ToArray(array, ref pos, index);
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			type = (FilterType)array[pos++];
			active = (array[pos++] > 0);

			// A zero first byte means no name, which round-trips with the null case in
			// ToByteArray. Otherwise the name ends at its terminating zero.
			if(array[pos] != 0)
				name = System.Text.Encoding.Default.GetString(array, pos, 32).Split('\0')[0];
			else
				name = null;
			pos += 32;

			equal_action = (FilterAction)array[pos++];
			notequal_action = (FilterAction)array[pos++];
			log = (array[pos++] > 0);
			direction = (FilterDirection)array[pos++];
			index = MainForm.ArrayToUInt32(array, ref pos);
		}

		public void SetDefVal(FilterType type)
		{
			name = null;
			this.type = type;
			active = true;
			equal_action = FilterAction.Drop;
			notequal_action = FilterAction.Next;
			log = false;
			direction = FilterDirection.InAndOut;
			// All bits set means "any adapter"; FilterListItem tests for this same value.
			index = unchecked((uint)-1);
		}
	}

	internal class FilterHeaderClass
	{
		public FilterHeader head;

	}
}
