using System;
using System.IO;
using System.Drawing.Imaging;
using Itenso.Rtf;
using Itenso.Rtf.Parser;
using Itenso.Rtf.Interpreter;
using Itenso.Rtf.Support;
using Itenso.Rtf.Converter.Image;
using Itenso.Rtf.Converter.Html;

namespace QUALANIX.RrfToHtml
{
    /// <summary>
    /// Turns RTF help text into HTML. The log file names are optional; when null or empty, no
    /// logging happens.
    /// </summary>
    public static class RtfConverter {
        public static string ParserLogFileName { get; set; }
        public static string InterpreterLogFileName { get; set; }
        /// <summary>
        /// Returns an empty string when parsing yields no root group. Images are converted to
        /// scaled JPEGs.
        /// </summary>
        public static string ConvertRtfToHtmlByFileName(string fileName)
        {
            // 1) RTF parsing
            IRtfGroup rtfStructure = ParseRtf(fileName);
            if (rtfStructure == null)
            {
                return string.Empty;
            } // if

            // 2) RTF interpretation

            // feed in a listener for converting images
            RtfImageConvertSettings imageConvertSettings = new RtfImageConvertSettings(
                new RtfVisualImageAdapter(ImageFormat.Jpeg));
            imageConvertSettings.ScaleImage = true;
            RtfImageConverter imageConverter = new RtfImageConverter(imageConvertSettings);

            // custom interpreter listener 
            IRtfInterpreterListener fileLoggerListener = ( string.IsNullOrEmpty( InterpreterLogFileName ) ? null :
                new RtfInterpreterListenerFileLogger( InterpreterLogFileName ) );
            IRtfInterpreterSettings interpreterSettings = new RtfInterpreterSettings();
            IRtfDocument rtfDocument = RtfInterpreterTool.BuildDoc(rtfStructure,
                interpreterSettings, fileLoggerListener, imageConverter);

            // 3) convert the RTF document to HTML

            // you can convert the entire document as well as smaller sections, like a single word for example
            RtfHtmlConvertSettings convertSettings = new RtfHtmlConvertSettings();
            convertSettings.ConvertScope = RtfHtmlConvertScope.Content;
            RtfHtmlConverter htmlConverter = new RtfHtmlConverter(rtfDocument, convertSettings);
            string html = htmlConverter.Convert();
            return html;
        }
        // ------------------------------------------------------------------------
        public static string ConvertRtfToHtml(string rtfText)
        {
     
            // 2) RTF interpretation
            IRtfDocument rtfDocument = RtfInterpreterTool.BuildDoc(rtfText
                                                                .Replace("\\tab", "[tab]"));

            // 3) convert the RTF document to HTML

            // you can convert the entire document as well as smaller sections, like a single word for example
            RtfHtmlConvertSettings convertSettings = new RtfHtmlConvertSettings();
            convertSettings.ConvertScope = RtfHtmlConvertScope.Content;
            RtfHtmlConverter htmlConverter = new RtfHtmlConverter(rtfDocument, convertSettings);
            string html = htmlConverter.Convert();
            html = replaceChars(html);
            return html;
        }
        private static IRtfGroup ParseRtf(string fileName)
        {
            IRtfGroup structureRoot;
            // The file is opened with FileShare.ReadWrite so a file that another program still has
            // open can be read.
            using (FileStream rtfStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // the structure builder implements RtfParserListenerStructureBuilder to get the structure
                RtfParserListenerStructureBuilder structureBuilder = new RtfParserListenerStructureBuilder();
                RtfParser parser = new RtfParser(structureBuilder);
                // reconfigure default settings
                parser.IgnoreContentAfterRootGroup = true;
                if( !string.IsNullOrEmpty( ParserLogFileName ) ) {
                    // add a logger that will write to the specified file
                    parser.AddParserListener( new RtfParserListenerFileLogger( ParserLogFileName ) );
                }
                // ignore content after the root group is closed

                // source can also be a file name or a string
                parser.Parse(new RtfSource(rtfStream));
                // the result
                structureRoot = structureBuilder.StructureRoot;
            }
            return structureRoot;
        }
        /// <summary>
        /// Expands bracket markers from the RTF into HTML spans. [c_set] opens a span tag and
        /// leaves it unclosed; [/c_subset] closes the tag, so the two must appear in that order.
        /// </summary>
        private static string replaceChars(string htmlTxt)
        {
            return htmlTxt
                .Replace("[tab]", "<span style=\"margin-right: 20px; margin-left: 20px;\">&nbsp;</span>")
                .Replace("[li900]", "<span style=\"margin-right: 25px; margin-left: 25px;\">&nbsp;</span>")
                .Replace("[li1800]", "<span style=\"margin-right: 35px; margin-left: 35px;\">&nbsp;</span>")
                .Replace("[sLabel]", "<span style=\"display: inline-block; width: 100px;\">")
                .Replace("[/sLabel]", "</span>")
                .Replace("[sLLabel]", "<span style=\"display: inline-block; width: 140px;\">")
                .Replace("[/sLLabel]", "</span>")
                .Replace("[sValue]", "<span style=\"display: inline-block; width: 30px;\">")
                .Replace("[/sValue]", "</span>")
                .Replace("[sMValue]", "<span style=\"display: inline-block; width: 70px;\">")
                .Replace("[/sMValue]", "</span>")
                .Replace("[sLValue]", "<span style=\"display: inline-block; width: 120px;\">")
                .Replace("[/sLValue]", "</span>")
                .Replace("[c_set]", "<span class=\"codeSetSpan\" style=\"cursor: pointer;\"")
                .Replace("[/c_subset]", ">")
                .Replace("[/c_set]", "</span>");
        }
    }
}
