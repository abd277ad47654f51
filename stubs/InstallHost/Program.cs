// Stand-in for Windows Installer, the host of the custom action: it hands the installer its
// context, assemblypath and each /Name=value argument, and calls Install.
using System.Collections;
using System.Configuration.Install;
using ZalriDor.MorphInstallClass;

class Program
{
	static void Main(string[] args)
	{
		MorphDriverInstallerClass installer = new MorphDriverInstallerClass();
		installer.Context = new InstallContext();
		installer.Context.Parameters["assemblypath"] = typeof(MorphDriverInstallerClass).Assembly.Location;
		foreach (string arg in args)
		{
			string[] pair = arg.TrimStart('/').Split(new char[] { '=' }, 2);
			installer.Context.Parameters[pair[0]] = pair[1];
		}
		installer.Install(new Hashtable());
	}
}
