// Stand-ins for the host application's parts that the FSO update uses: the drives' file system, the
// configuration settings and the safety authorization, working on the in-memory drives of Core.Lib.
using System.Collections.Generic;
using System.IO;
using System.Text;
using Core.Lib.Interface;

namespace Core.Interfaces
{
    /// <summary>Writes files into the drives of a server, where they read back.</summary>
    public class DriveFileSystem : IDriveFileSystem
    {
        private readonly Server server;

        public DriveFileSystem(Server server)
        {
            this.server = server;
        }

        public string ReadFileContent(int channel, int node, string fileName) =>
            this.server.ReadFile(channel, node, null, 0, fileName, out var content) == 0 ? Encoding.UTF8.GetString(content) : null;

        public bool WriteFile(MemoryStream content, int fileType, string fileName, int channel, int node, string driveName)
        {
            var drive = this.server.Find(channel, node);
            if (drive?.IsConnected != true || content == null)
            {
                return false;
            }

            drive.Files[fileName] = content.ToArray();
            return true;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Settings as their user sets them; a key never set reads as null.</summary>
    public class ConfigurationSettingsProvider : IConfigurationSettingsProvider
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string this[string key]
        {
            get => key != null && this.values.TryGetValue(key, out var value) ? value : null;
            set => this.values[key] = value;
        }
    }
}

namespace Core.Safety
{
    /// <summary>Accepts only the safety password the connected drive holds.</summary>
    public class SafetyAuthorizer : ISafetyAuthorizer
    {
        public bool Authorize(IUiDrive drive, string password) =>
            drive is Drive stored && stored.IsConnected && stored.SafetyPassword != null && stored.SafetyPassword == password;
    }
}
