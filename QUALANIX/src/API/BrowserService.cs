/*
 * Exposes file-system browsing to the web page. Each method reads a path or options from the
 * posted JSON body, matching keys case-insensitively. It hands them to a new Business.Browser and
 * returns that object's answer unchanged. OpenFileBrowser falls back to the drive list whenever no
 * usable folder is given. GetFile, IsFile and IsFolder return null or false when the body or its
 * filePath key is missing. All four methods carry SkipRecording = true.
 */
using System;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using QUALANIX.Models;

namespace QUALANIX.API
{
    [QualanixService]
    public class BrowserService
    {
        [QualanixAPI(SkipRecording = true)]
        public BrowseredFolder OpenFileBrowser(JObject postParams = null)
        {
            // A new Business.Browser is created on every call instead of being kept in a field of
            // this service.
            Business.Browser bz = new Business.Browser();
            
            if (postParams != null)
            {
                JToken selectdir = postParams.GetValue("selectdir", StringComparison.OrdinalIgnoreCase);
                // A missing key gets a default: "Name" for the sort field and "Ascent" for the
                // sort type. Each present key is looked up twice, once to test it for null and
                // once to read it.
                string sortFiled = postParams.GetValue("sortFiled", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("sortFiled", StringComparison.OrdinalIgnoreCase).Value<string>() : "Name";
                string sortType = postParams.GetValue("sortType", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("sortType", StringComparison.OrdinalIgnoreCase).Value<string>() : "Ascent";

                if(selectdir != null)
                {
                    string dir = selectdir.Value<string>();
                    // A null or empty folder, or "this pc" in any letter case (so "This PC" from
                    // the page), returns the drive list. Any other string is listed with the
                    // chosen sort field and sort type.
                    if (dir != null && dir != "" && dir.ToLower() != "this pc")
                        return bz.GetAllItemsInDir(dir, sortFiled, sortType);
                    else
                        return bz.GetDiskDriver();
                }
                else
                {
                    // A body without a selectdir key also gets the drive list, the same as no body
                    // at all.
                    return bz.GetDiskDriver();
                }
            }
            else
            {
                return bz.GetDiskDriver();
            }
        }

        [QualanixAPI(SkipRecording = true)]
        public BrowseredItem GetFile(JObject postParams = null)
        {
            Business.Browser bz = new Business.Browser();

            if (postParams != null)
            {
                JToken filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase);
                if (filePath != null)
                {
                    return bz.GetFile(filePath.Value<string>());
                }
                else
                {
                    // A missing filePath gives null rather than an error model, so the caller must
                    // handle a null result.
                    return null;
                }
            }
            return null;
        }


        [QualanixAPI(SkipRecording = true)]
        public bool IsFile(JObject postParams = null)
        {
            Business.Browser bz = new Business.Browser();

            if (postParams != null)
            {
                JToken filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase);
                if (filePath != null)
                {
                    // Only a present filePath reaches the business check, so false means either
                    // "not a file" or "no path given".
                    return bz.IsFile(filePath.Value<string>());
                }
            }
            return false;
        }

        [QualanixAPI(SkipRecording = true)]
        public bool IsFolder(JObject postParams = null)
        {
            Business.Browser bz = new Business.Browser();

            if (postParams != null)
            {
                JToken filePath = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase);
                if (filePath != null)
                {
                    // False is equally returned for a missing body or key, so it cannot tell "not
                    // a folder" apart from "no path sent".
                    return bz.IsFolder(filePath.Value<string>());
                }
            }
            return false;
        }

    }
}
