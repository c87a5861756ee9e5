	using System;
	using System.Collections;

namespace QUALANIX {
	/// <summary>
	/// This class just stores the informtion about a new indicator.  This is
	/// how teh code knows the name/numbert for the indicators, as well as their
	/// tab membership.
	/// </summary>
	public class NewIndicator {
		/// <summary>
		/// Constructor to readily build the indicator object.
		/// </summary>
		public NewIndicator (int numberp, string modulep, string target, string namep, 
			string descriptionp, bool initialCheck) {
			// Both lists start empty so callers can add memberships without null checks.
			this.tab_memberships = new ArrayList();
			this.tab_membership_indexes = new ArrayList();

			this.module = modulep;
			this.description = descriptionp;
			this.name = namep;

			this.indicatorNumber = numberp;
			this.target = target;
			// Checked is a public field, so it can be set directly as well as through SetChecked.
			this.Checked = initialCheck; // checked on startup
		}


		/// ToString overload so that these things will show up and look
		/// good.
		public override String ToString() {
			// The target is not part of the text, so area and provider indicators with the same
			// module and number display alike. IQI, 3, "Mortality" gives "IQI3: Mortality".
			return module + indicatorNumber + ": " + name;
		}

		/// this is the callback that the checked listbox uses to 
		/// get or set the "on" flag
		public void SetChecked(bool newval) {
			Checked = newval;
		}
	

		/// <summary>The module this indicator lives in {IQI,PDI,QUALANIX,...}</summary>
		public string module;
		/// <summary>A description of the indicator</summary>
		public string description;
		/// <summary>The name of the indicator.</summary>
		public string name;
		/// <summary>The module-specific number of this indicator {1 ... 20}</summary>
		public int indicatorNumber;
		/// <summary>
		///  The various tabs that this indicator is a member of.  The keys
		///  are going to be string formated filenames.
		/// </summary>
		public ArrayList tab_memberships;
		/// <summary>
		///  indexs of the membership names
		/// </summary>
		public ArrayList tab_membership_indexes;
		/// <summary>This is which tables we look in to find data. {Area, Provider, Both}</summary>
		public string target;
		/// <summary>was the item checked in the listbox?</summary>
		public bool Checked;
	}
}
