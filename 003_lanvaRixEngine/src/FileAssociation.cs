/*
 * Links a file extension to the running executable for the current user by writing a ProgID under
 * HKCU Software\Classes. It can also check whether that link still points at this executable.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace lanvaRix.Engine
{
	public static class FileAssociation
	{
		[DllImport("shell32.dll")]
		private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

		/// <summary>
		/// Registriert eine Datei-Erweiterung fuer den aktuellen Benutzer (HKCU),
		/// so dass verknuepfte Dateien mit diesem Programm geoeffnet werden koennen.
		/// </summary>
		public static void Register(string extension, string friendlyName, string progId)
		{
			// Throws before any registry write if the executable path is unknown, so no partial
			// association is written.
			string exePath = Environment.ProcessPath ?? throw new InvalidOperationException("Executable path could not be determined.");

			using (RegistryKey key = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{progId}"))
			{
				key.SetValue(null, friendlyName);

				// Points the icon at index 0 of the executable; the open command quotes both the
				// exe path and %1 so paths with spaces stay intact.
				using (RegistryKey iconKey = key.CreateSubKey("DefaultIcon"))
					iconKey.SetValue(null, $"\"{exePath}\",0");

				using (RegistryKey commandKey = key.CreateSubKey(@"shell\open\command"))
					commandKey.SetValue(null, $"\"{exePath}\" \"%1\"");
			}

			// The extension key's default value names the ProgID, which ties the extension to the
			// keys written above.
			using (RegistryKey extKey = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{extension}"))
			{
				extKey.SetValue(null, progId);
			}

			try
			{
				// SHCNE_ASSOCCHANGED with null items asks the shell to refresh its
				// association-based icons and handlers.
				SHChangeNotify(0x8000000 /* SHCNE_ASSOCCHANGED */, 0, IntPtr.Zero, IntPtr.Zero);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns true only if the extension maps to progId and the open command contains the
		/// current exe path, compared case-insensitively; a missing key, an unknown path, or an
		/// access or I/O failure gives false.
		/// </summary>
		public static bool IsRegistered(string extension, string progId)
		{
			try
			{
				string exePath = Environment.ProcessPath;
				if (exePath == null) return false;

				using (RegistryKey extKey = Registry.CurrentUser.OpenSubKey($@"Software\Classes\{extension}"))
				{
					if (extKey?.GetValue(null) as string != progId) return false;

					using (RegistryKey cmdKey = Registry.CurrentUser.OpenSubKey($@"Software\Classes\{progId}\shell\open\command"))
					{
						string command = cmdKey?.GetValue(null) as string ?? string.Empty;
						return command.Contains(exePath, StringComparison.OrdinalIgnoreCase);
					}
				}
			}
			catch (UnauthorizedAccessException) 
			{
				return false; 
			}
			catch (System.IO.IOException)
			{
				return false;
			}
		}
	}
}
