using QUALANIX.Business;
using System.Windows.Forms;

namespace QUALANIX.Models
{
    public class BaseModel
    {
        /// <summary>
        /// Parameterless constructor for serializers.
        /// </summary>
        public BaseModel()
        {
            
        }
        public BaseModel(EResultCode code, string message="")
        {
            ResultCode = code;
            Message = message;
        }

        public EResultCode ResultCode { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Clears the global errors and warnings, which are shared by every request.
        /// </summary>
        public void ClearResults()
        {
            @global.ClearErrors();
            @global.ClearWarnings();
        }

        /// <summary>
        /// Sets the result from the global state: Error with errors, else Warning with warnings,
        /// else OK. Errors override warnings because that branch runs last and returns.
        /// </summary>
        public void ProcessResults()
        {
            if (@global.HasWarnings)
            {
                this.ResultCode = EResultCode.Warning;
                this.Message = @global.WarningMessages;
            }
            if (@global.HasErrors)
            {
                this.ResultCode = EResultCode.Error;
                this.Message = @global.ErrorMessages;
                return;
            }

            if (!@global.HasWarnings)
                this.ResultCode = EResultCode.OK;
        }
    }
}
