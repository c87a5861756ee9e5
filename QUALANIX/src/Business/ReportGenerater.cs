/*
 * Connects a JSON-facing API layer to a set of WinForms-based wizard screens that build stratified
 * reports at either area or provider level. Each Get method builds a fresh screen object and turns
 * its controls into anonymous objects. The matching Set method writes JSON selections back into
 * the same controls and then calls CompleteScreen. The screens live in protected fields, so a
 * step's Get call must come before its Set call wherever the Set method has no null fallback.
 * StartGeneration launches a generator that GetGenerationStatus polls; GetReport then pages the
 * result and ExportReport writes it to a file, while RecordApis collects per-target API calls that
 * CreateTemplate saves.
 */
using QUALANIX.API;
using QUALANIX.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace QUALANIX.Business
{
    // Replace extract from WReportGenerator.vb
    public class ReportGenerater
    {
        /// <summary>
        /// Screen objects are created by the Get methods and reused by the matching Set methods.
        /// The indicator and quarter screens have no fallback, so they stay null until
        /// GetIndicators or GetQuarters runs.
        /// </summary>
        protected WSelectIndicators SelectIndicators;
        protected WSelectQuarters SelectQuarters;
        protected WSelectStratifiers SelectStratifiers;
        protected WOptions Options;
        protected StratifiedReports StratifiedReport;

        /// <summary>
        /// Assigned by StartGeneration and read by GetGenerationStatus and CancelGeneration.
        /// </summary>
        protected GReportGenerator Generator = null;
        /// <summary>
        /// ExportReport uses this to find out whether the export added error entries to
        /// global.logMsg.
        /// </summary>
        protected LogMsgHandler logHandler = new LogMsgHandler();

        /// <summary>
        /// Recorded API calls, keyed by "Area" or "Provider". A value may be null until
        /// RecordAPICalls.RecordtoList returns the first list for that key.
        /// </summary>
        protected Dictionary<string, List<ApiService>> _recordApi = new Dictionary<string, List<ApiService>>();

        public ReportGenerater()
        {
            
        }

        /// <summary>
        /// global.Target is assigned before WSelectIndicators is constructed, the same order used
        /// by every screen-building Get method except GetOptions. The result holds each indicator's
        /// module, number, target, name and selection flag, with the screen's Categories under
        /// Modules.
        /// </summary>
        public object GetIndicators(Target targetReport) {
            global.Target = targetReport;
            SelectIndicators = new WSelectIndicators();
            return new
            {
                Indicators = SelectIndicators.Indicators.Cast<Indicator>().Select(i => new { module = i.module, indicatorNumber = i.indicatorNumber, target = i.target, name = i.name, isSelected = i.isSelected }),
                Modules = SelectIndicators.Categories,
            };
        }

        // Reset Indicators selection according to Template
        public bool SetSelectedIndicators(List<JToken> Indicators, List<JToken> Modules)
        {
            // Each JSON entry is matched by its module string and indicatorNumber. Entries with no
            // match are ignored, and indicators not mentioned keep their current flag.
            // SelectIndicators is dereferenced directly, so GetIndicators must have run first.
            for (int i = 0; i < Indicators.Count; i++)
            {
                // The query is deferred, so Count() and First() each re-run the filter. Only the
                // first matching indicator gets the new flag.
                var ind = SelectIndicators.Indicators.Cast<Indicator>().Where(ind => ind.module == Indicators[i]["module"].ToString() && ind.indicatorNumber == (int)Indicators[i]["indicatorNumber"]);
                if (ind.Count() > 0)
                {
                    ind.First().isSelected = (bool)Indicators[i]["isSelected"];
                }
            }
            // Indicator flags are saved only after every entry has been applied, and before the
            // module selection is saved separately.
            SelectIndicators.SaveIndicators();

            // Set selected Modules
            List<string> SelectedModules = new List<string>();
            // Each module token becomes its string form; an empty Modules list saves an empty
            // selection.
            for (int m = 0; m < Modules.Count; m++)
                SelectedModules.Add(Modules[m].ToString());
            SelectIndicators.SaveSelectedModuleIndicators(SelectedModules);
            return true;
        }

        /// <summary>
        /// Each year lists its quarters as checkbox text and checked state, in the key order of
        /// CheckBoxToQuarter. Area reports also get the denominator choices and a resultType label.
        /// </summary>
        public object GetQuarters(Target targetReport)
        {
            global.Target = targetReport;
            SelectQuarters = new WSelectQuarters();
            List<object> Years = new List<object>();

            for (int y = 0; y < SelectQuarters.years.Count; y++)
            {
                SQYearSelectorBox SQYear = (SQYearSelectorBox)SelectQuarters.years[y];

                List<object> Quarters = new List<object>();
                // The enumerator advances exactly once per key, so each checkbox is visited once
                // in enumeration order. SetSelectedQuarters relies on this same order to map JSON
                // quarters back to checkboxes.
                IEnumerator iCBoxs = SQYear.CheckBoxToQuarter.Keys.GetEnumerator();
                for (int i=0; i< SQYear.CheckBoxToQuarter.Keys.Count; i++)
                {
                    iCBoxs.MoveNext();
                    var quarterCheckBox = (CheckBox)iCBoxs.Current;
                    Quarters.Add(new { qName = quarterCheckBox.Text, selected = quarterCheckBox.Checked });
                }

                // Each denominator carries its combobox index d, so it can be selected by position
                // later. Example: with three items and SelectedIndex 1, the selected flags come
                // out false, true, false. With SelectedIndex -1, none is selected.
                if (targetReport == Target.Area)
                {
                    var combobox = SQYear.denominatorSelector;
                    var Denominators = new List<object>();
                    for (int d=0; d< combobox.Items.Count; d++)
                    {
                        var item = SQYear.DenominatorItem(combobox.Items[d]);
                        Denominators.Add(new { denom_index = d, dName = item.ToString(), selected = SQYear.denominatorSelector.SelectedIndex == d ? true : false });
                    }

                    // resultType embeds SQYear.ToString(), while year holds SQYear.Text.
                    Years.Add(new { year = SQYear.Text, Quarters = Quarters, resultType = $"Count of Flagged {SQYear.ToString()} Discharges", Denominators = Denominators });
                }
                else
                {
                    Years.Add(new { year = SQYear.Text, Quarters = Quarters });
                }
            }
            
            return new
            {
                Years = Years
            };
        }

        // Reset Years and Quarters selections according to Template
        public bool SetSelectedQuarters(List<JToken> Years, Target targetReport)
        {
            // Matching is purely positional: the nth JSON year sets the nth year box, and the nth
            // quarter sets the nth checkbox key. Year and quarter names in the JSON are never
            // compared, so the JSON must keep the order that GetQuarters produced.
            IEnumerator iCBoxs;
            IEnumerator iSQYears = SelectQuarters.years.GetEnumerator();
            foreach (JToken year in Years)
            {
                iSQYears.MoveNext();
                var yearBox = (SQYearSelectorBox)iSQYears.Current;
                iCBoxs = yearBox.CheckBoxToQuarter.Keys.GetEnumerator();
                foreach (JToken quarter in year["Quarters"])
                {
                    iCBoxs.MoveNext();
                    ((CheckBox)iCBoxs.Current).Checked = (bool)quarter["selected"];
                }

                //set Denominators (for Area Level indicators only)
                if (targetReport == Target.Area)
                {
                    // For area reports each year must carry a Denominators array. If no entry is
                    // marked selected, the combobox keeps its current index.
                    foreach (JToken den in year["Denominators"])
                    {
                        if ((bool)den["selected"])
                        {
                            // Only the first entry marked selected is applied.
                            yearBox.denominatorSelector.SelectedIndex = Convert.ToInt32(den["denom_index"]);
                            break;
                        }
                    }
                }
            }
            // CompleteScreen runs once, after every year and its denominator have been applied.
            SelectQuarters.CompleteScreen();
            return true;
        }

        /// <summary>
        /// Checks every quarter checkbox in every year. For area reports it also resets each year's
        /// denominator to index 0. SelectQuarters must already exist from GetQuarters.
        /// </summary>
        public bool SelectAllQuarters(Target targetReport)
        {
            IEnumerator iSQYears = SelectQuarters.years.GetEnumerator();
            while (iSQYears.MoveNext())
            {
                SQYearSelectorBox yearBox = (SQYearSelectorBox)iSQYears.Current;

                IEnumerator iCBoxs = yearBox.CheckBoxToQuarter.Keys.GetEnumerator();
                while (iCBoxs.MoveNext())
                {
                    ((CheckBox)iCBoxs.Current).Checked = true;
                }

                // Set the measure - default to "observed rates"
                if (targetReport == Target.Area)
                {
                    yearBox.denominatorSelector.SelectedIndex = 0;
                }                
            }
            SelectQuarters.CompleteScreen();
            return true;
        }

        /// <summary>
        /// Reports every stratifier key with its drag flag and feedback message, taken from the
        /// AllStrats hashtable. ActiveStrats lists the labels already placed in the first
        /// stratifier set, keeping only those that are draggable.
        /// </summary>
        public object GetStratifiers(Target targetReport)
        {
            global.Target = targetReport;
            SelectStratifiers = new WSelectStratifiers();
            List<string> stratKeys = SelectStratifiers.stratKeys;
            Hashtable AllStrats = SelectStratifiers.AllStrats;

            var SelectedStratifiers = new List<object>();
            List<string> enableDragStrat = new List<string>();
            for (int i = 0; i < stratKeys.Count; i++)
            {
                // AllStrats = [Available & Enabled Drag - true| Not Avaliable & Not Enable Drag - false| Highlight. 
                SSStratifier Strats = (SSStratifier)AllStrats[stratKeys[i]];
                SelectedStratifiers.Add(new { Name = stratKeys[i], EnableDrag = Strats._enableDrag, Msg = Strats.feedbackmsg });
                if (Strats._enableDrag)
                {
                    enableDragStrat.Add(stratKeys[i]);
                }
            }

            // Labels keep their order in set 0. Example: if set 0 holds A and B and only A is
            // draggable, ActiveStrats is [A].
            var AvailableStratifiers = ((SSStratifierSet)SelectStratifiers.Sets[0]).StratLabels.Cast<SSStratifier>().Where(str => enableDragStrat.Contains(str.Text)).Select(str => str.Text);
            
            return new
            {
                Variables = SelectedStratifiers,
                ActiveStrats = AvailableStratifiers
            };
        }

        /// <summary>
        /// Scans every row of report_list and checks the strat name columns for a case-insensitive
        /// match. stratPos is set only on a match and never reset, so it keeps the position from
        /// the last row that matched. usingAllIndicators is overwritten on every row, so it
        /// reflects the last row read.
        /// </summary>
        public object IsPraimaryStratifier(string stratifier)
        {
            bool isDraft = false;
            bool usingAllIndicators = false;
            int? stratPos = null;
            SqlConnection connection = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
            connection.Open();
            SqlCommand cmd = new SqlCommand(@"SELECT id, strat_1_name, strat_2_name, strat_3_name, strat_4_name, strat_5_name,
                                strat_6_name, strat_7_name, strat_8_name, strat_9_name, strat_10_name, indicators_as_columns
                                From report_list", connection);
            SqlDataReader reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                // Only an exact, case-sensitive "Y" counts as true; a NULL column gives false.
                usingAllIndicators = (!reader.IsDBNull(11)) ? "Y".Equals(reader.GetString(11)) : false;
                // Reader ordinal 0 is id, so ordinal i lines up with strat_i_name for i from 1 to
                // 10. Ordinal 11 is indicators_as_columns.
                for (int i = 1; i <= global.MAXSTRATS; i++)
                {
                    if (!reader.IsDBNull(i) && reader.GetString(i).Equals(stratifier, StringComparison.OrdinalIgnoreCase))
                    {
                        stratPos = i;
                        break;
                    }
                }
            }
            reader.Close();
            connection.Close();

            // isDraft is true exactly when some row named the stratifier.
            if (stratPos.HasValue) { isDraft = true; }
            
            return new
            {
                isDraft = isDraft,
                usingAllIndicators = usingAllIndicators,
                stratNum = stratPos    // 1-based
            };
        }

        /// <summary>
        /// Builds the screen if GetStratifiers has not run yet. Only the first set is changed: its
        /// labels are cleared and refilled in JSON order, so an empty list leaves it empty.
        /// </summary>
        public bool SetSelectedStratifiers(List<JToken> Stratifiers, Target targetReport)
        {
            if (SelectStratifiers == null)
            {
                global.Target = targetReport;
                SelectStratifiers = new WSelectStratifiers();
            }
            SSStratifierSet Set = (SSStratifierSet)SelectStratifiers.Sets[0];
            Set.StratLabels.Clear();
            foreach (JToken s in Stratifiers)
                Set.AddStratifier(s.ToString());
            SelectStratifiers.CompleteScreen();
            return true;
        }

        /// <summary>
        /// Builds WOptions without setting global.Target, so the screen uses whatever target is
        /// already current. Text fields such as NumCellsToSuppress, RatesPer and Decimals are
        /// returned as the raw control text.
        /// </summary>
        public object GetOptions(Target targetReport)
        {
            Options = new WOptions();
            bool ObservedRates = Options.ObservedRates.Checked;
            bool ExpectedRates = Options.ExpectedRates.Checked;
            bool OE_Ratio = Options.OE_Ratio.Checked;
            bool RefPopRate = Options.RefPopRate.Checked;
            bool RiskAdjustedRates = Options.RiskAdjustedRates.Checked;
            bool SmoothedRates = Options.SmoothedRates.Checked;
            bool ReportConfidenceInterval = Options.ReportConfidenceInterval.Checked;
            bool CalculateTotals = Options.CalculateTotals.Checked;
            // The POA checkbox state and its enabled flag are reported only for provider reports;
            // area reports get null for both.
            bool? usePOA = (targetReport == Target.Provider) ? (bool?)Options.cbxUsePOA.Checked : null;
            bool? usePOAVisible = (targetReport == Target.Provider) ? (bool?)Options.cbxUsePOA.Enabled : null;

            return new
            {
                ObservedRates = ObservedRates,
                ExpectedRates = ExpectedRates,
                OE_Ratio = OE_Ratio,
                RefPopRate = RefPopRate,
                RiskAdjustedRates = RiskAdjustedRates,
                SmoothedRates = SmoothedRates,
                ReportConfidenceInterval = ReportConfidenceInterval,
                CalculateTotals = CalculateTotals,
                UsePOA = usePOA,
                UsePOAVisible = usePOAVisible,
                CI_90 = Options.CI_90.Checked,
                CI_95 = Options.CI_95.Checked,
                CellSuppression = Options.CellSuppression.Checked,
                NumCellsToSuppress = Options.NumCellsToSuppress.Text,
                ShowFIPSCode = Options.ShowFIPSCode.Checked,
                ShowFIPSName = Options.ShowFIPSName.Checked,
                Title = Options.Title.Text,
                RatesRaw = Options.RatesRaw.Checked,
                RatesScaled = Options.RatesScaled.Checked,
                RatesPer = Options.RatesPer.Text,
                Decimals = Options.Decimals.Text,
                IndicatorsInRows = Options.IndicatorsInRows.Checked,
                IndicatorsInColumns = Options.IndicatorsInColumns.Checked,
                ExportTitle = Options.ExportTitle.Checked,
                IncludeIndicatorName = Options.IncludeIndicatorName.Checked,
                UseCountyPopOnly = Options.UseCountyPopOnly.Checked,
                UseTotalPop = Options.UseTotalPop.Checked,
                CalcRiskAdjustPovcat = Options.CalcRiskAdjustPovcat.Checked
            };
        }

        /// <summary>
        /// Every key read below must be present in options, and each flag value must be a boxed
        /// bool for the casts to succeed. If the screen is missing it is built here, after
        /// global.Target is set.
        /// </summary>
        public bool SetOptions(Dictionary<string, object> options, Target targetReport)
        {
            if (Options == null)
            {
                global.Target = targetReport;
                Options = new WOptions();
            }

            // thisTarget is used only in the automatic title.
            string thisTarget = (targetReport == Target.Area) ? "Area" : "Provider";

            Options.ObservedRates.Checked = (bool)options["ObservedRates"];
            Options.ExpectedRates.Checked = (bool)options["ExpectedRates"];
            Options.OE_Ratio.Checked = (bool)options["OE_Ratio"];
            Options.RefPopRate.Checked = (bool)options["RefPopRate"];
            Options.RiskAdjustedRates.Checked = (bool)options["RiskAdjustedRates"];
            Options.SmoothedRates.Checked = (bool)options["SmoothedRates"];
            Options.ReportConfidenceInterval.Checked = (bool)options["ReportConfidenceInterval"];
            Options.CalculateTotals.Checked = (bool)options["CalculateTotals"];
            // No UsePOA value is read from options; provider reports always get the POA box
            // checked.
            if (targetReport == Target.Provider)
                Options.cbxUsePOA.Checked = true;  // Default to POA
            Options.CI_90.Checked = (bool)options["CI_90"];
            Options.CI_95.Checked = (bool)options["CI_95"];
            Options.CellSuppression.Checked = (bool)options["CellSuppression"];
            Options.NumCellsToSuppress.Text = options["NumCellsToSuppress"].ToString();
            Options.ShowFIPSCode.Checked = (bool)options["ShowFIPSCode"];
            Options.ShowFIPSName.Checked = (bool)options["ShowFIPSName"];
            // "<auto>" is replaced by "Area Report from " or "Provider Report from " plus the
            // current time, formatted with the en-US culture so the text does not depend on the
            // machine locale. resetReportTitile writes "<auto>" into recorded options, so a
            // replayed template gets a fresh title.
            Options.Title.Text = options["Title"].ToString() == "<auto>" ? thisTarget + " Report from " + DateTime.Now.ToString(CultureInfo.CreateSpecificCulture("en-US")) : options["Title"].ToString();
            Options.RatesRaw.Checked = (bool)options["RatesRaw"];
            Options.RatesScaled.Checked = (bool)options["RatesScaled"];
            Options.RatesPer.Text = options["RatesPer"].ToString();
            Options.Decimals.Text = options["Decimals"].ToString();
            Options.IndicatorsInRows.Checked = (bool)options["IndicatorsInRows"];
            Options.IndicatorsInColumns.Checked = (bool)options["IndicatorsInColumns"];
            Options.ExportTitle.Checked = (bool)options["ExportTitle"];
            Options.IncludeIndicatorName.Checked = (bool)options["IncludeIndicatorName"];
            Options.UseCountyPopOnly.Checked = (bool)options["UseCountyPopOnly"];
            Options.UseTotalPop.Checked = (bool)options["UseTotalPop"];
            Options.CalcRiskAdjustPovcat.Checked = (bool)options["CalcRiskAdjustPovcat"];

            // CompleteScreen runs only after all controls have been set.
            Options.CompleteScreen();
            return true;
        }

        /// <summary>
        /// Clearing StratifiedReport makes a later ExportReport that skips GetReport build a new
        /// default report. The generator class is chosen by target, and KickOffRunThread gets null
        /// sender and arguments. Progress is then read by polling GetGenerationStatus.
        /// </summary>
        public bool StartGeneration(Target targetReport)
        {
            StratifiedReport = null;
            global.Target = targetReport;
            // Starting generation
            Generator = null;
            if (targetReport == Target.Area)
            {
                Generator = new AreaReportGenerator();
            }
            else if (targetReport == Target.Provider)
            {
                Generator = new ProviderReportGenerator();
            }
            Generator.KickOffRunThread(null, null);
            
            return true;
        }

        public object GetGenerationStatus()
        {
            try
            {
                // Progress counts one unit per indicator plus the generator's extra steps.
                // Example: 4 indicators, totalSteps 6, cur_indicator 2 and currentStep 3 give done
                // 5, total 10 and percComplete 50. The integer division truncates, and a total of
                // 0 gives 0.
                int done = Generator.cur_indicator + Generator.currentStep;
                // This nullable int is always given a value here: the indicator count, or 0 when
                // indicators is null.
                int? indicatorsCount = Generator.indicators != null ? Generator.indicators.Count : 0;
                int total = (int)(Generator.indicators != null ? indicatorsCount + Generator.totalSteps : Generator.totalSteps);
                bool error = false;

                string message = Generator.ShowReport.Text;
                int currentIndicatorSteps = done;
                int totalIndicatorSteps = total;
                string indicatorProgress = Generator.ShowIndicatorProgress.Text;
                string indicatorName = Generator.ShowIndicator.Text;
                string stratifierVariable = Generator.ShowStratifiers.Text;
                string status = Generator.ShowStatus.Text;
                int percComplete = total == 0 ? 0 : (done * 100) / total;

                // the report generator that was determining if the rerport was done was using the show indicator labels
                int generatorRunning = (Generator.ShowReport.Text.IndexOf("Completed", StringComparison.OrdinalIgnoreCase) >= 0 || ((total == 0 ? 0 : (done * 100) / total) >= 100)) ? 0 : 1;

                return new
                {
                    error = error,
                    message = message,
                    currentIndicatorSteps = currentIndicatorSteps,
                    totalIndicatorSteps = totalIndicatorSteps,
                    indicatorProgress = indicatorProgress,
                    indicatorName = indicatorName,
                    stratifierVariable = stratifierVariable,
                    status = status,
                    percComplete = percComplete,
                    isGeneratorRunning = generatorRunning == 1 ? true : false
                };
                
            }
            catch (Exception ex)
            {
                // Any failure, such as no generator yet, yields an object holding only error=true,
                // without the progress fields.
                Console.WriteLine(ex.Message);
                return new
                {
                    error = true
                };
            }
        }

        public bool CancelGeneration()
        {
            // Delegates cancellation to the generator's CancelScreen.
            Generator.CancelScreen();
            return true;
        }

        /// <summary>
        /// A new StratifiedReports is built with the filter on every call, so each page request
        /// rebuilds the report. CurrentPage is 1-based.
        /// </summary>
        public object GetReport(int RowsPerPage, int CurrentPage, ReportFilter reportFilter, Target targetReport)
        {
            global.Target = targetReport;
            StratifiedReport = new StratifiedReports(reportFilter);
            return GetReportData(RowsPerPage, CurrentPage);
        }

        private object GetReportData(int RowsPerPage, int CurrentPage)
        {
            // The 1-based page number becomes 0-based here, and the result reports currentPage + 1
            // to convert it back.
            StratifiedReport.SetCurrentPage(RowsPerPage, CurrentPage - 1);
            StratifiedReport.FillDataGrid();

            var Columns = new List<object>();
            foreach (DataColumn column in StratifiedReport.GridDataSet.Tables[0].Columns)
            {
                Columns.Add(column.ColumnName);
            }

            var CStyles = new List<object>();
            foreach (DataGridColumnStyle gridColumn in StratifiedReport.tableStyle.GridColumnStyles)
            {
                // Every grid column style is cast to DataGridTextBoxColumn. A format such as "N2"
                // yields "2", and a null or empty format yields null. Replace strips every "N", so
                // only formats of the form N plus digits give a bare number.
                string decimalsNum = (((DataGridTextBoxColumn)gridColumn).Format != null && ((DataGridTextBoxColumn)gridColumn).Format != "") ? ((DataGridTextBoxColumn)gridColumn).Format : null;
                decimalsNum = decimalsNum != null ? decimalsNum.Replace("N", "") : null;
                CStyles.Add(new { MappingName = gridColumn.MappingName, HeaderText = gridColumn.HeaderText, Decimals = decimalsNum });
            }

            // Each row becomes a list of values in the same column order as Columns, so clients
            // can pair them by index.
            var Rows = new List<object>();
            foreach (DataRow row in StratifiedReport.GridDataSet.Tables[0].Rows)
            {
                var Fields = new List<object>();
                foreach (DataColumn column in StratifiedReport.GridDataSet.Tables[0].Columns)
                {
                    Fields.Add(row[column]);
                }
                Rows.Add(Fields);
            }

            return new
            {
                ReportTitle = StratifiedReport.ReportTitle.Text,
                SourceData = StratifiedReport.SourceData.Text,
                DateCreated = StratifiedReport.DateCreated.Text,
                RowsInReport = StratifiedReport.RowsInReport.Text,
                RatesPer = StratifiedReport.RatesPer.Text,
                ReportSelector = StratifiedReport.ReportSelector.Text,
                rowsPerPage = StratifiedReport.rowsPerPage,
                currentPage = StratifiedReport.currentPage + 1,
                numPages = StratifiedReport.numPages,
                ColumnStyles = CStyles,
                Columns = Columns,
                Rows = Rows
            };            
        }

        /// <summary>
        /// If no report exists yet, a StratifiedReports is built with no filter. The log count is
        /// taken before the export, so only entries added by the export are inspected afterwards.
        /// </summary>
        public object ExportReport(string fileName, Target targetReport)
        {
            if (StratifiedReport == null)
            {
                global.Target = targetReport;
                StratifiedReport = new StratifiedReports();
            }
            int intMsgCount = logHandler.logMsgCount();
            StratifiedReport.ExportReport(fileName);
            if (logHandler.isErrorLog(intMsgCount, true))
            {
                string errorMsg = "";
                // Walks back from the newest log entry to the first new one and keeps the latest
                // Error or MessageBox text. Example: a count of 7 before and 10 after checks
                // indices 9, 8 and 7. If none matches, error is an empty string.
                for (int i = global.logMsg.Count - 1; i >= intMsgCount; i--)
                {
                    if (global.logMsg[i].logType == "Error"
                        || global.logMsg[i].logType == "MessageBox")
                    {
                        errorMsg = global.logMsg[i].logTxt;
                        break;
                    }
                }
                return new
                {
                    success = false,
                    error = errorMsg
                };
            }
            return new
            {
                success = true
            };
        }

        /// <summary>
        /// When isInitial is true, the target's list is reset to null so recording starts fresh;
        /// the call is then recorded as usual.
        /// </summary>
        public void RecordApis(Target targetReport, string _apiurl, JObject _apiparam, bool isInitial)
        {
            if (isInitial)
            {
                string targetName = (targetReport == Target.Area) ? "Area" : "Provider";
                if (_recordApi.ContainsKey(targetName))
                {
                    _recordApi[targetName] = null;
                }
                else
                {
                    _recordApi.Add(targetName, null);
                }
            }
            RecordApis(targetReport, _apiurl, _apiparam);
        }

        /// <summary>
        /// The key is created if absent, and RecordtoList receives the current list, possibly null.
        /// Whatever it returns replaces the stored list.
        /// </summary>
        public void RecordApis(Target targetReport, string _apiurl, JObject _apiparam = null)
        {
            string targetName = (targetReport == Target.Area) ? "Area" : "Provider";

            if (!_recordApi.ContainsKey(targetName))
            {
                _recordApi.Add(targetName, null);
            }
            _recordApi[targetName] = QUALANIX.Business.RecordAPICalls.RecordtoList(_recordApi[targetName], _apiurl, _apiparam);
        }

        /// <summary>
        /// resetReportTitile runs before the name check, so the recorded title is rewritten even
        /// when validation fails. Only null or "" names are rejected; a whitespace name passes.
        /// </summary>
        public object CreateTemplate(Target targetReport, string _tempName, string _tempDescript, string _filePath, bool isOverwrite)
        {
            string targetName = (targetReport == Target.Area) ? "Area" : "Provider";
            var _correctedRecordApis = resetReportTitile(targetReport, _recordApi);
            if (_tempName == "" || _tempName == null)
            {
                return new
                {
                    success = false,
                    message = "The template name can't be empty. Please enter a name of your template."
                };
            }
            // A target with a null or empty recording cannot produce a template.
            if (_correctedRecordApis[targetName] == null || 
                (_correctedRecordApis[targetName] != null && _correctedRecordApis[targetName].Count == 0))
            {
                return new
                {
                    success = false,
                    message = "System Error! No report setup is saved. Please go through the process and try again."
                };
            }

            return RecordAPICalls.CreateReportTemplate(targetName, _tempName, _tempDescript, _filePath, _correctedRecordApis[targetName], isOverwrite);
        }

        /// <summary>
        /// Finds the first recorded call whose url equals "API/AreaLevelReportService/SetOptions"
        /// or the Provider equivalent, compared case-insensitively. It sets Options.Title to
        /// "&lt;auto&gt;" so the template does not keep a fixed title. The dictionary passed in is
        /// the one returned, so the stored recording holds the change. A null Options leaves it
        /// untouched.
        /// </summary>
        private Dictionary<string, List<ApiService>> resetReportTitile(Target targetReport, Dictionary<string, List<ApiService>> _tempapiservices)
        {
            string targetName = (targetReport == Target.Area) ? "Area" : "Provider";
            String retrievingString = "API/" + targetName + "LevelReportService/SetOptions";
            foreach (ApiService api in _tempapiservices[targetName])
            {
                if (api.apiurl.Equals(retrievingString, StringComparison.OrdinalIgnoreCase))
                {
                    JObject value = api.apiparam["Options"].Value<JObject>();
                    if (value == null) { break; }
                    value["Title"] = "<auto>";
                    break;
                }
            }
            return _tempapiservices;
        }

        /// <summary>
        /// First finds which strat column report_list names "County"; if several rows match, the
        /// last one wins. It then reads the distinct values of that report_data column, excluding
        /// 'TOTAL', with a description from lookup_county. Example: County in strat_3_name makes
        /// the query use a.strat3. If no row names County, an empty list is returned.
        /// </summary>
        internal object GetCountiesFilterList()
        {
            List<Dictionary<string, object>> counties = new List<Dictionary<string, object>>();
            SqlConnection connection = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
            connection.Open();
            SqlCommand cmd = new SqlCommand(@"SELECT id, strat_1_name, strat_2_name, strat_3_name, strat_4_name, strat_5_name,
                                strat_6_name, strat_7_name, strat_8_name, strat_9_name, strat_10_name 
                                From report_list", connection);
            SqlDataReader reader = cmd.ExecuteReader();
            int? stratPos = null;
            while (reader.Read())
            {
                for (int i = 1; i <= global.MAXSTRATS; i++)
                {
                    if (!reader.IsDBNull(i) && reader.GetString(i).Equals("County", StringComparison.OrdinalIgnoreCase))
                    {
                        stratPos = i;
                        break;
                    }
                }
            }
            reader.Close();

            if (stratPos != null)
            {
                // By default the join is on fips_stco, and the description falls back to the raw
                // column value when no lookup row exists.
                string selectCommand = $@"SELECT DISTINCT a.strat{stratPos} as FIPS, ISNULL (b.fips_stco , a.strat{stratPos}) as Discription
                                            FROM report_data a Left JOIN lookup_county b ON a.strat{stratPos}=b.fips_stco
                                            where a.strat{stratPos}  <>'TOTAL' Order by Discription";

                // With geographic names shown, the join is on county_desc, and values missing from
                // the lookup are labelled "Unknown (value)".
                if (global.options.ShowGeoNames)
                {
                    selectCommand = $@"SELECT DISTINCT a.strat{stratPos} as FIPS, 
                                            ISNULL(b.county_desc, 'Unknown (' + CONVERT(varchar(10), a.strat{stratPos}) +')') as Discription  
                                            FROM report_data a Left JOIN lookup_county b ON a.strat{stratPos}=b.county_desc
                                            where a.strat{stratPos}  <>'TOTAL' Order by Discription";
                }

                // The same connection is reused, which is why the first reader is closed
                // beforehand: a SqlConnection without multiple active result sets allows only one
                // open reader.
                SqlCommand selectCmd = new SqlCommand(selectCommand, connection);
                reader = selectCmd.ExecuteReader();

                while (reader.Read())
                {
                    var c = new Dictionary<string, object>
                    {
                        { "FIPS", reader["FIPS"] },
                        { "Discription", reader["Discription"] }
                    };
                    counties.Add(c);
                }
                
                reader.Close();
            }
            connection.Close();
            return counties;
        }

        /// <summary>
        /// Get list of Indicators which are in the report data tabel
        /// </summary>
        /// <param name="targetReport"></param>
        /// <returns></returns>
        public object GetIndicatorsFilterList(Target targetReport)
        {
            // The inner join keeps only indicators present in both report_data and indicators.
            // DISTINCT leaves one entry per module, indicator number and name combination.
            SqlConnection connection = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
            connection.Open();

            //Getting Indicator numbers from report_data table
            SqlCommand cmdIndicaotors = new SqlCommand(@"SELECT DISTINCT a.module, a.indicator_number, name FROM 
                          report_data a JOIN indicators b ON a.module = b.module and a.indicator_number=b.indicator_number", connection);
            SqlDataReader reader = cmdIndicaotors.ExecuteReader();           
            List<Dictionary<string, object>> indicators = new List<Dictionary<string, object>>();
            while (reader.Read())
            {
                var i = new Dictionary<string, object>
                {
                    { "module", reader["module"] },
                    { "indicator_number", reader["indicator_number"] },
                    { "name", reader["name"] }
                };
                indicators.Add(i);
            }

            reader.Close();
            connection.Close();
            return indicators;
        }

        /// <summary>
        /// Uses the same strat-column lookup as the county list, this time for "Hospital ID"; the
        /// last matching row wins. The inner join drops ids missing from lookup_hospital.
        /// </summary>
        internal object GetHospitalsFilterList()
        {
            List<Dictionary<string, object>> hospitals = new List<Dictionary<string, object>>();
            SqlConnection connection = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
            connection.Open();
            SqlCommand cmd = new SqlCommand(@"SELECT id, strat_1_name, strat_2_name, strat_3_name, strat_4_name, strat_5_name,
                                strat_6_name, strat_7_name, strat_8_name, strat_9_name, strat_10_name 
                                From report_list", connection);
            SqlDataReader reader = cmd.ExecuteReader();
            int? stratPos = null;
            while (reader.Read())
            {
                for (int i = 1; i <= global.MAXSTRATS; i++)
                {
                    if (!reader.IsDBNull(i) && reader.GetString(i).Equals("Hospital ID", StringComparison.OrdinalIgnoreCase))
                    {
                        stratPos = i;
                        break;
                    }
                }
            }
            reader.Close();

            if (stratPos != null)
            {
                // Ordering by id length first makes numeric-looking ids sort naturally: for
                // example "9" comes before "10", which plain string order would reverse.
                string selectCommand = $@"SELECT DISTINCT a.strat{stratPos} as hospid, b.hospstco, b.name, Len(b.hospid) as idLen 
                                            FROM report_data a JOIN lookup_hospital b ON a.strat{stratPos}=b.hospid Order by idLen, hospid";

                SqlCommand selectCmd = new SqlCommand(selectCommand, connection);
                reader = selectCmd.ExecuteReader();

                while (reader.Read())
                {
                    var h = new Dictionary<string, object>
                    {
                        { "hospid", reader["hospid"] },
                        { "hospstco", reader["hospstco"] },
                        { "name", reader["name"] }
                    };
                    hospitals.Add(h);
                }

                // The second reader is closed before the connection; with no matching column, an
                // empty list is returned.
                reader.Close();
            }
            connection.Close();
            return hospitals;
        }

    }
}
