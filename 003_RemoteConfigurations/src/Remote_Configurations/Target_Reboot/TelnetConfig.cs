using System;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Target_Reboot
{
    /// <summary>
    /// Static holder for one target's telnet settings. Fields stay unset until config_connection
    /// succeeds, and each successful call overwrites them.
    /// </summary>
    class TelnetConfig
    {
        static IPAddress ip;
        static int port;
        static string OS;
        static string login;
        static string pass;
        public static string file_config;
        static int timeout;
        public static bool need_auth;

        public TelnetConfig()
        {
        }

        // Whether HKLM holds the key; the key opened to see is closed again
        internal static bool KeyExists(string name)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(name);
            if (key == null)
                return false;
            key.Close();
            return true;
        }

        /// <summary>
        /// Returns the default configuration's file name, or the literal "failed" after an error
        /// box has been shown. Callers compare against that string.
        /// </summary>
        public static string openconfig()
        {

            string path;

            //get path for configurations

            if (KeyExists(@"Software\Microsoft\Platform Builder\7.00"))
            {
                if (KeyExists(@"Software\Fentetor\JumpStart Kit\WinCE7\Fentetor JumpStart Kit for Windows Embedded Compact 7"))
                {
                    RegistryKey myKey;

                    myKey = Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\JumpStart Kit\WinCE7\Fentetor JumpStart Kit for Windows Embedded Compact 7", RegistryKeyPermissionCheck.ReadSubTree);

                    path = myKey.GetValue("JSKDir", "").ToString();
                    myKey.Close();
                }
                else
                {
                    // A 64-bit process, or a 32-bit one under WOW64 (PROCESSOR_ARCHITEW6432 is set
                    // only then), uses the 32-bit Program Files folder.
                    if ((IntPtr.Size == 8) ||
                         (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                    {
                        path = Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\Fentetor\\Windows Embedded Compact 7";
                    }
                    else
                    {
                        path = Environment.GetEnvironmentVariable("ProgramFiles") + "\\Fentetor\\Windows Embedded Compact 7";
                    }
                }

                // Only an empty JSKDir value gets here empty, since the environment branches
                // always append a suffix.
                if (path == "") path = @"C:\Program Files\Fentetor\Windows Embedded Compact 7";
            }
            else
            {
                if (KeyExists(@"Software\Fentetor\JumpStart Kit\WinCE6\Fentetor JumpStart Kit for Windows Embedded CE 6.0"))
                {
                    RegistryKey myKey;

                    myKey = Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\JumpStart Kit\WinCE6\Fentetor JumpStart Kit for Windows Embedded CE 6.0", RegistryKeyPermissionCheck.ReadSubTree);

                    path = myKey.GetValue("JSKDir", "").ToString();

                    myKey.Close();
                }
                else
                {
                    if ((IntPtr.Size == 8) ||
                         (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                    {
                        path = Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\Fentetor\\Windows Embedded CE 6.0";
                    }
                    else
                    {
                        path = Environment.GetEnvironmentVariable("ProgramFiles") + "\\Fentetor\\Windows Embedded CE 6.0";
                    }
                }

                // Only an empty JSKDir value gets here empty, since the environment branches
                // always append a suffix.
                if (path == "") path = @"C:\Program Files\Fentetor\Windows Embedded CE 6.0";
            }


                // The trailing backslash lets the configuration name be appended directly.
                path = path + @"\Add-ins\Remote_Configurations\";

            RegistryKey key;
            if (!KeyExists(@"Software\Fentetor\VSAdd-ins"))
            {
                MessageBox.Show("You must save a configuration and make it default first with Target Admin Add-in.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "failed";
            }
            else
                key = Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\VSAdd-ins", RegistryKeyPermissionCheck.ReadSubTree);

            try
            {


                // GetValue returns null when the value is missing, so ToString throws and the
                // catch reports that no default is set.
                string config = key.GetValue("Configuration").ToString();
                key.Close();

                // Existence is checked under the install path, but only the bare name from the
                // registry is returned.
                if (!File.Exists(path + config))
                {
                    MessageBox.Show("The configuration set as default doesn't exist.", "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return "failed";
                }


                return config;

            }

            catch
            {
                key.Close();

                MessageBox.Show("There isn't any configuration set as default in the Target Administrator Add-in.", "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "failed";


            }

        }

        /// <summary>
        /// Loads the connection settings from the default configuration. Returns false only when
        /// openconfig gave "failed". A malformed IP, port or timeout makes Parse or Convert throw,
        /// and that is not caught here.
        /// </summary>
        public static bool config_connection()
        {

            file_config = openconfig();

            if (!file_config.Equals("failed"))
            {
                ip = IPAddress.Parse(xmlconfig.readelement(file_config, "General", "IP"));
                port = Convert.ToInt32(xmlconfig.readelement(file_config, "General", "Telnet_Port"));
                OS = xmlconfig.readelement(file_config, "General", "OS");
                // Only the exact, case-sensitive "Yes" turns authentication on. Any other value
                // turns it off.
                if (xmlconfig.readelement(file_config, "General", "Telnet_Auth").Equals("Yes"))
                {
                    need_auth = true;
                }
                else
                {
                    need_auth = false;
                }

                login = xmlconfig.readelement(file_config, "General", "Telnet_Login");
                pass = xmlconfig.readelement(file_config, "General", "Telnet_Password");
                timeout = Convert.ToInt32(xmlconfig.readelement(file_config, "General", "Telnet_Timeout"));
                return true;
            }
            return false;
        }

        public static IPAddress getip()
        {
            return ip;
        }

        public static int getport()
        {
            return port;
        }

        public static string getOS()
        {
            return OS;
        }

        public static bool getauth()
        {
            return need_auth;
        }

        public static string getuser()
        {
            return login;
        }

        public static string getpass()
        {
            return pass;
        }
    }
}
