using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using IWshRuntimeLibrary;

using File = System.IO.File;

namespace ZalriDor.MorphInstallClass
{
	/// <summary>
	/// Installer that sets up the audio driver and the application shortcuts.
	/// </summary>
	[RunInstaller(true)]
	public class MorphDriverInstallerClass : Installer
	{
		#region Member Vars
		private System.ComponentModel.Container components;

		// Driver info
		private string _driverID = "*ScreamingBAudio"; // Hdwid
		private string _infFile  = "ScreamingBAudio.inf";
		
		// App info
		private string _appFile   = "MorphVOXClassic.exe";
		private string _appLink   = "MorphVOXClassic.lnk";
		#endregion


		[DllImport("MorphDriverInstallHelper.dll")]
		private static extern int InstallDriver(string driverInfPath, string driverID);

		public MorphDriverInstallerClass()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	

		/// <summary>
		/// Install
		/// </summary>
		/// <param name="savedState"></param>
		public override void Install(System.Collections.IDictionary savedState)
		{
			System.Diagnostics.EventLog appLog = new System.Diagnostics.EventLog("SB Install");
			appLog.Source = "ZalriDor";
			EventLogTraceListener myTraceListener = new EventLogTraceListener(appLog);
			Debug.Listeners.Add(myTraceListener);
			base.Install(savedState);

			try
			{
				/*----------------
				 * Driver install
				 *----------------
				 */
				// Get installation directory assembly path
				
				string assemblyPath = Context.Parameters["assemblypath"];
				
				// A path with no backslash leaves driverDir empty for the fallback below; a null
				// path throws here, and the outer catch ends the whole setup.
				string driverDir = assemblyPath.Substring(0,Math.Max(0, assemblyPath.LastIndexOf(@"\")));
				if (driverDir.Length == 0)
				{
					// Just in case the assemblypath is empty
					driverDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				}

				// driverDir - where the inf file lives.
				string driverInfPath = Path.Combine(driverDir, _infFile);
				// Status 0 and 1 both count as success; any other value is shown to the user and
				// skips the install count below.
				int status = InstallDriver(driverInfPath, _driverID);
				if ((1 != status) && (0 != status))
				{
					MessageBox.Show("Error: " + status, "Driver Installation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					RegistryKey hklm = Registry.LocalMachine;
					if (hklm != null)
					{
						RegistryKey insStateKey = hklm.OpenSubKey(@"SOFTWARE\ZalriDor\InstallInfo", true);
						if (insStateKey != null)
						{
							// A missing value starts the count at 1; the key itself is never
							// created here, so if it is absent no count is kept.
							int installCnt = 1;
							object cnt = insStateKey.GetValue("AudioDriverRefCnt");
							if (cnt != null)
							{
								// The cast assumes the value was stored as a DWORD; any other type
								// throws and lands in the outer catch, which ends the rest of
								// setup.
								installCnt = (int)cnt;
								// Increment cnt
								installCnt++;
							}
							insStateKey.SetValue("AudioDriverRefCnt", installCnt);
							insStateKey.Close();
						}
					}
				}

				/*----------------
				 * Set default wave device. 0=Don't set, 1=Set default
				 *----------------
				 */
				bool setDefaultDevice = false;
				try
				{
					string set = Context.Parameters["SetDefaultDevice"];
					// A missing parameter gives null, which throws here; the empty catch leaves
					// the flag false, as does any text that is not a number.
					if (set.Length > 0)
					{
						// Any nonzero number turns the option on, not only 1.
						setDefaultDevice = ( 0 == Int32.Parse(set) ) ? false : true;
					}
				}
				catch
				{}

				if (setDefaultDevice)
				{
					RegistryKey hkcu = Registry.CurrentUser;
					if (hkcu != null)
					{
						RegistryKey soundmapper = hkcu.OpenSubKey(@"Software\Microsoft\Multimedia\Sound Mapper", true);
						if (soundmapper == null)
						{
							soundmapper = hkcu.CreateSubKey(@"Software\Microsoft\Multimedia\Sound Mapper");
						}

						if (soundmapper != null)
						{
							// This is the name the recording mapper looks for, so it has to match
							// the device name the driver registers.
							soundmapper.SetValue("Record", "ZalriDor Audio Driver");
							soundmapper.SetValue("ConsoleVoiceComRecord", "ZalriDor Audio Driver");
							soundmapper.SetValue("PreferredOnly", 0);
							soundmapper.SetValue("SetupPreferredAudioDevicesCount", 0);
							soundmapper.Close();
						}
					}
				}

				/*----------------
				 * Shortcut in Startup folder
				 *----------------
				 */
				bool launchOnStart = false;
				try
				{
					string launch = Context.Parameters["LaunchOnStart"];
					if (launch.Length > 0)
					{
						launchOnStart = ( 0 == Int32.Parse(launch) ) ? false : true;
					}
				}
				catch
				{}

				if (launchOnStart)
				{
					try
					{
						string startDir = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
						startDir = Path.Combine(startDir, _appLink);

						// The shortcut target comes from this assembly's folder, while the launch
						// below uses driverDir; the two only match when assemblypath points to the
						// same folder.
						string appPath  = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
						appPath = Path.Combine(appPath, _appFile);
				
						//
						// Create the shortcut
						//
						WshShell shell = new WshShellClass();
						// Saving to an existing .lnk path overwrites it, so running setup again
						// leaves a single shortcut.
						IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(startDir);
						shortcut.TargetPath = appPath;
						shortcut.IconLocation = appPath + ",0";
						shortcut.Save();
					}
					catch
					{}
				}

				/*----------------
				 * Launch MorphVoxClassic after install. 0=Don't launch, 1=launch
				 *----------------
				 */
				bool launchAppAfterInstall = false;
				try
				{
					string launchAfter = Context.Parameters["InstallLaunch"];
					if (launchAfter.Length > 0)
					{
						launchAppAfterInstall = ( 0 == Int32.Parse(launchAfter) ) ? false : true;
					}
				}
				catch
				{}

				if (launchAppAfterInstall)
				{
					Process.Start(Path.Combine(driverDir, _appFile));
				}
			}
			catch (Exception exc)
			{
				// Failures go only to the trace listeners, which includes the event log listener
				// added above, and Install returns normally, so the installer does not roll back.
				Trace.WriteLine("Exception: " + exc.ToString());
			}
			Debug.Listeners.Remove(myTraceListener);
			myTraceListener.Dispose();
		}


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

	}
}
