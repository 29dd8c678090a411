/*
 * Shows one filter record as a list-view row. The constructor casts filterdata to the item class
 * that matches ft, takes its byte size and a copy of its header, builds a text description and
 * adds subitems for log, type, name, both actions, direction and adapter index. The active and log
 * setters write through to the wrapped record's header, so edits made in the list reach the data
 * that gets serialized. The row's own text shows "*" for changed and "^" for moved, followed by
 * the active flag.
 */
using System;

namespace IPFilterGUI
{
	internal class FilterListItem : System.Windows.Forms.ListViewItem
	{
		public FilterType ft;
		/// <summary>
		/// Must derive from FilterHeaderClass, because the active and log setters cast it.
		/// </summary>
		public object filterdata;
		/// <summary>
		/// Position the record had; the constructor sets it to -1, and the Moved setter compares
		/// the row's Index with it.
		/// </summary>
		public int filter_index;
		/// <summary>
		/// Record byte length taken from the item's Size; it stays 0 for an unknown type.
		/// </summary>
		public int filter_size;
		public string adapter_name;
		public string desc;

		private bool changed;
		public bool Changed
		{
			get
			{
				return changed;
			}

			set
			{
				changed = value;
				// For example, changed and moved with active true gives "*^True".
				Text = (changed ? "*" : "") + (moved ? "^" : "") + active.ToString();
			}
		}
		
		private bool moved;
		public bool Moved
		{
			get
			{
				return moved;
			}

			set
			{
				moved = value;

				// A row that is back at its original position is not marked moved, so moving it
				// away and back clears the "^".
				if(Index == filter_index)
					moved = false;

				Text = (changed ? "*" : "") + (moved ? "^" : "") + active.ToString();
			}
		}

		private bool act;
		public bool active
		{
			get
			{
				return act;
			}

			// Because head is a struct field of a class, the cast reaches the stored header itself
			// rather than a copy. The row text is not rebuilt here; it changes the next time
			// Changed or Moved is set.
			set
			{
				((FilterHeaderClass)filterdata).head.active = value;
				act = value;
			}
		}

		private bool lg;
		public bool log
		{
			get
			{
				return lg;
			}

			set
			{
				((FilterHeaderClass)filterdata).head.log = value;
				lg = value;
				// SubItems[1] is the log column, the first subitem added after the row's own text.
				SubItems[1].Text = lg.ToString();
			}
		}

		public FilterListItem(FilterType ft, object filterdata)
		{
			this.ft = ft;
			this.filterdata = filterdata;

			filter_index = -1;
			filter_size = 0;

			FilterHeader filter = new FilterHeader();

			switch(ft)
			{
			case FilterType.IP4 :{
					IP4FilterItem f = (IP4FilterItem)filterdata;
					filter_size = f.Size;
					// This is a struct copy, so later edits to the record go through the active
					// and log properties, not through filter.
					filter = f.head;

					desc = f.addr.GetDescription();
					// Protocol 0 is shown as Any, and any compare value other than Equal is shown
					// as " <> ".
					desc += "; Protocol"+((f.prot_equal == FilterValue.Equal) ? " = " : " <> ")+
						((f.prot == 0) ? "Any" : f.prot.ToString());
					break;
				}

			// TCP and UDP share one item class, but the connection-initiation flag and speed limit
			// are described only for TCP.
			case FilterType.TCP :
			case FilterType.UDP :{
					TCPUDPFilterItem f = (TCPUDPFilterItem)filterdata;
					filter_size = f.Size;
					filter = f.head;
					desc = f.addr.GetDescription();
					string equal = null;

					switch(f.sp_equal)
					{
					case FilterValue.Equal :
						equal = " = ";
						break;
					case FilterValue.NotEqual :
						equal = " <> ";
						break;
					case FilterValue.GEqual :
						equal = " >= ";
						break;
					case FilterValue.LEqual :
						equal = " <= ";
						break;
					// Compare values outside the four handled ones are shown as " = ".
					default :
						equal = " = ";
						break;
					}
					// For example, s_port 80 with Equal and And gives "; Source port = 80 AND ",
					// and the destination text follows directly.
					desc += "; Source port"+equal+((f.s_port == 0) ? "Any" : f.s_port.ToString())+((f.port_mode == FilterMode.And) ? " AND " : " OR ");

					switch(f.dp_equal)
					{
					case FilterValue.Equal :
						equal = " = ";
						break;
					case FilterValue.NotEqual :
						equal = " <> ";
						break;
					case FilterValue.GEqual :
						equal = " >= ";
						break;
					case FilterValue.LEqual :
						equal = " <= ";
						break;
					default :
						equal = " = ";
						break;
					}
					desc += "Destination port"+equal+((f.d_port == 0) ? "Any" : f.d_port.ToString());

					if(ft == FilterType.TCP)
					{
						desc += "; Connection initiation = "+f.tcp_con_init.ToString();
						// A speed of 0 is shown as "unlimited".
						desc += "; Speed limit = "+((f.speed == 0) ? "unlimited" : f.speed.ToString()+" Kb/s");
					}

					break;
				}
			case FilterType.ICQUIN :{
					ICQUINFilterItem f = (ICQUINFilterItem)filterdata;
					filter_size = f.Size;
					filter = f.head;
					desc = f.addr.GetDescription();
					desc += "; UIN"+((f.uin_equal == FilterValue.Equal) ? " = " : " <> ")+
						((f.uin == null) ? "Any" : f.uin);
					break;
				}
			case FilterType.ICMP :{
					ICMPFilterItem f = (ICMPFilterItem)filterdata;
					filter_size = f.Size;
					filter = f.head;
					desc = f.addr.GetDescription();

					desc += "; Type" + ((f.type_equal == FilterValue.Equal) ? " = " : " <> ")+
						((f.type == -1) ? " Any" : f.type.ToString())+((f.type_and_code_mode == FilterMode.And) ? " AND " : " OR ");

					desc += "Code" + ((f.code_equal == FilterValue.Equal) ? " = " : " <> ")+
						((f.code == -1) ? " Any" : f.code.ToString());
					break;
				}
			// Content records repeat the TCP/UDP port text, then add the protocol and text-pattern
			// tests; a null pattern shows as Any.
			case FilterType.Content :{
					ASCIITextFilterItem f = (ASCIITextFilterItem)filterdata;
					filter_size = f.Size;
					filter = f.head;
					desc = f.addr.GetDescription();
					string equal = null;

					switch(f.sp_equal)
					{
					case FilterValue.Equal :
						equal = " = ";
						break;
					case FilterValue.NotEqual :
						equal = " <> ";
						break;
					case FilterValue.GEqual :
						equal = " >= ";
						break;
					case FilterValue.LEqual :
						equal = " <= ";
						break;
					default :
						equal = " = ";
						break;
					}
					desc += "; Source port"+equal+((f.s_port == 0) ? "Any" : f.s_port.ToString())+((f.port_mode == FilterMode.And) ? " AND " : " OR ");

					switch(f.dp_equal)
					{
					case FilterValue.Equal :
						equal = " = ";
						break;
					case FilterValue.NotEqual :
						equal = " <> ";
						break;
					case FilterValue.GEqual :
						equal = " >= ";
						break;
					case FilterValue.LEqual :
						equal = " <= ";
						break;
					default :
						equal = " = ";
						break;
					}
					desc += "Destination port"+equal+((f.d_port == 0) ? "Any" : f.d_port.ToString());

					desc += "; Protocol"+((f.prot_equal == FilterValue.Equal) ? " = " : " <> ")+
						((f.prot == 0) ? "Any" : f.prot.ToString());

					desc += "; Text"+((f.ascii_equal == FilterValue.Equal) ? " = " : " <> ")+
						((f.ascii_string == null) ? "Any" : f.ascii_string);
					break;
				}
			// Seven placeholders keep the column count equal to known types, which add seven
			// subitems below. Returning here skips the adapter lookup and leaves Changed unset.
			default :
				act = false;
				lg = false;
				desc = "Unknown";
				SubItems.Add(" - ");
				SubItems.Add(" - ");
				SubItems.Add(" - ");
				SubItems.Add(" - ");
				SubItems.Add(" - ");
				SubItems.Add(" - ");
				SubItems.Add(" - ");
				return;
			}

			// The backing fields are set directly, because the properties would write back to
			// filterdata, and the log setter would touch SubItems[1] before it exists.
			act = filter.active;
			lg = filter.log;
			SubItems.Add(log.ToString());
			SubItems.Add(ft.ToString());
			SubItems.Add((filter.name == null) ? "Noname" : filter.name);
			SubItems.Add(filter.equal_action.ToString());
			SubItems.Add(filter.notequal_action.ToString());
			SubItems.Add(filter.direction.ToString());
			// An index of all ones, the SetDefVal default, means any adapter.
			SubItems.Add((filter.index == unchecked((uint)-1)) ? "Any" : filter.index.ToString());

			if(filter.index == unchecked((uint)-1))
				adapter_name = "Any adapter";
			else if(!MainForm.adapter_info.ContainsKey(filter.index))
			{
				// An index missing from MainForm.adapter_info turns the row red and leaves
				// adapter_name null.
				ForeColor = System.Drawing.Color.Red;
				adapter_name = null;
			}
			else
				adapter_name = (string)MainForm.adapter_info[filter.index];

			// moved is cleared first so that setting Changed builds the row text, for example
			// "*True".
			moved = false;
			Changed = true;
		}
	}
}
