/*
 * Hosts a Visual Studio add-in outside Visual Studio and walks it through its lifecycle. It reads
 * the assembly and class name from the .AddIn XML, creates the add-in by reflection and connects
 * it to an IDE object from Ide.CreateDTE. It then prints the command and menu controls the add-in
 * registered, queries and executes that command, pumps Windows Forms messages until every window
 * is closed, and disconnects the add-in.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using VisualStudio.StandIn;

namespace Host
{
    // Does Visual Studio's part for an add-in, on the IDE stand-in (stubs/VisualStudio):
    //   mono Host.exe PATH/Target_Reboot.AddIn
    static class Program
    {
        static void Main(string[] args)
        {
            XmlDocument addInFile = new XmlDocument();
            addInFile.Load(args[0]);
            // Only the first Assembly and FullClassName elements are used. A missing element makes
            // the indexer return null, and InnerText then throws.
            string assembly = addInFile.GetElementsByTagName("Assembly")[0].InnerText;
            string className = addInFile.GetElementsByTagName("FullClassName")[0].InnerText;
            // The assembly path is resolved against the .AddIn file's folder, so the host works
            // from any current directory; an absolute path in the file is used as is.
            object connect = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), assembly))
                                     .CreateInstance(className);

            object addIn;
            DTE2 dte = Ide.CreateDTE(className, out addIn);
            // The same empty array is passed by ref to both OnConnection and OnDisconnection.
            Array custom = new object[0];
            ((IDTExtensibility2)connect).OnConnection(dte, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);

            // Takes the first registered command, so OnConnection must have added at least one;
            // with none, Items[0] throws.
            string commandName = (string)Ide.Of(dte.Commands).Items[0]["Name"];
            Console.WriteLine("Command: " + commandName);
            foreach (Ide bar in Ide.Of(dte.CommandBars).Items)
            {
                foreach (Ide control in bar.Controls.Items)
                {
                    Console.WriteLine("Control: " + bar["Name"] + " / " + control["Caption"]);
                }
            }

            IDTCommandTarget target = (IDTCommandTarget)connect;
            vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
            object text = null;
            target.QueryStatus(commandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            Console.WriteLine("QueryStatus: " + status);

            // A click on the add-in's button
            object varIn = null, varOut = null;
            bool handled = false;
            target.Exec(commandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            Console.WriteLine("Exec handled: " + handled);
            // Forms opened by Exec stay responsive because events are pumped here every 20 ms.
            // Disconnection waits until the last form closes.
            while (Application.OpenForms.Count > 0)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }

            ((IDTExtensibility2)connect).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Console.WriteLine("Disconnected");
        }
    }
}
