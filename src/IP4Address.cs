/*
 * Holds source and destination address/mask pairs with their compare values and the And/Or mode
 * that joins them; a null IPAddress means any address. SetSource and SetDestination parse text,
 * and ToByteArray and FromByteArray move a 19-byte block: source address, source mask, s_equal,
 * destination address, destination mask, d_equal, addr_mode. A null address is written as four
 * zero bytes, and four zero bytes read back as null, so "any" round-trips. Each filter item embeds
 * this struct by value.
 */
using System;
using System.Net;

namespace IPFilterGUI
{
	internal struct IP4Address
	{
		private IPAddress _s_addr;
		private IPAddress _s_mask;
		public FilterValue s_equal;

		private IPAddress _d_addr;
		private IPAddress _d_mask;
		public FilterValue d_equal;

		public FilterMode addr_mode;

		public string s_addr
		{
			get
			{
				if(_s_addr == null)
					return null;

				return _s_addr.ToString();
			}
		}

		public string s_mask
		{
			get
			{
				if(_s_mask == null)
					return null;

				return _s_mask.ToString();
			}
		}

		public string d_addr
		{
			get
			{
				if(_d_addr == null)
					return null;

				return _d_addr.ToString();
			}
		}

		public string d_mask
		{
			get
			{
				if(_d_mask == null)
					return null;

				return _d_mask.ToString();
			}
		}

		public void SetSource(string s_addr, string s_mask)
		{
			// An empty address clears the pair and resets s_equal, and it also resets addr_mode,
			// which the destination pair shares.
			if(s_addr == null || s_addr.Length == 0)
			{
				_s_addr = null;
				_s_mask = null;
				s_equal = FilterValue.Equal;
				addr_mode = FilterMode.And;
				return;
			}

			// An address without a mask throws. IPAddress.Parse also throws on text it cannot
			// parse.
			if(s_mask == null || s_mask.Length == 0)
				throw new Exception("Invalid source address mask");

			_s_addr = IPAddress.Parse(s_addr);
			_s_mask = IPAddress.Parse(s_mask);
		}

		public void SetDestination(string d_addr, string d_mask)
		{
			if(d_addr == null || d_addr.Length == 0)
			{
				_d_addr = null;
				_d_mask = null;
				d_equal = FilterValue.Equal;
				addr_mode = FilterMode.And;
				return;
			}

			if(d_mask == null || d_mask.Length == 0)
				throw new Exception("Invalid destination address mask");

			_d_addr = IPAddress.Parse(d_addr);
			_d_mask = IPAddress.Parse(d_mask);
		}

		private void SetAddr(IPAddress addr, byte[] array, ref int pos)
		{
			if(addr != null)
			{
				// For IPv4, GetAddressBytes returns four bytes in network order, which are copied
				// as they are.
				byte[] cur_addr = addr.GetAddressBytes();
				array[pos++] = cur_addr[0];
				array[pos++] = cur_addr[1];
				array[pos++] = cur_addr[2];
				array[pos++] = cur_addr[3];
			}
			else
			{
				array[pos++] = 0;
				array[pos++] = 0;
				array[pos++] = 0;
				array[pos++] = 0;
			}
		}

		private IPAddress GetAddr(byte[] array, ref int pos)
		{
			byte b1 = array[pos++];
			byte b2 = array[pos++];
			byte b3 = array[pos++];
			byte b4 = array[pos++];

			if(b1+b2+b3+b4 == 0)
			{
				// field is not initilised
				return null;
			}

			return IPAddress.Parse(String.Format("{0}.{1}.{2}.{3}", b1, b2, b3, b4));
		}

		public void ToByteArray(byte[] array, ref int pos)
		{
			SetAddr(_s_addr, array, ref pos);
			SetAddr(_s_mask, array, ref pos);
			array[pos++] = (byte)s_equal;
			SetAddr(_d_addr, array, ref pos);
			SetAddr(_d_mask, array, ref pos);
			array[pos++] = (byte)d_equal;
			array[pos++] = (byte)addr_mode;
		}

		public void FromByteArray(byte[] array, ref int pos)
		{
			_s_addr = GetAddr(array, ref pos);
			_s_mask = GetAddr(array, ref pos);
			s_equal = (FilterValue)array[pos++];
			_d_addr = GetAddr(array, ref pos);
			_d_mask= GetAddr(array, ref pos);
			d_equal = (FilterValue)array[pos++];
			addr_mode = (FilterMode)array[pos++];
		}

		public string GetDescription()
		{
			string s = "Source address" + ((s_equal == FilterValue.Equal) ? " = " : " <> ") +
					((_s_addr == null) ? "Any" : _s_addr.ToString()) +
					((_s_mask != null) ? " (Mask " + _s_mask.ToString() + ")" : "") +
					((addr_mode == FilterMode.And) ? " AND " : " OR ");

			s +=	"Destination address" + ((d_equal == FilterValue.Equal) ? " = " : " <> ") +
					((_d_addr == null) ? "Any" : _d_addr.ToString()) +
					((_d_mask != null) ? " (Mask " + _d_mask.ToString() + ")" : "");

			return s;
		}

		/// <summary>
		/// Null addresses with Equal and And describe a filter that matches any source and any
		/// destination.
		/// </summary>
		public void SetDefVal()
		{
			_s_addr = null;
			_s_mask = null;
			s_equal = FilterValue.Equal;

			_d_addr = null;
			_d_mask = null;
			d_equal = FilterValue.Equal;

			addr_mode = FilterMode.And;
		}
	}
}
