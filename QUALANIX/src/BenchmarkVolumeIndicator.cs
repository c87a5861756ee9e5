/*
 * A Windows Forms user control that shows one row of a benchmark table: four read-only labels
 * (indicator name, hospital count, hospital mean, literature range) and two editable text boxes
 * for the lower and upper bounds. The public constructor fills every field once the child controls
 * exist. AlignColumns lines each child up under a matching header label in the parent. ValidInput
 * checks that both boxes parse as a short. Callers should call it before the two getters, because
 * the getters throw on text that does not parse.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// This component is the input control for a benchmark volume indicator.
    /// It shows the hospital and literature info, and allows user
    /// input for the final upper and lower bounds.
    /// </summary>
    public class BenchmarkVolumeIndicator : UserControl
    {
        /// <summary>
        /// Stored only for the owner of the control; nothing in this class reads it.
        /// </summary>
        public int id; // save the id of the indicator for processing

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label IndicatorName;
        private System.Windows.Forms.Label HospCount;
        private System.Windows.Forms.Label HospMean;
        private System.Windows.Forms.Label LitRange;
        /// <summary>
        /// The bound boxes are public so the owning form can read or set their text directly; the
        /// designer limits each to five characters.
        /// </summary>
        public System.Windows.Forms.TextBox LowerBound;
        public System.Windows.Forms.TextBox UpperBound;

        /// <summary>
        /// The parameterless constructor only builds the child controls, so code outside the class
        /// must use the full constructor, which fills every field.
        /// </summary>
        private BenchmarkVolumeIndicator()
        {
            InitializeComponent();
        }


        public BenchmarkVolumeIndicator(
            int id,
            string indicator,
            int hospCount,
            float hospMean,
            string litRange,
            int lowBound,
            int upperBound)
        {
            // This has to run first, because the label and text box fields stay null until
            // InitializeComponent creates them.
            InitializeComponent();
            this.id = id;
            IndicatorName.Text = indicator;
            HospCount.Text = hospCount.ToString();
            // float.ToString formats with the current culture, so 12.5 shows as "12,5" where the
            // comma is the decimal mark.
            HospMean.Text = hospMean.ToString();
            LitRange.Text = litRange.ToString();
            LowerBound.Text = lowBound.ToString();
            UpperBound.Text = upperBound.ToString();
        }

        /// <summary>
        /// Column alignment isn't done well by this control, so we align it to match
        /// the header above it.
        /// </summary>
        /// <param name="IndicatorHeader"></param>
        /// <param name="HospCountHeader"></param>
        /// <param name="HospMeanHeader"></param>
        /// <param name="LitRangeHeader"></param>
        /// <param name="LowBoundHeader"></param>
        /// <param name="UpperBoundHeader"></param>
        public void AlignColumns(
            Label IndicatorHeader,
            Label HospCountHeader, Label HospMeanHeader, Label LitRangeHeader,
            Label LowBoundHeader, Label UpperBoundHeader)
        {
            // The designer places the children at y values of 3, 1 and 0; after this call all six
            // share HospCount's y of 1.
            int labelY = HospCount.Location.Y; // y is constant across all of them
            // Header x values are in the parent's coordinates, and subtracting this control's x
            // turns them into child coordinates: a header at x=500 with the control at x=20 puts
            // the child at x=480.
            int xOrigin = this.Location.X;

            IndicatorName.Location = new Point(IndicatorHeader.Location.X - xOrigin, labelY);
            HospCount.Location     = new Point(HospCountHeader.Location.X - xOrigin, labelY);
            HospMean.Location      = new Point(HospMeanHeader.Location.X - xOrigin, labelY);
            LitRange.Location      = new Point(LitRangeHeader.Location.X - xOrigin, labelY);
            LowerBound.Location    = new Point(LowBoundHeader.Location.X - xOrigin, labelY);
            UpperBound.Location    = new Point(UpperBoundHeader.Location.X - xOrigin, labelY);

            // Widths are copied from the headers, and every child gets IndicatorName's height.
            int sizeY = IndicatorName.Height;
            IndicatorName.Size  = new Size(IndicatorHeader.Size.Width, sizeY);
            HospCount.Size      = new Size(HospCountHeader.Size.Width, sizeY);
            HospMean.Size       = new Size(HospMeanHeader.Size.Width, sizeY);
            LitRange.Size       = new Size(LitRangeHeader.Size.Width, sizeY);
            LowerBound.Size     = new Size(LowBoundHeader.Size.Width, sizeY);
            UpperBound.Size     = new Size(UpperBoundHeader.Size.Width, sizeY);
        }

        /// <summary>
        /// These routines are used in the processing in the main form
        /// to get information from the control.
        /// </summary>
        /// <returns></returns>
        public bool ValidInput()
        {
            // short.Parse accepts only -32768 to 32767, so empty text, "abc", or "40000" (which
            // fits the five-character limit) throws and returns false.
            try
            {
                short.Parse(LowerBound.Text);
                short.Parse(UpperBound.Text);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This only gets called if the input is valid.
        /// </summary>
        /// <returns></returns>
        public short GetLbParmOrThrowException()
        {
            // Int16 is the same type as short; unvalidated text throws FormatException or
            // OverflowException here.
            return Int16.Parse(LowerBound.Text);
        }

        /// <summary>
        /// This only gets called if the input is valid.
        /// </summary>
        /// <returns></returns>
        public short GetUbParmOrThrowException()
        {
            return short.Parse(UpperBound.Text);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.IndicatorName = new System.Windows.Forms.Label();
            this.HospCount = new System.Windows.Forms.Label();
            this.HospMean = new System.Windows.Forms.Label();
            this.LitRange = new System.Windows.Forms.Label();
            this.LowerBound = new System.Windows.Forms.TextBox();
            this.UpperBound = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // IndicatorName
            // 
            this.IndicatorName.Location = new System.Drawing.Point(3, 3);
            this.IndicatorName.Name = "IndicatorName";
            this.IndicatorName.Size = new System.Drawing.Size(141, 23);
            this.IndicatorName.TabIndex = 0;
            this.IndicatorName.Text = "Indicator Name";
            // 
            // HospCount
            // 
            this.HospCount.Location = new System.Drawing.Point(168, 1);
            this.HospCount.Name = "HospCount";
            this.HospCount.Size = new System.Drawing.Size(54, 23);
            this.HospCount.TabIndex = 1;
            this.HospCount.Text = "999";
            // 
            // HospMean
            // 
            this.HospMean.Location = new System.Drawing.Point(228, 1);
            this.HospMean.Name = "HospMean";
            this.HospMean.Size = new System.Drawing.Size(54, 23);
            this.HospMean.TabIndex = 2;
            this.HospMean.Text = "999";
            // 
            // LitRange
            // 
            this.LitRange.Location = new System.Drawing.Point(301, 1);
            this.LitRange.Name = "LitRange";
            this.LitRange.Size = new System.Drawing.Size(73, 23);
            this.LitRange.TabIndex = 3;
            this.LitRange.Text = "999 - 999";
            // 
            // LowerBound
            // 
            this.LowerBound.Location = new System.Drawing.Point(427, 0);
            this.LowerBound.MaxLength = 5;
            this.LowerBound.Name = "LowerBound";
            this.LowerBound.Size = new System.Drawing.Size(80, 21);
            this.LowerBound.TabIndex = 4;
            // 
            // UpperBound
            // 
            this.UpperBound.Location = new System.Drawing.Point(534, 1);
            this.UpperBound.MaxLength = 5;
            this.UpperBound.Name = "UpperBound";
            this.UpperBound.Size = new System.Drawing.Size(80, 21);
            this.UpperBound.TabIndex = 5;
            // 
            // BenchmarkVolumeIndicator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.UpperBound);
            this.Controls.Add(this.LowerBound);
            this.Controls.Add(this.LitRange);
            this.Controls.Add(this.HospMean);
            this.Controls.Add(this.HospCount);
            this.Controls.Add(this.IndicatorName);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "BenchmarkVolumeIndicator";
            this.Size = new System.Drawing.Size(634, 24);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
