	using System;
	using System.Windows.Forms;
	using System.Data.OleDb;
	using System.Data.SqlClient;

	using System.Xml.XPath;
	using System.Xml.Serialization;


namespace QUALANIX {
	/// <summary>
	/// The RAIndicator class represents one RA indicator. It stores the
	/// information neccessary to decide what columns from what tables  
	/// </summary>
	public class RAIndicator {

		public RAIndicator (string module, int indicatorNumber, string target) {
			this.module = module;
			this.indicatorNumber = indicatorNumber;
			this.target = target;
			// target must not be null. Any value other than exactly "Area" gets the provider
			// suffix: IQI, 3, "Provider" gives prefix "IQI3P".
			if(target.Equals("Area")){
				prefix = module+indicatorNumber+ "A";
			}else{
				prefix =  module+indicatorNumber+ "P";
			}
			Denominator = prefix + "_den";
			Numerator =   prefix + "_num";
			Expected = prefix + "_exp";
			ExpectedNumerator = prefix + "_expnum";
		}

		/// <summary>
		/// Only an exact "Area" is true here. Unlike RAStratifierGroup, "All" does not count as
		/// area.
		/// </summary>
		public bool IsForArea() {
			return target.Equals("Area");
		}

		/// the module this indicator lives in {IQI,PDI,QUALANIX,...}
		public string module;

		/// The module-specific number of this indicator {1 ... 20}
		public int indicatorNumber;

		/// This is which tables we look in to find data. {Area, Provider}
		public string target;

		/// A prefix for db columns of this indicator.  IE: `IQI1A'
		public string prefix;

		public  string Numerator;    //  IQI3A_num 
		public  string Denominator;  //  IQI3A_den 
		public  string Expected;     //  IQI3A_exp
		public  string ExpectedNumerator; //  IQI3A_expnum
	}
}
