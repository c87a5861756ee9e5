/*
 * Turns macro recording and advanced logging on and off. Start opens a writer to a fixed file in a
 * temp folder under the user app-data directory, stores it in global state and sets a global flag.
 * Each Stop clears its flag, closes the writer its Start stored, and returns the file path, so
 * Start must be called first.
 */
using System;
using System.IO;
using QUALANIX.WinQI.Common;

namespace QUALANIX.Business
{
    /// <summary>
    /// Contains functions to log and replicate
    /// </summary>
    public class RecordAndPlay
    {
        /// <summary>
        /// Start recording all loads and selections
        /// </summary>
        public Boolean StartRecording(){
            string tempDirPath = Path.Combine(global.UserAppDataFiles, "temp");
            if (!Directory.Exists(tempDirPath))
            {
                Directory.CreateDirectory(tempDirPath);
            }
            // Every recording uses the same file path, and a new StreamWriter overwrites the file,
            // so starting again replaces the previous recording.
            global.autoFilePath = Path.Combine(tempDirPath, "automationFile.auto");
            global.autmationFile = new StreamWriter(global.autoFilePath);
            global.isRecording = true;
            return true;
        }

        /// <summary>
        /// Stop recording and return the filepath created with record
        /// </summary>
        public string StopRecording(){
            global.isRecording = false;
            global.autmationFile.Close();
            // Returns the path so the caller can pick up the finished recording.
            return global.autoFilePath;
        }

        public Boolean StartAdvancedLog(){
            string tempDirPath = Path.Combine(global.UserAppDataFiles, "temp");
            if (!Directory.Exists(tempDirPath))
            {
                Directory.CreateDirectory(tempDirPath);
            }
            global.advLogFilePath = Path.Combine(tempDirPath, "advancedLog.log");
            // As with recording, each start truncates the same advancedLog.log file.
            global.advLogFile = new StreamWriter(global.advLogFilePath);
            global.islogging = true;
            global.Logger.Log(string.Format("-----Start Advanced Logging at: {0}-----", DateTime.Now.ToString()));
            return true;
        }

        public string StopAdvancedLog(){
            global.islogging = false;
            global.advLogFile.Close();
            // The stop marker is logged only after islogging is cleared and the file is closed.
            global.Logger.Log("-----Stop Advanced Logging-----");
            return global.advLogFilePath;
        }

    }
}
