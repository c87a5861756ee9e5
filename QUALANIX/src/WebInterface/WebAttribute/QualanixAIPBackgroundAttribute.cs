using System;
using QUALANIX.riskadj;

namespace QUALANIX.WebInterface.WebAttribute
{
    /// <summary>
    /// Marks an API method that runs in the background. ProgressAPI holds the name of the API that
    /// reports its progress.
    /// </summary>
    class QualanixAIPBackgroundAttribute : Attribute
    {
        public string ProgressAPI;
      
    }

    /// <summary>
    /// Names the response properties that a progress API fills: the percent done and the error
    /// flag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    class QualanixAPIProgressStatusAttribute : Attribute
    {
        public string ProgressPercent = "ProgressPercent";
        public string hasError = "hasError";
    
    }

        ///<summary>
        ///This attribute is used to flag any API function
        ///SKipRecording is set at the flag of QualanixAPI such as auto script
        ///hasError refer to the flag of hasError at the response 
        ///<summary>
        [AttributeUsage(AttributeTargets.Method)]
        class QualanixAPIAttribute : Attribute
        {
            /// <summary>
            /// When true, calls to this API are not recorded, as with the auto script.
            /// </summary>
            public bool SkipRecording;
            /// <summary>
            /// Name of the response property that signals failure.
            /// </summary>
            public string hasError = "hasError";
        }
   
    /// <summary>
    /// This attribute is used to flag an API scripting 
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    class QualanixServiceAttribute : Attribute
    {
      

    }
}
