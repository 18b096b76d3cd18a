// Stand-in for the proprietary system diagnostics library (Adav2.Interop.ADAV): the text it gives
// for a problem report is read from this machine; the stand-in keeps no log of its own.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Adav2.Interop
{
    public static class ADAV
    {
        public static bool IsInitialized
        {
            get { return true; }
        }

        public static string SystemInfoText
        {
            get
            {
                StringBuilder text = new StringBuilder();
                text.AppendLine("OS: " + RuntimeInformation.OSDescription + " (" + RuntimeInformation.OSArchitecture + ")");
                text.AppendLine("Runtime: " + RuntimeInformation.FrameworkDescription + " (" + RuntimeInformation.ProcessArchitecture + " process)");
                text.AppendLine("Machine: " + Environment.MachineName + ", " + Environment.ProcessorCount + " processors");
                return text.ToString();
            }
        }

        public static string LogText
        {
            get { return string.Empty; }
        }
    }
}
