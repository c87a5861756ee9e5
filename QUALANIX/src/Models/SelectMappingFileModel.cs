/*
 * Adds nothing to BaseModel; it carries only the result code and message.
 */
using QUALANIX.Business;
using System.Windows.Forms;

namespace QUALANIX.Models
{
    public class SelectMappingFileModel : BaseModel
    {
       
    }
}
