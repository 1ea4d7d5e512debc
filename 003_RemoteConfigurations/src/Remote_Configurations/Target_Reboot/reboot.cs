using System.Threading;
using System.Net;
using System.Windows.Forms;

namespace Target_Reboot
{
    /// <summary>
    /// Resets the configured target. It shows the connecting dialog, opens a telnet session on a
    /// worker thread, and sends the OS-specific command once the session reports back.
    /// </summary>
    public class reboot
    {
        public IPAddress ip;
        private int port;
        public string OS;

        private TelnetSession ts;
        public ConnectingDialog CDialog;
        public volatile bool working;
        public bool not_sent = true;
        
        
        
        public reboot()
        {
        }

        //Load configurations from Add-ins

        public bool load_conf()
        {
            

            bool status = TelnetConfig.config_connection();

            if(status)
            {
                ip = TelnetConfig.getip();   
            }

            return status;
            
        }




        /// <summary>
        /// Needs a successful load_conf first. Without it ip is null and ToString throws.
        /// </summary>
        public void Start_reset()
        {
            ip = TelnetConfig.getip();

            CDialog = new ConnectingDialog(ip.ToString());
            
            CDialog.Show();
            System.Threading.ThreadStart start = new System.Threading.ThreadStart(test_connection);
            System.Threading.Thread thread = new System.Threading.Thread(start);
            working = true; // busy from now, not only once the thread runs
            thread.Start();  

            
        }

        private void test_connection()
        {
            // Reset for each run, so not_sent reflects only this attempt.
            not_sent = true;
            working = true;

            
            OS = TelnetConfig.getOS();
            port = TelnetConfig.getport();
            // The session gets this instance as treboot so it can call connection_finished.
            ts = new TelnetSession(ip, port);
            ts.fileconfig = TelnetConfig.file_config;
            ts.treboot = this;
            if (TelnetConfig.need_auth)
                ts.need_auth = true;
            else
                ts.need_auth = false;
            ts.user = TelnetConfig.getuser();
            ts.pass = TelnetConfig.getpass();

            ts.open_connection();



            // Holds the worker thread until connection_finished clears working.
            do
            {
              
            }
            while (working);


        }

        public void connection_finished()
        {

            // Re-runs on the dialog's UI thread, so clearing working, sending and closing all
            // happen there.
            if (CDialog.InvokeRequired)
            {
                CDialog.Invoke(new ConnFinishCallback(connection_finished));
            }
            else
            {
                // Cleared first so the worker's wait loop ends whatever the outcome.
                working = false;

                if ((ts.telnetSocket != null) && (ts.telnetSocket.Connected))
                {
                    // Only "WinCE" and "Linux" send a command. Any other value just closes the
                    // dialog, leaving not_sent true.
                    switch (OS)
                    {
                        case "WinCE":


                            change_CDialog_text("Sending reset command ...");
                            // Set before sending, so it marks that a send was attempted.
                            not_sent = false;
                            ts.SendMessage("reset", false);
                          
                            break;

                        case "Linux":


                            change_CDialog_text("Sending reboot command ...");
                            not_sent = false;
                            ts.SendMessage("reboot", false);

                            break;

                    }
                }

                CDialog.Close();
            }
        }
        private delegate void ConnFinishCallback();

        private void change_CDialog_text(string message)
        {
            if (CDialog != null)
            {
                if (CDialog.InvokeRequired)
                {
                    CDialog.Invoke(new ChangetextCallback(change_CDialog_text), message);
                }
                else
                {
                    CDialog.LCon.Text = message;
                    CDialog.Refresh();

                }
            }
        }
        private delegate void ChangetextCallback(string message);
    }
}
