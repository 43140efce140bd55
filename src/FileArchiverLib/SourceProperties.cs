/*
 * Source half of an archive request: folder, name filters, content filter, subfolder flag and date
 * cutoff, serialized as a data contract for the Archive operation.
 */
using System;
using System.Runtime.Serialization;

namespace FileArchiverLib 
{
    [DataContract]
    public class SourceProperties 
    {
        [DataMemberAttribute()]
        public string SourceFolder { get; set; }

        [DataMemberAttribute()]
        public string RegularExpression { get; set; }

        [DataMemberAttribute()]
        public string WildCardExpression { get; set; }

        [DataMemberAttribute()]
        public string SearchInFileRegex { get; set; }

        [DataMemberAttribute()]
        public bool IncludeSubFolders { get; set; }

        [DataMemberAttribute()]
        public DateTime ArchiveBeforeDate { get; set; }

        public SourceProperties()
        {
            // The cutoff starts at today's midnight and ArchiveConfigItem shifts it by its day
            // offset; an empty RegularExpression makes GetFilesToMove use the wildcard instead.
            ArchiveBeforeDate = DateTime.Today;
            IncludeSubFolders = false;
            WildCardExpression = "*.*";
            RegularExpression = "";
            SearchInFileRegex = "";
        }
    }
}
