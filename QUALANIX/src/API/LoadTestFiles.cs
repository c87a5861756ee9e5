/*
 * Lists the test unit files under testapp/testunits/ and overwrites them with JSON posted back
 * from the client. saveResult turns the posted lists array into RootObject values and hands each
 * one, with its index, to updateJson. updateJson lists the folder again and writes to the file at
 * that same index. Results are therefore matched to files only by the order of the folder listing.
 */
using QUALANIX.Business;
using QUALANIX.Models;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Reflection;

namespace QUALANIX.API
{
    [QualanixService]
    public class loadTestFiles
    {
        private static GetServerFile _serverFiles = new GetServerFile();

        [QualanixAPI]
        public ServerFile[] GetFiles()
        {
            return _serverFiles.getFilesInFolder("testapp/testunits/");
        }

        [QualanixAPI]
        public object saveResult(JObject postParams)
        {
            RootObject[] lists = postParams.GetValue("lists", StringComparison.OrdinalIgnoreCase).ToObject<RootObject[]>();
            try
            {
                for (int i = 0; i < lists.Length; i++)
                {
                    updateJson(lists[i], i);
                }
                return new { isSuccess = true, message = "sucessful" };
            }
            catch (Exception e)
            {
                return new { isSuccess = false, message = e.Message };
            }
        }

        private static void updateJson(object data, int index)
        {
            // If lists has more entries than the folder has files, this indexing throws.
            // saveResult catches the exception, but the earlier files are already written by then.
            ServerFile[] _files = _serverFiles.getFilesInFolder("testapp/testunits/");

            string _path = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
              "TestFramework/"), _files[index].FileSrc);

            string json = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);

            File.WriteAllText(_path, json);
        }
    }
}
