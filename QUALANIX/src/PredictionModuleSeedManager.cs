using System;
using System.IO;
using System.Configuration;
using System.Xml;

namespace QUALANIX
{
	/// <summary>
	/// Summary description for PredictionModuleSeedManager.
	/// </summary>
	internal class PredictionModuleSeedManager
	{
		#region PRIVATE VARIABLES

		private string _raDefaultFolder = String.Empty;
		private string _raFolder = String.Empty;

		#endregion

		#region CONSTRUCTOR

		//Construct the class while passing User selected installDir provided by QUALANIX.Launcher.MainWindow
		public PredictionModuleSeedManager(string installDir)
		{
			// installDir is joined to RA_WORKFOLDER_PATH with no separator added, so one of them
			// has to supply the backslash. If the key is missing, AppSettings returns null and
			// ToString throws before any folder is touched.
			_raFolder = installDir + ConfigurationManager.AppSettings["RA_WORKFOLDER_PATH"].ToString();
			_raDefaultFolder = ConfigurationManager.AppSettings["DEFAULT_INSTALL_PATH"].ToString();
		}

		#endregion

		#region PUBLIC METHODS

		/// <summary>
		/// Public routine to be called from QUALANIX.Launcher.MainWindow to process all 4 
		/// Modules rasInput.xml file 
		/// </summary>
		/// <param name="seed1">[unit]</param>
		/// <param name="seed2">[unit]</param>
		//Beginning of routine UpdateAllSeeds
		public void UpdateAllSeeds(uint seed1, uint seed2)
		{
			// All four modules get the same two seeds. A failure in one module throws and stops
			// the loop, so the modules after it keep their old seeds.
			SetSeedsByModule("IQI", seed1, seed2); //Set all seeds as provided for the IQI module
			SetSeedsByModule("PSI", seed1, seed2); //Set all seeds as provided for the PSI module
			SetSeedsByModule("NDI", seed1, seed2); //Set all seeds as provided for the NDI module
			SetSeedsByModule("NQI", seed1, seed2); //Set all seeds as provided for the NQI module
		}//Ending routine UpdateAllSeeds

		#endregion

		#region PRIVATE METHODS

		/// <summary>
		/// Private routine to retrieve Run All Files from Modules rasInput.xml file 
		/// After retrieval routine to set computed seed values 
		/// </summary>
		/// <param name="moduleName">Module Name</param>
		/// <param name="seed1">[unit] seed 1</param>
		/// <param name="seed2">[unit] seed 2</param>
		private void SetSeedsByModule(string moduleName, uint seed1, uint seed2)
		{
			// The module name is used as a folder name under the work folder, giving for example
			// <installDir><RA_WORKFOLDER_PATH>PSI\.
			string _rasInputFolder = _raFolder + moduleName + "\\";
			string _rasWorkSubFolder = _rasInputFolder + ConfigurationManager.AppSettings["RA_WORKSUBFOLDER_NAME"].ToString();

			FileInfo[] _files = null;
			DirectoryInfo _dir;

			string _seed1 = seed1.ToString();
			string _seed2 = seed2.ToString();
			// Both seeds go into Element nodes under this path, read from the document element.
			// The first match gets seed1 and the second gets seed2.
			string tagElement = "Seed/Seed/Element";

			try
			{
				// The work subfolder is created whenever it is absent, even though the XML files
				// are read from the module folder above it.
				_dir = new DirectoryInfo(_rasWorkSubFolder);
				if (_dir.Exists == false)
				{
					_dir.Create();
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error creating Working Folder in PredictionModuleSeedManager.SetSeedsByModule()" + ex.Message);
			}

			try
			{
				DirectoryInfo d = new DirectoryInfo(_rasInputFolder);
				// Only the top level of the module folder is searched. If there are no .xml files,
				// the loop does nothing and no error is raised.
				_files = d.GetFiles("*.xml"); //Getting Xml files
			}
			catch (Exception ex)
			{
				throw new Exception("Error getting Xml file Working Folder information in PredictionModuleSeedManager.SetSeedsByModule()" + ex.Message);
			}

			foreach (FileInfo fileinfo in _files)
			{
				//Process xml files for this module
				try
				{
					PredictionXmlFileHander runAllXmlFile = new PredictionXmlFileHander(fileinfo.FullName);
					// The returned bool is ignored. A file with fewer than two matching Element
					// nodes is still saved, with one or no seed written.
					runAllXmlFile.SetNodeInnerXmlAtVectorIndex(tagElement, 1, _seed1);
					runAllXmlFile.SetNodeInnerXmlAtVectorIndex(tagElement, 2, _seed2);
					runAllXmlFile.SaveDoc();
				}
				catch (Exception ex)
				{
					// The first file that fails stops the loop. Files already saved keep the new
					// seeds and the rest keep the old ones.
					throw new Exception("Error processing: " + fileinfo.FullName + " in PredictionModuleSeedManager.SetSeedsByModule()", ex);
				}
			}
		}//End of routine SetSeedsByModule
		#endregion
	}
}
