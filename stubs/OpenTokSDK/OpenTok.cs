// Stand-in for the OpenTok .NET SDK and the OpenTok video platform behind it, which can't be
// reached here. Only the members that the service calls. The "platform" is a folder named by the
// app setting opentok_archiveFolder: one .json record per archive (id, sessionId, name, status,
// createdAt, duration, partnerId, reason) beside its recording <id>.mp4.
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace OpenTokSDK
{
    public class Archive
    {
        public string Id { get; set; }
        public string SessionId { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        /// <summary>Unix time in milliseconds.</summary>
        public long CreatedAt { get; set; }
        public long Duration { get; set; }
        public long PartnerId { get; set; }
        public string Reason { get; set; }
        public long Size { get; set; }
        public string Url { get; set; }
    }

    public class ArchiveList : List<Archive>
    {
        public ArchiveList(IEnumerable<Archive> archives) : base(archives) { }
    }

    public class OpenTok
    {
        /// <summary>The stand-in checks no credentials.</summary>
        public OpenTok(int apiKey, string apiSecret)
        {
        }

        /// <summary>The archives in the folder, newest first, from offset, at most count.</summary>
        public ArchiveList ListArchives(int offset, int count)
        {
            string folder = ConfigurationManager.AppSettings["opentok_archiveFolder"];
            var archives = Directory.GetFiles(folder, "*.json").Select(path =>
            {
                Archive archive = JsonConvert.DeserializeObject<Archive>(File.ReadAllText(path));
                var recording = new FileInfo(Path.Combine(folder, archive.Id + ".mp4"));
                archive.Size = recording.Exists ? recording.Length : 0;
                archive.Url = recording.Exists ? new System.Uri(recording.FullName).AbsoluteUri : null;
                return archive;
            });
            return new ArchiveList(archives.OrderByDescending(a => a.CreatedAt).Skip(offset).Take(count));
        }
    }
}
