/*
 * Builds a conference participant list in a dialog: selected entries move from the available list
 * to the participants list, and numbers typed into the text box join as external participants. Add
 * and Remove choose a list by integer, 1 for available and 2 for participants, and ignore any
 * other value. GetParticipantsStr turns the final participant list into one string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using sollavex.assistant.controls;

namespace sollavex.assistant.client
{
	public partial class ConferenceSettings : Form
	{
		public class ConfItem
		{
			public bool bExternal = false;
			public string number = "";
			public string fullname = "";

			public ConfItem(string num, string fullnm, bool xtrn)
			{ number = num; bExternal = xtrn; fullname = fullnm; }

			/// <summary>
			/// The list boxes show this text, so number "201" with name "Sales" appears as "201
			/// Sales".
			/// </summary>
			public override string ToString()
			{ return number + "  " + fullname; }
		}

		public ConferenceSettings()
		{
			InitializeComponent();
		}

		private void ConferenceSettings_Load(
		object sender,
		EventArgs e
		)
		{
			data.IniSection uiRes = data.IniFolder.UIRes["ConferenceSettings"];
			//set resource text
			ResourceHelpers.SetTextFromResource(uiRes, this);
		}

		/// <summary>
		/// Each participant number is followed by a semicolon, e.g. "201;5551234;", and an empty
		/// list yields "".
		/// </summary>
		public string GetParticipantsStr()
		{
			StringBuilder sb = new StringBuilder();
			foreach (ConfItem ci in this.lbxParticipants.Items)
			{
				sb.Append(ci.number);
				sb.Append(";");
			}

			return sb.ToString();
		}

		private void AddExternalParticipants()
		{
			string txt = m_txtExternalNums.Text;
			char[] separators = new char[] { ',', ';', '\r', '\n' };
			// A CR LF pair or doubled separators give empty pieces, which the trim check below
			// drops.
			string[] nums = txt.Split(separators);
			string num = "";
			foreach (string n in nums)
			{
				num = n.Trim();
				if (!string.IsNullOrEmpty(num))
				{
					Add(2, num, "", true);
				}
			}
			
		}

		public void Add(int list, string num, string fullnm, bool xtrn)
		{
			if (list == 1)
			{
				this.lbxAvailable.Items.Add(new ConfItem(num, fullnm, xtrn));
			}
			if (list == 2)
			{
				this.lbxParticipants.Items.Add(new ConfItem(num, fullnm, xtrn));
			}
		}

		public void Remove(int list, string num)
		{
			ListBox lbx = null;
			if (list == 1)
			{
				lbx = lbxAvailable;
			}
			if (list == 2)
			{
				lbx = lbxParticipants;
			}
			if (lbx == null)
				return;

			// Only the first item with a matching number is removed, so any duplicates stay.
			int n = -1;
			for (int i = 0; i < lbx.Items.Count; i++)
			{
				ConfItem item = lbx.Items[i] as ConfItem;
				if (item != null && item.number == num)
				{
					n = i;
					break;
				}
			}
			if (n < 0)
				return;

			ConfItem ci = lbx.Items[n] as ConfItem;
			// Deselect first, then remove.
			lbx.SelectedItems.Remove(ci);
			lbx.Items.Remove(ci);
		}

		private void btnRemoveParticipant_Click(object sender, EventArgs e)
		{
			// The selection is copied first because each removal changes SelectedItems during the
			// loop.
			foreach (ConfItem ci in new System.Collections.ArrayList(this.lbxParticipants.SelectedItems))
			{
				Remove(2, ci.number);
				//put internal numbers back on available list
				if (!ci.bExternal)
					Add(1, ci.number, ci.fullname, ci.bExternal);
			}
		}

		private void btnAddParticipant_Click(object sender, EventArgs e)
		{
			foreach (ConfItem ci in new System.Collections.ArrayList(this.lbxAvailable.SelectedItems))
			{
				Remove(1, ci.number);
				Add(2, ci.number, ci.fullname, ci.bExternal);
			}

			// Typed numbers are added after the moved entries, and clearing the box keeps a second
			// click from adding them again.
			AddExternalParticipants();
			m_txtExternalNums.Clear();
		}
	}
}
