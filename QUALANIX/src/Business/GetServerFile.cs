/*
 * Lists the .json files in a subfolder of TestFramework beside the running assembly, returning
 * each name with f + name as its source; f is prepended as given, so "cases/" and a.json give
 * "cases/a.json".
 */
using QUALANIX.Models;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace QUALANIX.Business
{
    public class GetServerFile
    {
       
        public ServerFile[] getFilesInFolder(string f)
        {
            String[] mylist = Directory.GetFiles(Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TestFramework/"),f), "*.json").Select(path => Path.GetFileName(path)).ToArray();

            ServerFile[] myfiles = new ServerFile[mylist.Length];
            for (int i = 0; i < mylist.Length; i++)
            {
                myfiles[i] = new ServerFile() { FileName = mylist[i], FileSrc = f + mylist[i] };

            }

            return myfiles;
        }

    }





}
