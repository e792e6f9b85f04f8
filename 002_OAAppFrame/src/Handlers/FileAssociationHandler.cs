using System.Collections.Generic;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace OAAppFrame.Handlers
{
    /// <summary>
    /// Registers a file extension for the current user (HKCU\Software\Classes): the extension
    /// points to a ProgID made of FullName and Extension, which holds the proper name, the icon and
    /// one shell command per verb. Windows only.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class FileAssociationHandler
    {
        public string Extension = "";
        public string FullName = "";
        public string ProperName = "";
        public string IconPath = "";

        private readonly SortedDictionary<string, string> _commands = new SortedDictionary<string, string>();

        private const string ClassesKey = @"Software\Classes";

        private string ProgId
        {
            get { return FullName.Replace(" ", "") + Extension; }
        }

        public void AddCommand(string verb, string command)
        {
            _commands[verb] = command;
        }

        /// <summary>
        /// True when every value Create writes is already in the registry.
        /// </summary>
        public bool IsUpToDate()
        {
            if (!Equals(ReadDefault(Extension), ProgId)) return false;
            if (!Equals(ReadDefault(ProgId), ProperName)) return false;
            if (!Equals(ReadDefault(ProgId + @"\DefaultIcon"), IconPath)) return false;
            foreach (var command in _commands)
            {
                if (!Equals(ReadDefault(ProgId + @"\shell\" + command.Key + @"\command"), command.Value)) return false;
            }
            return true;
        }

        public void Create()
        {
            WriteDefault(Extension, ProgId);
            WriteDefault(ProgId, ProperName);
            WriteDefault(ProgId + @"\DefaultIcon", IconPath);
            foreach (var command in _commands)
            {
                WriteDefault(ProgId + @"\shell\" + command.Key + @"\command", command.Value);
            }
        }

        private static string ReadDefault(string subKey)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ClassesKey + @"\" + subKey))
            {
                return key?.GetValue("") as string;
            }
        }

        private static void WriteDefault(string subKey, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ClassesKey + @"\" + subKey))
            {
                key.SetValue("", value);
            }
        }
    }
}
