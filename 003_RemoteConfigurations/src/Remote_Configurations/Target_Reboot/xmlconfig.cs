/*
 * Reads values from XML files in the add-in folders of an installed kit, whose root folder both
 * methods look up the same way. When TelnetConfig.KeyExists reports the newer platform tools key,
 * the Compact 7 kit folder is used, otherwise the CE 6.0 one. The root comes from the kit's JSKDir
 * registry value when its key is present, or else from the Program Files folder matching the
 * process bitness. readelement reads one element's text from the Remote_Configurations folder, and
 * listitems collects attribute values from the Devices resource folder.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml;

namespace Target_Reboot
{
    public class xmlconfig
    {
        /// <summary>
        /// Returns the inner text of the first myelement inside the first group element; for group
        /// "g" and element "e" on &lt;g&gt;&lt;e&gt;x&lt;/e&gt;&lt;/g&gt; the result is "x". A
        /// missing file, group or element shows a message and returns an empty string.
        /// </summary>
        public static string readelement(string filename, string group, string myelement)
        {
            string res="";

            string jskdir;
            if(TelnetConfig.KeyExists(@"Software\Microsoft\Platform Builder\7.00"))
            {
                if(TelnetConfig.KeyExists(@"Software\Fentetor\JumpStart Kit\WinCE7\Fentetor JumpStart Kit for Windows Embedded Compact 7"))
                {
                    RegistryKey rk;
                    rk = Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\JumpStart Kit\WinCE7\Fentetor JumpStart Kit for Windows Embedded Compact 7", RegistryKeyPermissionCheck.ReadSubTree);
                    // A missing JSKDir value gives an empty string, which the fallback below
                    // replaces.
                    jskdir=rk.GetValue("JSKDir","").ToString();
                    rk.Close();
                }
                else if ( (IntPtr.Size==8)
                     || !String.IsNullOrEmpty( Environment.GetEnvironmentVariable( "PROCESSOR_ARCHITEW6432" ) )
                   )
                {
                    // Reached for a 64-bit process, or for a 32-bit process on 64-bit Windows
                    // where PROCESSOR_ARCHITEW6432 is set; both use the x86 Program Files folder.
                    jskdir=Environment.GetEnvironmentVariable( "ProgramFiles(x86)") + @"\Fentetor\Windows Embedded Compact 7";
                }
                else
                {
                    jskdir=Environment.GetEnvironmentVariable( "ProgramFiles") + @"\Fentetor\Windows Embedded Compact 7";
                }
                // Only an empty registry value can reach this, because the environment branches
                // always append a folder name and so never yield an empty string.
                if (jskdir=="") jskdir=@"C:\Program Files\Fentetor\Windows Embedded Compact 7";
            }
            else
            {
                if(TelnetConfig.KeyExists(@"Software\Fentetor\JumpStart Kit\WinCE6\Fentetor JumpStart Kit for Windows Embedded CE 6.0"))
                {
                    RegistryKey rk;
                    rk = Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\JumpStart Kit\WinCE6\Fentetor JumpStart Kit for Windows Embedded CE 6.0", RegistryKeyPermissionCheck.ReadSubTree);
                    jskdir=rk.GetValue("JSKDir","").ToString();
                    rk.Close();
                }
                else if ( (IntPtr.Size==8)
                     || !String.IsNullOrEmpty( Environment.GetEnvironmentVariable( "PROCESSOR_ARCHITEW6432" ) )
                   )
                {
                    jskdir=Environment.GetEnvironmentVariable( "ProgramFiles(x86)") + @"\Fentetor\Windows Embedded CE 6.0";
                }
                else
                {
                    jskdir=Environment.GetEnvironmentVariable( "ProgramFiles") + @"\Fentetor\Windows Embedded CE 6.0";
                }
                if (jskdir=="") jskdir=@"C:\Program Files\Fentetor\Windows Embedded CE 6.0";
            }

            // The trailing backslash lets filename be appended directly.
            jskdir+=@"\Add-ins\Remote_Configurations\";

            try
            {
            XmlDocument oXml = new XmlDocument();
            // No external resources such as DTDs are fetched while loading.
            oXml.XmlResolver = null;
            oXml.Load(jskdir + filename);
            XmlNode oNode = oXml.GetElementsByTagName(group)[0];
            XmlElement oXmlElem = (XmlElement) oNode;
            // GetElementsByTagName searches all descendants, so the element may sit at any depth
            // under the group; a missing one throws and lands in the catch.
            res=oXmlElem.GetElementsByTagName(myelement)[0].InnerText;
            }
            catch
            {
                MessageBox.Show("Unable to read value " + myelement + " of group " + group + " from " + filename);
            }

            return res;
        }
        
        /// <summary>
        /// Returns a fixed array of 100 slots filled in document order with the value of attribute
        /// item from each node that has it, leaving the slots after the last value null. Unlike
        /// readelement, nothing is caught here, so a missing file or malformed XML reaches the
        /// caller as an exception.
        /// </summary>
        public static string[] listitems(string filename, string item)
        {
            string jskdir;
            if(TelnetConfig.KeyExists(@"Software\Microsoft\Platform Builder\7.00"))
            {
                if(TelnetConfig.KeyExists(@"Software\Fentetor\JumpStart Kit\WinCE7\Fentetor JumpStart Kit for Windows Embedded Compact 7"))
                {
                    RegistryKey rk;
                    rk = Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\JumpStart Kit\WinCE7\Fentetor JumpStart Kit for Windows Embedded Compact 7", RegistryKeyPermissionCheck.ReadSubTree);
                    jskdir=rk.GetValue("JSKDir","").ToString();
                    rk.Close();
                }
                else if ( (IntPtr.Size==8)
                     || !String.IsNullOrEmpty( Environment.GetEnvironmentVariable( "PROCESSOR_ARCHITEW6432" ) )
                   )
                {
                    jskdir=Environment.GetEnvironmentVariable( "ProgramFiles(x86)") + @"\Fentetor\Windows Embedded Compact 7";
                }
                else
                {
                    jskdir=Environment.GetEnvironmentVariable( "ProgramFiles") + @"\Fentetor\Windows Embedded Compact 7";
                }
                if (jskdir=="") jskdir=@"C:\Program Files\Fentetor\Windows Embedded Compact 7";
            }
            else
            {
                if(TelnetConfig.KeyExists(@"Software\Fentetor\JumpStart Kit\WinCE6\Fentetor JumpStart Kit for Windows Embedded CE 6.0"))
                {
                    RegistryKey rk;
                    rk = Registry.LocalMachine.OpenSubKey(@"Software\Fentetor\JumpStart Kit\WinCE6\Fentetor JumpStart Kit for Windows Embedded CE 6.0", RegistryKeyPermissionCheck.ReadSubTree);
                    jskdir=rk.GetValue("JSKDir","").ToString();
                    rk.Close();
                }
                else if ( (IntPtr.Size==8)
                     || !String.IsNullOrEmpty( Environment.GetEnvironmentVariable( "PROCESSOR_ARCHITEW6432" ) )
                   )
                {
                    jskdir=Environment.GetEnvironmentVariable( "ProgramFiles(x86)") + @"\Fentetor\Windows Embedded CE 6.0";
                }
                else
                {
                    jskdir=Environment.GetEnvironmentVariable( "ProgramFiles") + @"\Fentetor\Windows Embedded CE 6.0";
                }
                if (jskdir=="") jskdir=@"C:\Program Files\Fentetor\Windows Embedded CE 6.0";
            }

            // Device lists come from a different folder than the files readelement reads.
            jskdir+=@"\Add-ins\Resources\Devices\";
            string[] res=new string[100];
            int i=0;

            // More flexible method using XmlTextReader
            XmlTextReader textReader = new XmlTextReader (jskdir + filename);
            textReader.XmlResolver = null;

            while (textReader.Read())
            {
                    // Nodes without the attribute, such as text and end tags, return null and are
                    // skipped.
                    if (textReader.GetAttribute(item)!=null)
                    {
                        res[i]=textReader.GetAttribute(item);
                        i++;
                    }
            }
            textReader.Close();

            return res;
        }
    }
}
