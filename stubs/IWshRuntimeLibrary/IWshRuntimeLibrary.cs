// Stand-in for Windows Script Host's shortcut object (the IWshRuntimeLibrary COM library), which
// this machine lacks: only the members the installer calls. Save() writes a real Shell Link
// (.lnk) file as [MS-SHLLINK] lays it out.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
	public interface WshShell
	{
		object CreateShortcut(string pathLink);
	}

	public interface IWshShortcut
	{
		string TargetPath { get; set; }
		string IconLocation { get; set; }
		void Save();
	}

	/// <summary>
	/// Creates shortcuts.
	/// </summary>
	public class WshShellClass : WshShell
	{
		public object CreateShortcut(string pathLink)
		{
			return new WshShortcut(pathLink);
		}
	}

	/// <summary>
	/// A shortcut to a local file, saved at the path it was created with.
	/// </summary>
	class WshShortcut : IWshShortcut
	{
		private string _pathLink;

		public WshShortcut(string pathLink)
		{
			_pathLink = pathLink;
		}

		public string TargetPath { get; set; }
		public string IconLocation { get; set; }

		/// <summary>
		/// Writes the header, a LinkInfo holding the target and the icon path as string data,
		/// replacing any file already there.
		/// </summary>
		public void Save()
		{
			int comma = IconLocation.LastIndexOf(',');
			string icon = IconLocation.Substring(0, comma);
			// LocalBasePath, then an empty CommonPathSuffix
			byte[] paths = Encoding.Default.GetBytes(TargetPath + "\0\0");
			using (BinaryWriter w = new BinaryWriter(File.Create(_pathLink)))
			{
				w.Write(0x4C);
				w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
				w.Write(0x02 | 0x40 | 0x80); // HasLinkInfo, HasIconLocation, IsUnicode
				w.Write(new byte[32]); // attributes, times, file size
				w.Write(Int32.Parse(IconLocation.Substring(comma + 1)));
				w.Write(1); // SW_SHOWNORMAL
				w.Write(new byte[12]); // hot key, reserved

				// LinkInfo: a 28-byte header, a 17-byte VolumeID, the paths
				w.Write(45 + paths.Length);
				w.Write(28);
				w.Write(1); // VolumeIDAndLocalBasePath
				w.Write(28);
				w.Write(45);
				w.Write(0);
				w.Write(44 + paths.Length);
				w.Write(17);
				w.Write(3); // DRIVE_FIXED
				w.Write(0);
				w.Write(16); // empty volume label
				w.Write((byte)0);
				w.Write(paths);

				w.Write((short)icon.Length);
				w.Write(Encoding.Unicode.GetBytes(icon));
				w.Write(0); // terminal block
			}
		}
	}
}
