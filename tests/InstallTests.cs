/*
 * Tests the installer end to end by running the install host under mono as a separate process,
 * with HOME, the Mono registry and a local event log all pointed into one temporary folder. Each
 * test then reads what is left there: registry values.xml files, the shortcut or log files. A test
 * that needs a preset key calls InstallInfo before Run.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZalriDor.MorphInstallClass.Tests
{
	/// <summary>
	/// Runs the start, as the setup runs Install, in a folder of its own that holds the
	/// registry, the event log and the Startup folder.
	/// </summary>
	public class InstallTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own random folder.
		/// </summary>
		private string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		private string Run(params string[] args)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallHost.exe") + " " + String.Join(" ", args));
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.WorkingDirectory = Directory.CreateDirectory(_dir).FullName;
			start.EnvironmentVariables["HOME"] = _dir;
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = _dir;
			start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(_dir, "log");
			using (Process host = Process.Start(start))
			{
				// Reading all output before WaitForExit keeps the host from blocking on a full
				// pipe.
				string output = host.StandardOutput.ReadToEnd();
				host.WaitForExit();
				// Every run must exit with 0, including the failure test.
				Assert.Equal(0, host.ExitCode);
				return output;
			}
		}

		private string Values(string key)
		{
			string path = Path.Combine(_dir, key, "values.xml");
			// A key the installer never wrote reads as "".
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}

		private string InstallInfo(string values)
		{
			string key = Path.Combine(_dir, "LocalMachine/software/zalridor/installinfo");
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"), values);
			return key;
		}

		[Fact]
		public void DriverInstallCountsEachRun()
		{
			string key = InstallInfo("<values></values>");
			Run();
			// Starting from an empty key, the first run writes 1 and the second writes 2.
			Assert.Contains("type=\"int\">1<", Values(key));
			Run();
			Assert.Contains("type=\"int\">2<", Values(key));
		}

		[Fact]
		public void DefaultDeviceIsSetOnlyByANonzeroNumber()
		{
			string mapper = ".mono/registry/CurrentUser/software/microsoft/multimedia/sound mapper";
			// "yes" is not a number, so nothing is written to the mapper key.
			Run("/SetDefaultDevice=yes");
			Assert.Equal("", Values(mapper));
			Run("/SetDefaultDevice=1");
			string values = Values(mapper);
			Assert.Contains("name=\"Record\"\ntype=\"string\">ZalriDor Audio Driver<", values);
			Assert.Contains("name=\"ConsoleVoiceComRecord\"\ntype=\"string\">ZalriDor Audio Driver<", values);
			Assert.Contains("name=\"PreferredOnly\"\ntype=\"int\">0<", values);
			Assert.Contains("name=\"SetupPreferredAudioDevicesCount\"\ntype=\"int\">0<", values);
		}

		[Fact]
		public void StartupShortcutPointsAtTheApplicationAndIsReplaced()
		{
			Run("/LaunchOnStart=1");
			Run("/LaunchOnStart=1");
			// Two runs still leave one file, so the second save replaces the first.
			string link = Assert.Single(Directory.GetFiles(_dir, "*.lnk"));
			Assert.Equal("MorphVOXClassic.lnk", Path.GetFileName(link));
			string app = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MorphVOXClassic.exe");
			// Save writes the target path in Encoding.Default followed by NUL bytes.
			Assert.Contains(app + "\0", System.Text.Encoding.Default.GetString(File.ReadAllBytes(link)));
		}

		[Fact]
		public void LaunchStartsTheApplication()
		{
			Assert.Equal("Application stand-in started\n", Run("/InstallLaunch=1"));
			Assert.False(Directory.Exists(Path.Combine(_dir, "log")));
		}

		[Fact]
		public void FailureIsLoggedAndInstallReturns()
		{
			// A string where a count is expected makes the install throw InvalidCastException; the
			// empty output shows the application was not launched.
			InstallInfo("<values><value name=\"AudioDriverRefCnt\" type=\"string\">one</value></values>");
			Assert.Equal("", Run("/InstallLaunch=1"));
			string entry = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(_dir, "log/SB Install"))));
			Assert.Contains("Source: ZalriDor", entry);
			Assert.Contains("Exception: System.InvalidCastException", entry);
		}
	}
}
