/*
 * Collects the column setup a data load needs: the full column list, a lookup of dataset columns,
 * DRG, MDC, ICD version and date column references copied from the import process, and slot arrays
 * for diagnoses, procedures, procedure days and POA flags. The slot arrays let the bulk loader
 * fetch the column for slot n directly.
 */
using System.Collections;
using QUALANIX.Models;

namespace QUALANIX.Business.DataLoad
{
    public class DataLoaderConfiguration
    {
        public bool UseAprDrg;
        public bool NoPOA;

        public readonly Hashtable DatasetColumns;
        public readonly Column[] Columns;
        public readonly Column[] ProcedureColumns;
        public readonly Column[] ProcedureDayColumns;
        public readonly Column[] DiagnosisColumns;
        public readonly Column[] DiagnosisPOAColumns;

        public readonly Column DrgColumnInfo;
        public readonly int DrgColumnIndex;
        public readonly Column DrgVerColumnInfo;
        public readonly int DrgVerColumnIndex;
        public readonly Column MsdrgColumnInfo;
        public readonly Column IcdVersionColumnInfo;

        public readonly int DYearColumnIndex;
        public readonly int DQtrColumnIndex;
        public readonly int MdcColumnIndex;
        public readonly Column XRiskMortColumnInfo;

        public DataLoaderConfiguration(FileImportProcess.WDataLoad parent, Column[] columns, Hashtable datasetColumns)
        {
            DrgColumnInfo = parent.drgColumn;
            DrgColumnIndex = parent.drgColumnNum;
            DrgVerColumnInfo = parent.drgverColumn;
            DrgVerColumnIndex = parent.drgverColumnNum;
            MsdrgColumnInfo = parent.msdrgColumn;
            MdcColumnIndex = parent.mdcColumnNum;
            IcdVersionColumnInfo = parent.icdverColumn;
            DYearColumnIndex = parent.dyearColumn;
            DQtrColumnIndex = parent.dqtrColumn;
            MdcColumnIndex = parent.mdcColumnNum;
            // The Hashtable indexer returns null for a missing key, so this field is null when the
            // dataset has no such column.
            XRiskMortColumnInfo = (Column)datasetColumns["XPR-DRG Risk of Mortality"];

            Columns = columns;
            DatasetColumns = datasetColumns;

            // Each array has one extra entry so slot numbers 1 to the maximum index it directly;
            // entry 0 stays null.
            ProcedureDayColumns = new Column[global.MAXPROCS + 1];
            ProcedureColumns = new Column[global.MAXPROCS + 1];
            DiagnosisPOAColumns = new Column[global.MAXDIAGS + 1];
            DiagnosisColumns = new Column[global.MAXDIAGS + 1];

            for (int n = 0; n <= global.MAXPROCS; ++n)
            {
                ProcedureDayColumns[n] = null;
                ProcedureColumns[n] = null;
            }

            for (int n = 0; n <= global.MAXDIAGS; ++n)
            {
                DiagnosisColumns[n] = null;
                DiagnosisPOAColumns[n] = null;
            }

            // Each column lands in at most one array, tested in the order diagnosis, procedure,
            // procedure day, POA. Numbers of 0 or less or above the maximum are ignored, and a
            // later column with the same number replaces an earlier one. For example, a column
            // with dxNum 4 fills DiagnosisColumns[4].
            foreach (Column column in columns)
            {
                if (column.dxNum > 0 && column.dxNum <= global.MAXDIAGS)
                    DiagnosisColumns[column.dxNum] = column;
                else if (column.prNum > 0 && column.prNum <= global.MAXPROCS)
                    ProcedureColumns[column.prNum] = column;
                else if (column.prdayNum > 0 && column.prdayNum <= global.MAXPROCS)
                    ProcedureDayColumns[column.prdayNum] = column;
                else if (column.dxPOANum > 0 && column.dxPOANum <= global.MAXDIAGS)
                    DiagnosisPOAColumns[column.dxPOANum] = column;
            }
        }
    }
}
