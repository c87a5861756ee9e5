/*
 * Holds a file's name and its content as two strings.
 */
namespace QUALANIX.Models
{
    public class ServerFile   //使用人手动上传的文件，以json对象传入字段包括：filename和filesource
    {
        public string FileName { get; set; }   //文件名
        public string FileSrc { get; set; }    //文件内容
    }
}
