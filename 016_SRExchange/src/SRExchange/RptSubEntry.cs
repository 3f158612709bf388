using System;
using System.Linq;
using System.Windows;

namespace SRExchange
{
	#region Class RptSubEntry ==========================================================================================

	/// <summary>Class derived from RptBase, and can support one level nesting, so one item in a RptEntry radio button control
	/// group</summary>
	public class RptSubEntry: RptBase
	{
		#region Properties

		/// <summary>Is this sub-entry exclusive (the containing RptEntry is a radio button group)</summary>
		public bool isExclusive
		{	get
			{	return rptEntry != null && rptEntry.controlType == RptEntry.ControlType.radiobutton;
			}
		}
		internal string _rptText;
		/// <summary>Text (other than selection text from _menuString, like [curvature#is left convex]</summary>
		public string rptText { get { return _rptText; } set { SetRptText(value); } }
		internal bool _selected;
		/// <summary>Was the user set this sub entry?</summary>
		public bool selected { get { return _selected; } set { SetSelected(value); } }
		/// <summary>Order in the containing sub entries, for the menu</summary>
		public int menuOrder { get; internal set; }

		/// <summary>Reference the RptEntry, the record in the report (may be shared by more than one section/race)</summary>
		public RptEntry rptEntry { get; protected set; }

		/// <summary>
		/// Falls back to the current SrExchange when the entry has no real section, so a shared
		/// entry still has a place to mark dirty.
		/// </summary>
		internal override SrExchange srExch { get { return rptEntry.realSection == null ? SrExchange.current : rptEntry.realSection.srExch; } }

		/// <summary>Every RptEntry&sub item has a SectType</summary>
		public override RptSection.SectType secType { get { return rptEntry.secType; } }

		#endregion

		public RptSubEntry(RptEntry rptEntry_in, string menuString_in)
		{	rptEntry = rptEntry_in;
			Assert(rptEntry_in.entryType == RptEntry.EntryType.BRM || rptEntry_in.entryType == RptEntry.EntryType.BRO,
				string.Format("Sub Entries cannot be added for [{0}]->[{1}] {2} entry", rptEntry_in.realSection != null? rptEntry_in.realSection.section: string.Empty, rptEntry_in.entryID, rptEntry_in.entryType));
			_menuString = menuString_in;
			menuOrder = 0;
			// New sub entries go after the highest existing menuOrder; with none they start at 0,
			// so three added in turn get 0, 1, 2.
			if (rptEntry.rptSubEntries != null && rptEntry.rptSubEntries.Count() > 0)
			{	int max = rptEntry.rptSubEntries.Max( (rptSubEntry => rptSubEntry.menuOrder) );
				menuOrder = max + 1;
			}
		}
		/// <summary>
		/// A menuOrder_in of 0 keeps the auto-assigned order, so an explicit order of 0 cannot be
		/// requested here.
		/// </summary>
		public RptSubEntry(RptEntry rptEntry_in, string menuString_in, int menuOrder_in = 0, bool selected_in = false) : this(rptEntry_in, menuString_in)
		{	if (menuOrder_in != 0)
			{	menuOrder = menuOrder_in;
			}
			// Written to the field directly so construction neither marks the report dirty nor
			// raises a change notification.
			_selected = selected_in;
			//Sub-entry lines can have free text following _menuString, separated by '^'.  That text is split off
			//into rptText, and _menuString keeps the part before the '^'.
			int rcPos = _menuString.IndexOf('^');
			// Only the first '^' splits; "curvature^is left convex" gives menu "curvature" and
			// text "is left convex".
			if (rcPos >= 0)
			{	_rptText = _menuString.Substring(rcPos+1).Trim();
				_rptText = SrExchange.PrepareHTMLText(_rptText);
				_menuString = _menuString.Substring(0, rcPos).Trim();
			}
		}

		/// <summary>Set the selection when you need to preserve the current state of RptEntry.selected</summary>
		/// <param name="newValue"></param>
		/// <returns></returns>
		internal bool SetSelectedInternal(bool newValue)
		{	bool result = _selected;
			_selected = newValue;
			// Dirty marking, historic rejection and notification happen only on a real change;
			// setting the same value again does nothing.
			if (_selected != result)
			{	if (rptEntry.isHistoric && rptEntry.historicStatus == RptEntry.HistoricStatus.accepted)
				{	rptEntry.historicStatus = RptEntry.HistoricStatus.rejected;
				}
				srExch.SetDirty();
				OnPropertyChange("selected");
			}
			// A selected item is forced visible even when it was configured to start hidden;
			// deselecting does not hide it again.
			if (_selected && isInitialVisible == "no")
			{	isInitialVisible = "yes";
			}
			// Returns the previous selection, not the new one.
			return result;
		}

		/// <summary>Set the selection of this sub entry in the containing RptEntry</summary>
		/// <param name="newValue"></param>
		/// <returns>returns the result of the RptEntry selection, or menuOrder when rules are applied</returns>
		private int SetSelected(bool newValue)
		{	if (rptEntry.GetIsRuleApplied())
			{	if (!rptEntry.selected)
				{	rptEntry.SetRuleEnabled(true); //If the entry was not previously selected, run and apply the rules
				}
				// When rules drive the entry the requested value is ignored and the rules decide
				// the selection.
				return menuOrder;
			}
			// The local flag is updated first so the entry sees this item's new state when it
			// recomputes.
			SetSelectedInternal(newValue);
			return rptEntry.SetSelected(menuOrder, newValue, false);
		}

		internal string SetRptText(string rptText_in)
		{	string result = _rptText;
			_rptText = SrExchange.PrepareHTMLText(rptText_in);
			// The comparison is against the prepared text, so input that prepares to the same
			// string is not a change.
			if (result != _rptText)
			{	srExch.SetDirty();
				OnPropertyChange("rptText");
			}
			// Finding sections regenerate the conclusion on every call, even when the text did not
			// change.
			if (rptEntry.realSection != null && rptEntry.realSection.secType == RptSection.SectType.finding) //Section finding auto-generates text from section related information
			{	srExch.FillConclusionRptText();
			}
			return result;
		}
	}//End of public class RptSubEntry ==============================================================================

	#endregion
}//End of namespace SRExchange
