// Stand-in for RoboHelpAPI (RoboHelp's viewer for Windows HTML Help, a host program not present
// here): showing help opens nothing and returns 0, as when no help window could be opened.
namespace RoboHelpAPI
{
    public enum RH_CONSTS
    {
        HELP_CONTEXT = 1
    }

    public class CRoboHelpAPI
    {
        public int RH_ShowHelp(int hParent, string helpPath, int command, int data)
        {
            return 0;
        }
    }
}
