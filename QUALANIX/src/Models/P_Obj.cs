/*
 * Plain shapes for logging and task scripts. A RootObject holds named Tasks, and each Task holds a
 * list of TaskConfig steps that name an API, its type, its parameters and an expected result.
 * LogMsg pairs a log type with text.
 */
using System.Collections.Generic;

namespace QUALANIX.Models
{
    public class LogMsg {
        public string logType { get; set; }
        public string logTxt { get; set; }
    }


    public class Params
    {
        public int a { get; set; }
        public int b{ get; set; }
        public string msg { get; set; }

    }


    public class TaskConfig
    {
        public int step { get; set; }
        public string stepName { get; set; }
        public int stepStatus { get; set; }
        public string taskApi { get; set; }
        public string apiType { get; set; }
        /// <summary>
        /// Both of these are typed as object, so readers must check or cast the value held.
        /// </summary>
        public object expectResult { get; set; }
        public object _params { get; set; }
        
    }

    public class Task
    {
        public string taskName { get; set; }
        public int taskStatus { get; set; }
        public string taskDescription { get; set; }
        public List<TaskConfig> taskConfig { get; set; }

        /// <summary>
        /// Selected and Disable appear on both Task and RootObject, so each level keeps its own
        /// state.
        /// </summary>
        public bool Selected { get; set; }
        public bool Disable { get; set; }

    }

    public class RootObject
    {
        public string name { get; set; }
        public int status { get; set; }
        public List<Task> tasks { get; set; }

        public bool Selected { get; set; }
        public string Percentage { get; set; }
        public bool Disable { get; set; }
    }
}
