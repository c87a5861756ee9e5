/*
 * Content for a quick report on one input file: its name and record count, a has_poa_flags text,
 * two footers and two row lists. ProviderSection rows carry numerator, denominator, rate and
 * pop_rate, while AreaSection rows carry only numerator and pop_rate. Every figure is kept as a
 * string, not a number.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace QUALANIX.Models {
    public class QuickReportVariables {
        public string filename { get; set; }
        public int number_of_records { get; set; }
        public string has_poa_flags { get; set; }
        public string Providerfooter { get; set; }
        public string Areafooter { get; set; }
        public List<ProviderSection> provider_section { get; set; }
        public List<AreaSection> area_section { get; set; }
    }
    public class ProviderSection {
        public string indicator { get; set; }
        public string name { get; set; }
        public string numerator { get; set; }
        public string denominator { get; set; }
        public string rate { get; set; }
        public string pop_rate { get; set; }
    }
    public class AreaSection {
        public string indicator { get; set; }
        public string name { get; set; }
        public string numerator { get; set; }
        public string pop_rate { get; set; }

    }
} 
