using System;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;
using Extensibility;
using EnvDTE;
using EnvDTE80;

using Microsoft.VisualStudio.CommandBars;
namespace Target_Reboot
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
        /// <summary>
        /// Adds the Target Reboot command to a "Fentetor Add-ins" toolbar and to a popup of the
        /// same name in the menu bar.
        /// </summary>
        private DTE2 _applicationObject;
		private AddIn _addInInstance;
        private CommandBarControl stdCmdBarCtl;
        private CommandBarPopup myTemporaryCommandBarPopup;
        private CommandBar myTemporaryCommandBar;
        private CommandBars commandbars;

        private CommandBar FentetorBar;
        private CommandBarButton cmdBarBtn;
        private CommandBar menuCommandBar;
		private CommandBar toolsCommandBar;
		private CommandBarControl toolsCommandBarControl;
		private int position;
        private Commands commands;
        private Command command ;
		private Object[] contextGUIDS;
		private MessageBoxCheck dialog;

		/// <summary>
		/// Static, so "don't ask again" lasts for the whole process. MessageBoxCheck sets it.
		/// </summary>
		public static bool reboot_checked=false;

		private reboot target_reboot= new reboot();
		/// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
		public Connect()
		{

		}

		public void setAddinUI() // Target_Reboot
		{
			String addinStr;
			ResourceManager resourceManager;
			CultureInfo cultureInfo;

			try
			{
				// Looks up the localized name of the Tools menu. If the resource lookup fails, the
				// English "Tools" is used.
				resourceManager = new ResourceManager("Target_Reboot.CommandBar", Assembly.GetExecutingAssembly());
				cultureInfo = new CultureInfo(this._applicationObject.LocaleID);
				String resourceName = cultureInfo.TwoLetterISOLanguageName + "Tools";
				addinStr = resourceManager.GetString(resourceName);
			}
			catch
			{
				addinStr = "Tools";
			}

			CommandBars commandBars = (CommandBars)this._applicationObject.CommandBars;

			CommandBar menuBarCommandBar = commandBars["MenuBar"];
			CommandBarControl toolbarControl = menuBarCommandBar.Controls[addinStr];
			CommandBarPopup toolsPopup = (CommandBarPopup)toolbarControl;
			try
			{
            //Add a command to the Commands collection:
            if (this.command == null)
                {
                // AddNamedCommand throws when a command left from an earlier load already exists.
                // That one is deleted and the command added again.
                try
                    {
					command = commands.AddNamedCommand(_addInInstance, "Target_Reboot", "Target Reboot", "Reboot the remote device", false, 1, ref contextGUIDS,(int)vsCommandStatus.vsCommandStatusSupported+(int)vsCommandStatus.vsCommandStatusEnabled);
				    }
				catch
					{
						// The full name is this add-in's class name plus the command name.
						// QueryStatus and Exec match on the same string.
						commands.Item("Target_Reboot.Connect.Target_Reboot", -1).Delete();
						command = commands.AddNamedCommand(_addInInstance, "Target_Reboot", "Target Reboot", "Reboot the remote device", false, 1, ref contextGUIDS,(int)vsCommandStatus.vsCommandStatusSupported+(int)vsCommandStatus.vsCommandStatusEnabled);
					}
				}			
            // Create Fentetor add-ins command bar
            try
            {
                // The indexer throws when the bar does not exist yet. The catch creates it as
                // temporary.
                FentetorBar = (CommandBar)this.commandbars["Fentetor Add-ins"];
                FentetorBar.Visible = true;
            }
            catch
            {
				FentetorBar=commandbars.Add("Fentetor Add-ins", MsoBarPosition.msoBarTop,System.Type.Missing,true);
				FentetorBar.Visible = true;
            }

            // Add control to the command bar:
			stdCmdBarCtl = (CommandBarControl)command.AddControl(FentetorBar, FentetorBar.Controls.Count+1);
			stdCmdBarCtl.Caption="Reboot the remote device";
            cmdBarBtn = (CommandBarButton)stdCmdBarCtl;
            cmdBarBtn.Style = MsoButtonStyle.msoButtonCaption;
            
 
			menuCommandBar=commandbars["MenuBar"];
            toolsCommandBar=commandbars["Tools"];

            // Add control to the command bar Fentetor Add-ins:
			try
				{
				// When the popup already exists, the command is only added to it.
				myTemporaryCommandBar=commandbars["Fentetor_Addins_Popup"];
				command.AddControl(myTemporaryCommandBar, myTemporaryCommandBar.Controls.Count+1);
				FentetorBar.Visible = true;
				}
			catch
				{
				toolsCommandBarControl = (CommandBarControl)toolsCommandBar.Parent;
				// Index+1 places the new popup right after the Tools menu.
				position=toolsCommandBarControl.Index + 1;
				myTemporaryCommandBarPopup = (CommandBarPopup)menuCommandBar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, position, true);
				myTemporaryCommandBarPopup.CommandBar.Name = "Fentetor_Addins_Popup";
				myTemporaryCommandBarPopup.Caption="Fentetor Add-ins";
				myTemporaryCommandBarPopup.Visible=true;
				command.AddControl(myTemporaryCommandBarPopup.CommandBar, myTemporaryCommandBarPopup.Controls.Count+1);
				}
			}
			catch (System.ArgumentException)
			{
				MessageBox.Show("Couldn't set 'Target Reboot' interface, there was an error creating menu or toolbar control.","Target Reboot Load Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);

			}
		}
 
        // Called when plugin is loaded.  
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			_applicationObject = (DTE2)application;
			_addInInstance = (AddIn)addInInst;
            commandbars=(CommandBars)_applicationObject.CommandBars;
			contextGUIDS = new object[] { };
			commands = _applicationObject.Commands;

			// The UI is built only on startup and after-startup loads. Other connect modes add no
			// command.
			switch(connectMode)
			{
				case ext_ConnectMode.ext_cm_AfterStartup:
				setAddinUI(); 
					break;
				case ext_ConnectMode.ext_cm_Startup:
                    setAddinUI();
					break;
			}
		}

        // The plugin is being unloaded (VS closed, ...  
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
            // stdCmdBarCtl is null when setAddinUI never ran.
            if(stdCmdBarCtl!=null)
                    stdCmdBarCtl.Delete(stdCmdBarCtl); 
        }


        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
		}

		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			// Status is set only when no text is requested. It is left untouched otherwise.
			if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if(commandName == "Target_Reboot.Connect.Target_Reboot")
				{
					status = vsCommandStatus.vsCommandStatusEnabled |vsCommandStatus.vsCommandStatusSupported;
					return;
				}
				else
				{
					status = vsCommandStatus.vsCommandStatusUnsupported;
				}
			}
		}

		// This is the function to handle the receipt of the exec from the VS IDE
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// Stays false for other commands and options, so the IDE can handle them.
			handled = false;

			if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				if(commandName == "Target_Reboot.Connect.Target_Reboot")
				{
					// When the configuration fails to load, nothing is started, but the command is
					// still reported handled.
					if (target_reboot.load_conf())
					{
						if (target_reboot.working==false)
						{	
							// Skips the confirmation once the user ticked "don't ask again".
							if (reboot_checked)
								target_reboot.Start_reset();
							else
								if (dialog==null)
								{
									dialog = new MessageBoxCheck(target_reboot.ip.ToString());
									dialog.ta_reboot=target_reboot;
									dialog.Show();
								}
								else
								if (dialog.Visible==true)
								{
									MessageBox.Show("You are already attemping to reboot remote device", "Already trying to reboot", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
									if (dialog!=null)
										dialog.Focus();
								}
								else
								{
									dialog = new MessageBoxCheck(target_reboot.ip.ToString());
									dialog.ta_reboot=target_reboot;
									dialog.Show();
								}
							}

						else
						{
							// working is true while a reboot is in progress, so a second request
							// only focuses its dialog.
							MessageBox.Show("You are already attemping to reboot remote device", "Already trying to reboot", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
							if (target_reboot.CDialog!=null)
								target_reboot.CDialog.Focus();
						}
					}
					handled=true;
				}
			}
		}
	}
}
