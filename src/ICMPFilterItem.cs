/*
 * Holds an ICMP filter record (header, address block, and type and code tests joined by a mode)
 * and writes and reads it in the same field order. Its 66 bytes are 42 header + 19 address + 5.
 */
namespace IPFilterGUI
{
	internal class ICMPFilterItem : FilterHeaderClass
	{
		public int Size = 66;

		public IP4Address addr;

		/// <summary>
		/// -1 means any type. It is written as (byte)-1, which is 255, and FromByteArray turns 255
		/// back into -1; code works the same way.
		/// </summary>
		public int type = -1;
		public FilterValue type_equal = FilterValue.Equal;

		public int code = -1;
		public FilterValue code_equal = FilterValue.Equal;
		public FilterMode type_and_code_mode = FilterMode.And;

		public ICMPFilterItem()
		{
			head.SetDefVal(FilterType.ICMP);
			addr.SetDefVal();
		}

		public void ToByteArray(byte[] array, ref int pos)
		{
			head.ToByteArray(array, ref pos);
			addr.ToByteArray(array, ref pos);
			array[pos++] = (byte)type;
			array[pos++] = (byte)type_equal;
			array[pos++] = (byte)code;
			array[pos++] = (byte)code_equal;
			array[pos++] = (byte)type_and_code_mode;
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			head.FromByteArray(array, ref pos);
			addr.FromByteArray(array, ref pos);
			type = array[pos++];
			type_equal = (FilterValue)array[pos++];
			code = array[pos++];
			code_equal = (FilterValue)array[pos++];
			type_and_code_mode = (FilterMode)array[pos++];

			// A byte read is in 0..255, so only 255 meets this test.
			if(type >= 255)
				type = -1;

			if(code >= 255)
				code = -1;
		}
	}
}
