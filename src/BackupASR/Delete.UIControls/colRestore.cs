using System;

namespace Delete.UIControls
{
    public class colRestore
    {
        // files listed while this is true come checked
        public static bool SChecked = false;
    }
}
