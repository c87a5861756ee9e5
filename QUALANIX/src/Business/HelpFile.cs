using QUALANIX.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Type = System.Type;

namespace QUALANIX.Business
{
    /// <summary>
    /// This class is designed for processing client code.
    /// 
    /// ===== THE FUNCTION USED INSIDE THIS CLASS =====
    /// 
    /// 1. You are not alloowed to create any UI object inside UI project!
    /// 
    /// "Control.FromHandle((IntPtr)(int)wb.Handle)" used FromHandle will return a RefClass object, whose type is System.__ComObject.
    /// But it should be a DLL object, not a COM object which cannot cast into a parent WinForm, you get an INVALID CAST exception post cast object.
    /// 
    /// The FromHandle(IntPtr) method is deprecated because it does not work with complex host-control associations such as subclassing.
    /// Although the preferred alternative to FromHandle is to use the appropriate control with a specific handle,
    /// there are situations where you do not know what the control is.
    /// 
    /// 2. Pass all response message to body WcfService.cs.
    /// </summary>

    public class HelpFile
    {
        private static Object _lock = new Object();
        private static HelpFile helpFileInstance = null;
        /// <summary>
        /// Lazily creates one shared instance under a lock, so the lookup file is read once per
        /// process.
        /// </summary>
        public static HelpFile GetInstance()
        {
            lock (_lock)
            {
                if (helpFileInstance == null)
                {
                    helpFileInstance = new HelpFile();
                }
            }
            return helpFileInstance;
        }

        // Navigation anchor lookup table;
        private Dictionary<String, String> helpLookUp = new Dictionary<string, string>();

        /// <summary>
        /// Reads helplookup.csv from ui\resources under the entry assembly's folder; if the file is
        /// missing, the table stays empty and every topic falls back to the default page.
        /// </summary>
        public HelpFile()
        {
            // Read in global lookup table
            string filePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), @"ui\resources\helplookup.csv");
            if (File.Exists(filePath))
            {
                StreamReader sr = new StreamReader(filePath);

                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    List<string> tokens = line.Split(',').ToList();
                    // Only lines with exactly one comma are used, so a page name that contains a
                    // comma is skipped. Keys are upper-cased and a later duplicate overwrites an
                    // earlier one.
                    if (tokens.Count == 2)
                    {
                        if (helpLookUp.ContainsKey(tokens[0].ToUpper()))
                        {
                            helpLookUp[tokens[0].ToUpper()] = tokens[1];
                        }
                        else
                        {
                            helpLookUp.Add(tokens[0].ToUpper(), tokens[1]);
                        }
                    }
                }
                sr.Close();
            }
        }

        /// <summary>
        /// This method open Help document and jump to specified page
        /// </summary>
        /// <param name="navAnchor"></param>
        /// <returns></returns>
        public BaseModel OpenHelpDoc(string navAnchor)
        {
            BaseModel result = new BaseModel();
            // Keys were stored upper-cased, so callers must pass an upper-case anchor or they will
            // get Background.html.
            string helpURL = (helpLookUp.ContainsKey(navAnchor) ? helpLookUp[navAnchor] : "Background.html");
            // Without the help file there is nothing to show (Mono's viewer would ask in a modal box).
            if (!File.Exists(@global.helpURL))
            {
                result.Message = "The help file " + @global.helpURL + " is not found; help page " + helpURL + " cannot be shown.";
                return result;
            }
            var handle = @global._currentWebView.Handle;
            System.Windows.Forms.Control owner = System.Windows.Forms.Control.FromHandle(handle);
            System.Windows.Forms.Help.ShowHelp(owner, @global.helpURL, helpURL);
            result.ResultCode = EResultCode.OK;
            return result;
        }
    }
}
