	using System;
	using System.Collections;
	using System.Windows.Forms;
	using System.Data.OleDb;
	using System.Data.SqlClient;

namespace QUALANIX {
	/// <summary>
	/// A class to represent a group of stratifiers in the database.
	/// </summary>
	public class RAStratifierGroup {
		/// <summary>
		/// Make a new stratifier group, with the target parameter set
		/// </summary>
		public RAStratifierGroup(string target) {
			// columns, headings and lookups are parallel lists: index i in each describes the same
			// stratifier. AddStratifier appends to all three together to keep them aligned.
			this.target=target;
			columns =new ArrayList();
			headings=new ArrayList();
			lookups =new ArrayList();
		}

		/// <summary>
		/// Adds a stratifier to the group. If the database column contain the names
		/// rather than the key number.
		/// </summary>
		public void AddStratifier(string databaseColumn, string stratifierName, string lookup_table){
			columns.Add(databaseColumn);
			headings.Add(stratifierName);
			lookups.Add(lookup_table);
		}


		/// <summary>
		/// Produces an X*Y join for the data tables.  It joins
		/// the column that contains the key with the primary key of the lookup
		/// table.  This causes the SQL querey to return the actual names of these
		///stratifiers, rather than their keys.
		/// </summary>
		/// <returns>a SQL join of the form (ALIAS.Age_group keyed to AgeGroup.id), (ALIAS.Gender keyed to Gender.id)</returns>

		public string JoinLookups () {
		    // Returns null when no stratifier has a lookup table, and null or empty lookups are
		    // skipped. A column "AgeKey" with lookup "AgeGroup" gives " JOIN AgeGroup ON AgeKey =
		    // AgeGroup.id ".
		    String s = null;
		    for (int i=0; i<columns.Count; i++) {
			   string lookup_table = (string)lookups[i];
			   string stratifier =(string)columns[i];
			   if (lookup_table != null && !lookup_table.Equals("")) {
				  s = s +  " JOIN "+ lookup_table + " ON " + stratifier + " = " + lookup_table +".id ";  
			   }
		    }
		    return s;
		}
		/// <summary>
		/// Creates an SQL clause to order the stratifiers
		/// </summary>
		public string OrderBy() {
		    // Returns null for an empty group. Otherwise it returns a comma-separated list in the
		    // order the stratifiers were added.
		    String s = null;
		    foreach (String entry in columns) {
			    if (s == null)
				    s = entry;
			    else 
				    s = s + ", " + entry;
		    }
		    return s;
		}
	    /// <summary>
	    /// Same as OrderBy, but gets the name column of the lookup tables.
	    /// </summary>

	    public string SelectColumns() {
			// A stratifier with a lookup table selects that table's name column instead of its
			// key. The order matches OrderBy, and the result is null when the group is empty.
			String s=null;
			for (int i=0; i<columns.Count; i++) {
				   string lookup_table = (string)lookups[i];
				   string stratifier =(string)columns[i];
				   if (lookup_table != null && !lookup_table.Equals("")) {
					   stratifier = lookup_table +".name";  
				   }
				if (s == null) {
					s = stratifier;
				} else {
					s = s + ", " + stratifier;
				}
		    }
		    return s;
	    }
	    /// <summary>
	    /// Builds a list of stratifier names for output and display
	    /// </summary>
	    public string ReportColumns() {
		    // Unlike the methods above, an empty group gives "" rather than null. Three
		    // stratifiers give "strat1, strat2, strat3".
		    if (columns.Count == 0) {
			return "";
		    } else {
			String s = "strat1";
			for (int i=1; i<columns.Count; i++) {
			    s= s + ", strat" + (i+1);
			}
			return s;
		    }
	    }
	    // count the stratifiers in this group
	    public int NumStrats() {
		    return columns.Count;
	    }

	    /// <summary>
	    /// "All" counts for both area and provider. A null target matches neither.
	    /// </summary>
	    public bool IsForArea() {
		return (target != null && (target.Equals("Area") || target.Equals("All")));
	    }

	    public bool IsForProvider() {
		return (target != null && (target.Equals("Provider") || target.Equals("All")));
	    }

	    /// The type of thing this group is for (Area/Provider/Both)

	    string target;

	    /// This holds the list of data table column aliases as Strings.
	    public ArrayList columns;
	    /// This holds the list of stratifier table column aliases as Strings.
	    public ArrayList headings;
	    /// This holds the list of lookup tables, if any
	    public ArrayList lookups;
	}
}
