using Microsoft.Practices.Unity;
using QUALANIX.WinQI.DbLoader.StatusUI;
using System;
using System.Collections.Generic;

namespace QUALANIX.WinQI.DbLoader.Actions.Framework
{
    /// <summary>
    /// One action of the database loader: it is configured with the options its line in the
    /// loader's list gives, then runs its steps in order.
    /// </summary>
    public interface IAction
    {
        void Configure(UnityContainer di, Dictionary<string, string> options);

        IEnumerable<ActionStep> GetSteps();
    }

    /// <summary>
    /// A step of an action and the caption shown while it runs.
    /// </summary>
    public class ActionStep
    {
        public ActionStep(Action<IProgress> step, string caption)
        {
            Step = step;
            Caption = caption;
        }

        public Action<IProgress> Step { get; private set; }

        public string Caption { get; private set; }
    }
}

namespace QUALANIX.WinQI.DbLoader.StatusUI
{
    /// <summary>
    /// What a running step may report its progress to.
    /// </summary>
    public interface IProgress
    {
        void Report(string message);
    }
}
