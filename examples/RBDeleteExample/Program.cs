using System;
using System.Windows.Forms;
using RBDeleteControl;

namespace RBDeleteExample
{
    // Opens the "Select Files to Delete" dialog as the Remote Backup client does;
    // with /silent the files marked before are deleted without a window.
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "/silent")
            {
                rbDeleteControl rbDelete = new rbDeleteControl(true, "");
                rbDelete.Start_Restore();
            }
            else
            {
                Application.Run(new rbDeleteControl());
            }
        }
    }
}
