using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.Win32;
using VisualStudio.StandIn;
using Xunit;

namespace Target_Reboot.Tests
{
    // The add-in on the IDE and telnet stand-ins (stubs/); runs with MONO_IOMAP=all under xvfb-run
    public class TargetRebootTests
    {
        private const string Command = "Target_Reboot.Connect.Target_Reboot";
        private const string JskKey = @"Software\Fentetor\JumpStart Kit\WinCE6\Fentetor JumpStart Kit for Windows Embedded CE 6.0";
        /// <summary>
        /// A fresh folder per run holds the registry and the configuration files, so runs never
        /// share state.
        /// </summary>
        private static readonly string jskDir = Path.Combine(Path.GetTempPath(), "jsk-" + Guid.NewGuid().ToString("N"));

        static TargetRebootTests()
        {
            // Mono keeps HKLM under MONO_REGISTRY_PATH: a registry of the tests' own
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(jskDir, "registry"));
            Directory.CreateDirectory(Path.Combine(jskDir, "Add-ins", "Remote_Configurations"));
            Directory.CreateDirectory(Path.Combine(jskDir, "Add-ins", "Resources", "Devices"));
            // These keys go to the test registry only because the variable is set before this
            // first Registry call. JSKDir sends xmlconfig to jskDir, and with no Platform Builder
            // 7.00 key written it takes the CE 6.0 branch.
            Registry.LocalMachine.CreateSubKey(JskKey)
                                 .SetValue("JSKDir", jskDir);
            Registry.LocalMachine.CreateSubKey(@"Software\Fentetor\VSAdd-ins").SetValue("Configuration", "Test.xml");
        }

        /// <summary>
        /// WinCE targets get reset and Linux ones reboot; Telnet_Auth Yes has the target ask for
        /// root/secret.
        /// </summary>
        [Theory]
        [InlineData("WinCE", "Yes", "reset")]
        [InlineData("Linux", "No", "reboot")]
        public void Exec_SendsTheRebootCommandOfTheTargetsOS(string os, string auth, string expected)
        {
            TcpListener listener = Listen(os, auth);
            Task<string> served = Task.Run(() => TelnetTarget.Program.Serve(listener, auth == "Yes" ? "root" : null, "secret"));
            // reboot_checked is static and shared by all tests, so each sets it; true skips the
            // confirmation dialog.
            Connect.reboot_checked = true;

            Assert.True(Exec(new Connect(), Command));
            Assert.Equal(expected, Pump(served));
            listener.Stop();
        }

        [Fact]
        public void Exec_WithoutAJumpStartKitKey_ReadsTheConfigurationInProgramFiles()
        {
            string programFiles = Path.Combine(jskDir, "ProgramFiles");
            string folder = Path.Combine(programFiles, "Fentetor", "Windows Embedded CE 6.0", "Add-ins", "Remote_Configurations");
            Directory.CreateDirectory(folder);
            // Listen writes the configuration with its port into jskDir, so it must run before the
            // copy.
            TcpListener listener = Listen("Linux", "No");
            File.Copy(Path.Combine(jskDir, "Add-ins", "Remote_Configurations", "Test.xml"), Path.Combine(folder, "Test.xml"), true);
            Task<string> served = Task.Run(() => TelnetTarget.Program.Serve(listener, null, null));
            // Both variables are set because the branch taken depends on the process's bitness.
            Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", programFiles);
            // Without the kit key, xmlconfig falls back to the Program Files folder; the finally
            // block puts the key back for the other tests.
            Registry.LocalMachine.DeleteSubKeyTree(JskKey);
            Connect.reboot_checked = true;
            try
            {
                // A message box is modal and would block Exec until closed.
                using (Timer closer = MessageBoxCloser())
                {
                    Assert.True(Exec(new Connect(), Command));
                    Assert.Equal("reboot", Pump(served));
                }
            }
            finally
            {
                Registry.LocalMachine.CreateSubKey(JskKey).SetValue("JSKDir", jskDir);
                listener.Stop();
            }
        }

        [Fact]
        public void Exec_LogsInWhenTheOptionsComeWithTheLoginPrompt()
        {
            TcpListener listener = Listen("WinCE", "Yes");
            Task<string> served = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    // IAC WILL ECHO, IAC WILL SUPPRESS-GO-AHEAD and the prompt in one packet
                    NetworkStream stream = client.GetStream();
                    // A client that stops talking fails the read after ten seconds instead of
                    // hanging the test.
                    stream.ReadTimeout = 10000;
                    Send(stream, "\xFF\xFB\x01\xFF\xFB\x03login: ");
                    string login = ReadLine(stream);
                    Send(stream, "Password: ");
                    string password = ReadLine(stream);
                    Send(stream, "\r\n\\> ");
                    return login + "/" + password + "/" + ReadLine(stream);
                }
            });
            Connect.reboot_checked = true;

            Assert.True(Exec(new Connect(), Command));
            Assert.Equal("root/secret/reset", Pump(served));
            listener.Stop();
        }

        [Fact]
        public void Exec_AsksFirstAndRebootsOnYes()
        {
            TcpListener listener = Listen("WinCE", "No");
            Task<string> served = Task.Run(() => TelnetTarget.Program.Serve(listener, null, null));
            Connect.reboot_checked = false;
            Connect connect = new Connect();

            // Exec returns with the dialog still open, so it is modeless and the test can click
            // it.
            Exec(connect, Command);
            Click(Dialog(), "BNo");
            System.Threading.Thread.Sleep(300);
            Assert.False(served.IsCompleted);

            Exec(connect, Command);
            Form dialog = Dialog();
            Assert.Equal("Do you want to reboot the remote device 127.0.0.1?", dialog.Controls["LQuestion"].Text);
            ((CheckBox)dialog.Controls["CBDontAsk"]).Checked = true;
            Click(dialog, "BYes");
            Assert.Equal("reset", Pump(served));
            Assert.True(Connect.reboot_checked);
            listener.Stop();
        }

        [Fact]
        public void OnConnection_RegistersTheCommandToolbarAndMenu_OnDisconnectionRemovesTheButton()
        {
            object addIn;
            DTE2 dte = Ide.CreateDTE("Target_Reboot.Connect", out addIn);
            Connect connect = new Connect();
            Array custom = new object[0];
            connect.OnConnection(dte, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);

            Ide commands = Ide.Of(dte.Commands);
            Assert.Equal(Command, Assert.Single(commands.Items)["Name"]);
            Ide bars = Ide.Of(dte.CommandBars);
            Ide toolbar = bars.Items.Find(b => (string)b["Name"] == "Fentetor Add-ins");
            Assert.True((bool)toolbar["Visible"]);
            Ide button = Assert.Single(toolbar.Controls.Items);
            Assert.Equal("Reboot the remote device", button["Caption"]);
            Assert.Equal(Microsoft.VisualStudio.CommandBars.MsoButtonStyle.msoButtonCaption, button["Style"]);
            Ide menuBar = bars.Items.Find(b => (string)b["Name"] == "MenuBar");
            // The add-in's menu sits right after Tools, at index 2.
            Ide menu = menuBar.Controls.Items[2];
            Assert.Equal("Fentetor Add-ins", menu["Caption"]);
            Assert.Equal("Tools", menuBar.Controls.Items[1]["Caption"]);
            Assert.Equal(Command, Assert.Single(Ide.Of(menu["CommandBar"]).Controls.Items)["Command"]);

            // loaded again, it replaces its command and adds to the bars it made
            new Connect().OnConnection(dte, ext_ConnectMode.ext_cm_AfterStartup, addIn, ref custom);
            Assert.Single(commands.Items);
            Assert.Equal(2, toolbar.Controls.Items.Count);

            connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Assert.Single(toolbar.Controls.Items);
        }

        [Fact]
        public void QueryStatusAndExec_AnswerOnlyTheirOwnCommand()
        {
            Connect connect = new Connect();
            vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
            object text = null;
            connect.QueryStatus(Command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            Assert.Equal(vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported, status);
            connect.QueryStatus("Other.Command", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, status);

            Assert.False(Exec(connect, "Other.Command"));
        }

        [Fact]
        public void Xmlconfig_ReadsAConfigurationValueAndListsADevicesAttribute()
        {
            WriteConfig("Linux", "No", 2323);
            Assert.Equal("2323", xmlconfig.readelement("Test.xml", "General", "Telnet_Port"));
            Assert.Equal("Linux", xmlconfig.readelement("Test.xml", "General", "OS"));

            // The nested Device shows listitems reaches any depth; CPU is ignored because only
            // Name is asked for.
            File.WriteAllText(Path.Combine(jskDir, "Add-ins", "Resources", "Devices", "Devices.xml"),
                "<Devices><Device Name=\"ConnectCore i.MX51\" CPU=\"i.MX51\"/><Group><Device Name=\"ConnectCore i.MX53\"/></Group></Devices>");
            string[] names = xmlconfig.listitems("Devices.xml", "Name");
            Assert.Equal(new[] { "ConnectCore i.MX51", "ConnectCore i.MX53", null }, new[] { names[0], names[1], names[2] });
        }

        private static TcpListener Listen(string os, string auth)
        {
            // Port 0 lets the system pick a free port; the configuration is written with the port
            // actually bound.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            WriteConfig(os, auth, ((IPEndPoint)listener.LocalEndpoint).Port);
            return listener;
        }

        private static void WriteConfig(string os, string auth, int port)
        {
            File.WriteAllText(Path.Combine(jskDir, "Add-ins", "Remote_Configurations", "Test.xml"), string.Format(
                "<Configuration><General><IP>127.0.0.1</IP><Telnet_Port>{0}</Telnet_Port><OS>{1}</OS><Telnet_Auth>{2}</Telnet_Auth>" +
                "<Telnet_Login>root</Telnet_Login><Telnet_Password>secret</Telnet_Password><Telnet_Timeout>8</Telnet_Timeout></General></Configuration>",
                port, os, auth));
        }

        private static void Send(NetworkStream stream, string text)
        {
            // One byte per char, so \xFF goes out as the byte 0xFF, which a text encoding such as
            // ASCII would replace.
            byte[] bytes = Array.ConvertAll(text.ToCharArray(), c => (byte)c);
            stream.Write(bytes, 0, bytes.Length);
        }

        // A line as the target's terminal gets it: option commands (IAC and two bytes) and CR taken out
        private static string ReadLine(NetworkStream stream)
        {
            string line = "";
            int c;
            while ((c = stream.ReadByte()) != -1 && c != '\n')
            {
                // Each IAC is taken as a three-byte command, as WILL, WONT, DO and DONT are.
                if (c == 0xFF)
                {
                    stream.ReadByte();
                    stream.ReadByte();
                }
                else if (c != '\r')
                {
                    line += (char)c;
                }
            }
            return line;
        }

        private static bool Exec(Connect connect, string command)
        {
            object varIn = null, varOut = null;
            bool handled = false;
            connect.Exec(command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            return handled;
        }

        private static Form Dialog()
        {
            // Exactly one form may be open, and it must be the add-in's check dialog.
            return Assert.IsType<MessageBoxCheck>(Assert.Single(Application.OpenForms.Cast<Form>()));
        }

        private static void Click(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        // Closes each message box as it opens, so that no test waits on one
        private static Timer MessageBoxCloser()
        {
            Timer closer = new Timer();
            // A Windows Forms timer ticks only while the message loop runs, which Pump does.
            closer.Interval = 50;
            closer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // Message box forms are types nested in MessageBox, which tells them from the
                    // add-in's own dialog.
                    if (open.GetType().DeclaringType == typeof(MessageBox))
                        open.Close();
                }
            };
            closer.Start();
            return closer;
        }

        // Runs the message loop, as Visual Studio does, until the target has served and the dialogs are closed
        private static string Pump(Task<string> served)
        {
            // After 20 seconds the result is null, so the assertion fails instead of the test
            // hanging.
            DateTime end = DateTime.Now.AddSeconds(20);
            // Waits for the dialogs too, so no form stays open into the next test's Dialog check.
            while ((!served.IsCompleted || Application.OpenForms.Count > 0) && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return served.IsCompleted ? served.Result : null;
        }
    }
}
