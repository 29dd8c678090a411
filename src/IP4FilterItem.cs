/*
 * Holds an IP-level filter record: header, address block, and a protocol number with its compare
 * value, 63 bytes in all (42 + 19 + 2).
 */
namespace IPFilterGUI
{
	internal class IP4FilterItem : FilterHeaderClass
	{
		public int Size = 63;
		
		public IP4Address addr;

		public int prot = 0;
		public FilterValue prot_equal = FilterValue.Equal;

		public IP4FilterItem()
		{
			head.SetDefVal(FilterType.IP4);
			addr.SetDefVal();
		}

		public void ToByteArray(byte[] array, ref int pos)
		{
			head.ToByteArray(array, ref pos);
			addr.ToByteArray(array, ref pos);
			// Protocol 0 means any, which FilterListItem shows as Any. The cast keeps only the low
			// byte.
			array[pos++] = (byte)prot;
			array[pos++] = (byte)prot_equal;
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			head.FromByteArray(array, ref pos);
			addr.FromByteArray(array, ref pos);
			prot = array[pos++];
			prot_equal = (FilterValue)array[pos++];
		}
	}
}
