using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace BLSoft
{
    /// <summary>
    /// Product details from the program's assembly attributes, and common paths.
    /// </summary>
    public static class Utilities
    {
        private static Assembly Program => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        private static T Attribute<T>() where T : Attribute => Program.GetCustomAttribute<T>();

        public static string ProductName => Attribute<AssemblyProductAttribute>()?.Product ?? Program.GetName().Name;

        public static string CompanyName => Attribute<AssemblyCompanyAttribute>()?.Company ?? "";

        public static string ProductTitle => Attribute<AssemblyTitleAttribute>()?.Title ?? ProductName;

        public static string ProductVersion => Program.GetName().Version.ToString();

        /// <summary>
        /// The folder of that name under the machine-wide application data folder.
        /// </summary>
        public static string BaseCommonAppPath(string folder)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), folder);
        }

        /// <summary>
        /// This machine's first IPv4 address, or the loopback address when it has none.
        /// </summary>
        public static string GetMyIPaddress()
        {
            try
            {
                var address = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                if (address != null)
                    return address.ToString();
            }
            catch (SocketException)
            {
            }
            return IPAddress.Loopback.ToString();
        }
    }
}
