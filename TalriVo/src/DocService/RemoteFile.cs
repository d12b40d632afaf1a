/*
 * Describes one file as a data contract: the parameterless constructor leaves it with zero length
 * and every flag false, while the FileInfo constructor fills it as an accessible, cached, not-new
 * file.
 */
using System;
using System.Runtime.Serialization;
using System.IO;

namespace DocService
{
    [DataContract]
    public class RemoteFile
    {

        public RemoteFile()
        {
            Length = 0;
            Accessible = false;
            Cached = false;
            New = false;
        }

        public RemoteFile(FileInfo info)
        {
            // The display name drops only the last extension, so a name of report.final.docx gives
            // report.final, while FileName keeps report.final.docx.
            DisplayName = Path.GetFileNameWithoutExtension(info.Name);
            FileName = info.Name;
            Length = info.Length;
            Modified = info.LastWriteTime;
            Accessible = true;
            Cached = true;
            New = false;
        }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long Length { get; set; }

        [DataMember]
        public DateTime Modified { get; set; }

        [DataMember]
        public bool Accessible { get; set; }

        [DataMember]
        public bool Cached { get; set; }

        [DataMember]
        public bool New { get; set; }
    }
}
