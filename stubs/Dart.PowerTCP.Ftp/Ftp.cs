// Stand-in for the Dart PowerTCP FTP component: the dialog only declares a field of this type and
// calls nothing on it; no registry serves the component. The delete runs on System.Net.FtpWebRequest.
using System;

namespace Dart.PowerTCP.Ftp
{
    /// <summary>
    /// Empty here, unlike the library class.
    /// </summary>
    internal class Ftp
    {
    }
}
