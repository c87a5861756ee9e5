/*
 * Runs a multi-screen wizard. The constructor picks one of the static screen lists by wizard
 * number and sets shared global state: the target, batch mode, and the cancel and error flags. It
 * then steps through the non-heading entries, creating each screen type by reflection and filling
 * its progress pane from all displayed entries. Each screen is shown as a modal dialog unless it
 * auto-advances. The returned DialogResult decides whether to move forward, go back through
 * GoBack, repeat the screen, or stop with a flag set. The main window's minimize and maximize
 * boxes are off for the run and are restored in the finally block.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;


namespace QUALANIX
{
	internal class Wizard
	{
		public Wizard(MainWindow main, int wizardnum)
		{
			try
			{
				// The finally block turns these back on, including after the early returns for an
				// unknown wizard number or a failed screen construction.
				@global.MainWindow.MinimizeBox = false;
				@global.MainWindow.MaximizeBox =	false;
				// Both flags are reset so that callers read only this run's outcome after the
				// constructor returns.
				@global.WizardCancelled = false;
				@global.WizardErrorOccurred = false;
				
				MenuItem[] allScreens;
				
				DialogResult result = DialogResult.Cancel;
				
				// A value with no case, including WebReport (4), logs an error and returns.
				// DataLoad and SampleTool leave Target unchanged, and the three interactive report
				// and load cases leave BatchMode unchanged.
				switch (wizardnum)
				{
					case AreaReport: 
						allScreens = AreaReportScreens;
						@global.Target = Target.Area;
						break;
					case ProviderReport:
						allScreens = ProviderReportScreens;
						@global.Target = Target.Provider;
						break;
					case DataLoad:
						allScreens = DataLoadScreens;
						break;
					case BatchAreaReport:
						allScreens = CommandLineAreaReportScreens;
						@global.BatchMode = true;
						@global.Target = Target.Area;
						break;
					case BatchProviderReport:
						allScreens = CommandLineProviderReportScreens;
						@global.BatchMode = true;
						@global.Target = Target.Provider;
						break;
					case BatchDataLoad:
						allScreens = CommandLineDataLoadScreens;
						@global.BatchMode = true;
						break;
					case SampleTool:
						allScreens = SampleToolScreens;
						@global.BatchMode = false;
						break;
					default:
						@global.Logger.ShowError("Unknown menu selection - " + wizardnum);
						return;
				}
					
				// The first list keeps every entry, including headings, for the progress pane. The
				// second keeps only screens, so s indexes screens. For example, DataLoadScreens
				// has 18 entries, of which 4 are headings, giving 14 screens.
				ArrayList displayLocationToIndex = new ArrayList();
				ArrayList indexToScreenLocation = new ArrayList();
				
				foreach (MenuItem item in allScreens)
				{
					if (!item.IsHeading)
						indexToScreenLocation.Add(item);
					
					displayLocationToIndex.Add(item);
				}

				MenuItem[] menuItems = (MenuItem[])displayLocationToIndex.ToArray(typeof(MenuItem));
				MenuItem[] screens = (MenuItem[])indexToScreenLocation.ToArray(typeof(MenuItem));

				int s = 0;

				// The loop ends normally when Next or OK on the last screen pushes s to
				// screens.Length. Otherwise it ends through a break on Cancel, Abort or Retry.
				while (s < screens.Length)
				{
					MenuItem item = screens[s];
					
					// Skippable screens are passed over only when the options-file flag is set.
					// Because s is incremented before logging, the logged screen number is
					// 1-based.
					if (item.Skippable && @global.UseOptionsFileAndSkipScreens)
					{
						s++;
						@global.Logger.Log("Skipping screen " + s + ": " + item.ScreenClass.ToString());
						continue;
					}
					
					@global.Logger.LogHeading(item.MenuDescription);
			
					// If the type has no public parameterless constructor, ci is null, and the
					// exception from Invoke is caught by the handler below.
					ConstructorInfo ci = item.ScreenClass.GetConstructor(Type.EmptyTypes);
					
					QIScreen screen = null;

					try
					{
						// The cast requires the screen type to derive from QIScreen. A failed cast
						// is handled like a failed constructor: the error flag is set and the
						// wizard returns.
						screen = (QIScreen)ci.Invoke(null);
					}
					catch (Exception e)
					{
						@global.Logger.ShowError("Invoking screen " + item.ScreenClass.Name, e);
						@global.WizardErrorOccurred = true;
						return;
					}

					// The progress list is rebuilt for every screen. Splash and unlisted entries
					// have IsDisplayed false and never appear. The current entry is found by
					// reference equality and highlighted.
					foreach (MenuItem displayItem in menuItems)
					{
						if (displayItem.IsDisplayed)
						{
							if (displayItem.IsHeading)
								screen.ProgressAddHeading(displayItem.Heading);
							else
							{
								if (displayItem != item)
									screen.ProgressAddItem(displayItem.MenuDescription);
								else
									screen.ProgressAddHilightedItem(displayItem.MenuDescription);
							}
						}
					}

					// A screen that answers true here is never shown and counts as Next.
					if (!screen.DoScreenAutoNextResponse())
					{
						screen.SetLoadHandler();
						
						result = screen.ShowDialog((IWin32Window)@global._currentWebView);

						@global.Logger.Log(item.MenuDescription + " result is " + result);
					}
					else
					{
						result = NextResult;
						@global.Logger.Log(item.MenuDescription + " result is Auto-" + result);
					}

					// Cancel, Abort and Retry each set a flag and leave the loop.
					if (result == CancelResult)
					{
						@global.Logger.Log("User canceled Wizard");
						@global.WizardCancelled = true;
						break;
					}

					if (result == ErrorResult)
					{
						MessageBox.Show("An error occurred.  See the QI Session Log for details");
						@global.WizardErrorOccurred = true;
						break;
					}
					
					if (result == TimeoutError) //Retry = Timeout Error when Caching Indicators
					{
						MessageBox.Show("A Timeout error has occurred.  \nThe 'Indicator Flag Query Timeout' value in Program Options may be to small for this dataset");
						@global.WizardErrorOccurred = true;
						break;
					}

					// Any other result, such as Ignore, leaves s unchanged, so the same screen is
					// created and shown again.
					if (result == NextResult || result == OkResult)
						s++;

					if (result == BackResult)
						s = GoBack(s, screens);

				}
				
				@global.Logger.iAmAt("After the wizard loop, global errors: " + @global.WizardErrorOccurred + ", cancelled = " + @global.WizardCancelled);
			}
			catch (Exception ex)
			{
				// Exceptions caught here are only logged. Neither WizardErrorOccurred nor
				// WizardCancelled is set by this handler.
				@global.Logger.ShowError("Wizard", ex);
			}
			finally
			{
                @global.MainWindow.MinimizeBox = true;
                @global.MainWindow.MaximizeBox =	true;
			}
		}

		/// <summary>
		/// These static fields map wizard actions to the DialogResult values that screens return.
		/// They are compared with == in the loop.
		/// </summary>
		public static DialogResult BackResult = DialogResult.No;
		public static DialogResult NextResult = DialogResult.Yes;
		public static DialogResult OkResult = DialogResult.OK;
		public static DialogResult CancelResult = DialogResult.Cancel;
		public static DialogResult ErrorResult = DialogResult.Abort;

		public static DialogResult TimeoutError = DialogResult.Retry;

		/// <summary>
		/// These are the wizard numbers passed as wizardnum to the constructor.
		/// </summary>
		public const int DataLoad				= 1;
		public const int AreaReport				= 2;
		public const int ProviderReport			= 3;
		public const int WebReport				= 4;
		public const int BatchProviderReport	= 5;
		public const int BatchAreaReport		= 6;
		public const int BatchDataLoad			= 7;
		public const int SampleTool		        = 8;

		/// <summary>
		/// Array order is screen order. Heading entries only label the progress pane, and Splash
		/// entries are hidden from it.
		/// </summary>
		private static MenuItem[] SampleToolScreens = {
					  Splash(typeof(WSampleSplash)),
			          Item(typeof(WSampleParameters), "Sample Parameters"),
					  Item(typeof(WSampleRun), "Run Sample"),
					  Item(typeof(WShowSample), "View Sample")
			          };
		
		/// <summary>
		/// In the Item calls, the third argument skips the screen when going back. The fourth makes
		/// it skippable when the options file is in use. For example, Back from WDataMapper passes
		/// WVerifyFile and lands on WSelectFileOptions.
		/// </summary>
		private static MenuItem[] DataLoadScreens = {
			          Splash(typeof(WizardSpash)),
					  Heading("Select and Check File"),
			          Item(typeof(FileImportProcess.WSelectFile) ,"Select Input File"),
			          Item(typeof(FileImportProcess.WSelectFileOptions) ,"Input File Options"), 
			          Item(typeof(FileImportProcess.WVerifyFile), "Check Readability", true, false),
					  Heading("Specify Data Mapping"),
			          Item(typeof(FileImportProcess.WDataMapper) ,"Data Mapping", false, true),
			          Item(typeof(FileImportProcess.WCheckColumnsReport) ,"Mapping Quick Check", false, true),
			          Item(typeof(FileImportProcess.WPrepareCrosswalk) ,"Check For Data Errors", true, true),
			          Item(typeof(FileImportProcess.WCheckColumnValues) ,"Data Errors Report", false, true),
			          Item(typeof(FileImportProcess.WCrosswalk) ,"Crosswalk", false, true),
					  Heading("Load Data"),
			          Item(typeof(FileImportProcess.WDataLoad), "Load Data", true),
			          Item(typeof(FileImportProcess.WDataLoadReport), "Data Load Report"),
			          Item(typeof(RunIndicators), "Indicator Flags", true),
			          Item(typeof(FileImportProcess.WSaveData) ,"Save Data"),
					  Heading("Go to Report Wizard"), 
			          UnlistedItem(typeof(FileImportProcess.FinishDataLoadWizard))
			          };


		private static MenuItem[] CommandLineDataLoadScreens = {
					  Heading("Get Mapping"),
			          Item(typeof(FileImportProcess.WVerifyFile), "Check Readability"), 
					  Heading("Load Data"),
			          Item(typeof(FileImportProcess.WDataLoad), "Load Data", true),
			          Item(typeof(RunIndicators), "Indicator Flags", true)
			          };


		private static MenuItem[] AreaReportScreens  = {
			          Splash(typeof(ReportSplash)),
					  Heading("Select Content"),
			          Item(typeof(WSelectIndicators) ,"Select Indicators"),
					  Heading("Record Selection"),
			          Item(typeof(WSelectQuarters) ,"Select Report Period"),
					  Heading("Rates and Totals"),
			          Item(typeof(WSelectStratifiers) ,"Select Area Stratifiers"),
			          Item(typeof(WOptions) ,"Additional Options"), 
					  Heading("Generate Report"),
			          Item(typeof(AreaReportGenerator) ,"Generate Report"), 
					  Heading("View Reports"),
			          Item(typeof(StratifiedReports) ,"View Report")			
			};
		
		private static MenuItem[] CommandLineAreaReportScreens = {
					  Heading("Generate Report"),
			          Item(typeof(AreaReportGenerator) ,"Generate Report"), 
					  Heading("View Reports"),
			          Item(typeof(StratifiedReports) ,"View Report")			
			          };
		
		private static MenuItem[] ProviderReportScreens  = {
			          Splash(typeof(ReportSplash)),
					  Heading("Select Content"),
			          Item(typeof(WSelectIndicators) ,"Select Indicators"),
					  Heading("Record Selection"),
			          Item(typeof(WSelectHospitals) ,"Select Hospitals"),
			          Item(typeof(WSelectQuarters) ,"Select Date Range"),
					  Heading("Rates and Totals"),
			          Item(typeof(WSelectStratifiers) ,"Select Provider Stratifiers"), 
			          Item(typeof(WCompositeMeasures) ,"Select Composite Measures"),			
			          Item(typeof(WOptions) ,"Additional Options"), 
					  Heading("Generate Report"),
			          Item(typeof(ProviderReportGenerator) ,"Generate Report"), 
					  Heading("View Reports"),
			          Item(typeof(StratifiedReports) ,"View Report")									  
			          };

		private static MenuItem[] CommandLineProviderReportScreens = {
					  Heading("Generate Report"),
			          Item(typeof(ProviderReportGenerator) ,"Generate Report"), 
					  Heading("View Reports"),
			          Item(typeof(StratifiedReports) ,"View Report")									  
			          };

		
        /// <summary>
        /// This is one entry of a screen list. It is either a heading, which has no ScreenClass, or
        /// a screen whose flags control display, Back navigation and options-file skipping.
        /// </summary>
        class MenuItem
        {
			public Type ScreenClass;
            public string MenuDescription = "";
            public string Heading = "";
            /// <summary>
            /// GoBack steps over entries with this set, so a screen that only does work, such as a
            /// load step, is not re-run when going back.
            /// </summary>
            public bool SkipWhenBackIsPressed;
            public bool Skippable;
            public bool IsHeading;
            public bool IsSplash;
            public bool IsDisplayed = true;
        }

		/// <summary>
		/// Leaves Skippable false, so the screen is always shown.
		/// </summary>
		private static MenuItem Item(Type screenClass, string menuDescription, bool skipOverWhenBackPressed)
		{
			MenuItem item = new MenuItem();
			
			item.ScreenClass = screenClass;
			item.MenuDescription = menuDescription;
			item.SkipWhenBackIsPressed = skipOverWhenBackPressed;

			return item;
		}

		private static MenuItem Item(Type screenClass, string menuDescription, bool skipOverWhenBackPressed, bool skippable)
		{
			MenuItem item = new MenuItem();
			
			item.ScreenClass = screenClass;
			item.MenuDescription = menuDescription;
			item.SkipWhenBackIsPressed = skipOverWhenBackPressed;
			item.Skippable = skippable;

			return item;
		}


		/// <summary>
		/// This is the plain screen entry: shown in the progress pane, stopped at by Back, and
		/// never skipped.
		/// </summary>
		private static MenuItem Item(Type screenClass, string menuDescription)
		{
			MenuItem item = new MenuItem();
			
			item.ScreenClass = screenClass;
			item.MenuDescription = menuDescription;
			item.SkipWhenBackIsPressed = false;

			return item;
		}

		/// <summary>
		/// The screen runs in order but is hidden from the progress pane and passed over by Back.
		/// </summary>
		private static MenuItem UnlistedItem(Type screenClass)
		{
			MenuItem item = new MenuItem();
			
			item.ScreenClass = screenClass;
			item.SkipWhenBackIsPressed = true;
			item.IsDisplayed = false;

			return item;
		}

		/// <summary>
		/// Like UnlistedItem, but also marked IsSplash. Because Back skips it, Back from the first
		/// listed screen has nowhere to go.
		/// </summary>
		private static MenuItem Splash(Type screenClass)
		{
			MenuItem item = new MenuItem();
			
			item.ScreenClass = screenClass;
			item.SkipWhenBackIsPressed = true;
			item.IsDisplayed = false;
			item.IsSplash = true;

			return item;
		}

		/// <summary>
		/// Headings have no ScreenClass. They are filtered out before the loop, so they are never
		/// instantiated and never counted in s.
		/// </summary>
		private static MenuItem Heading(string heading)
		{
			MenuItem item = new MenuItem();
			
			item.Heading = heading;
			item.IsHeading = true;

			return item;
		}
		
		
		
		
		
		/// <summary>
		/// Called when the user presses the BACK button
		/// Return the screen index we should return to
		/// </summary>
		private int GoBack(int s, MenuItem[] screens)
		{
			// Scans backward from the previous screen to the first one not marked
			// SkipWhenBackIsPressed. For example, in DataLoadScreens, going back from s=4
			// (WDataMapper) passes index 3 (WVerifyFile) and returns 2. Going back from s=1
			// reaches only the splash at index 0, so newS ends at -1 and the method returns s,
			// which shows the same screen again.
			int newS = s - 1;

			for(; newS >= 0; newS--)
			{
				if (!screens[newS].SkipWhenBackIsPressed)
					break;
			}

			if (newS >= 0)
				return newS;

			return s;
		}
	}
}
