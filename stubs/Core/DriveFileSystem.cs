// Stand-in for the host application's drive file system (Core.Interfaces): the files of the in-memory drives.
using System.IO;
using System.Text;
using Core.Lib.Interface;

namespace Core.Interfaces
{
    public class DriveFileSystem : IDriveFileSystem
    {
        private readonly Server server;

        public DriveFileSystem(Server server)
        {
            this.server = server;
        }

        public string ReadFileContent(int channel, int node, string fileName)
        {
            var drive = this.server.Find(channel, node);
            return drive?.IsConnected == true && drive.Files.TryGetValue(fileName, out var content) ? Encoding.UTF8.GetString(content) : null;
        }

        public bool WriteFile(MemoryStream content, int fileType, string fileName, int channel, int node, string driveName)
        {
            var drive = this.server.Find(channel, node);
            if (drive?.IsConnected != true)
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
}
