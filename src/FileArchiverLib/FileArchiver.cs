/*
 * Moves files that match a source filter and are older than a cutoff into dated subfolders of a
 * destination, optionally packing each subfolder into a zip archive. Archive drives the run:
 * GetFilesToMove lists candidates, and ValidateSource checks each against the cutoff using the
 * timestamp the destination style names. The same style picks the subfolder name. When zipping, an
 * existing archive for a subfolder is first unpacked so new files join its old contents; after all
 * moves, each touched subfolder is zipped again and removed. Errors inside Archive are caught and
 * written to the Windows Application event log.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.IO;

using System.Diagnostics;

using System.Text.RegularExpressions;

using ICSharpCode.SharpZipLib.Zip;

namespace FileArchiverLib
{
    #region FileArchiver

    /// <summary>
    /// Holds no fields, so each call works only from the properties passed in.
    /// </summary>
    public class FileArchiver : IFileArchiver
    {
        /// <summary>
        /// Creates a list of files from the source directory
        /// </summary>
        /// <param name="source">The source properties</param>
        /// <param name="destination">The destination properties</param>
        /// <returns>List of files to move</returns>
        private List<FileInfo> GetFilesToMove(SourceProperties source, DestinationProperties destination)
        {
            // A missing source folder makes GetFiles throw; Archive catches that, logs it and
            // returns false.
            DirectoryInfo dir = new DirectoryInfo(source.SourceFolder);
            List<FileInfo> fileList = new List<FileInfo>();
            IEnumerable<FileInfo> tmpList;

            // A non-empty RegularExpression takes precedence and WildCardExpression is then
            // ignored. The regex is tested against the file name only, without its folder, and is
            // unanchored, so a pattern matching any part of the name counts.
            if (source.RegularExpression.Length > 0)
            {
                // Grab all files and check with regular expression
                tmpList = dir.GetFiles("*.*",
                    source.IncludeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

                foreach (FileInfo file in tmpList)
                {
                    Match m = Regex.Match(file.Name, source.RegularExpression);

                    if (m.Success)
                    {
                        // Check if we should dig into the file and validate it
                        if (source.SearchInFileRegex.Length > 0)
                        {
                            // The whole file is read as text, so content filtering loads each
                            // candidate fully into memory.
                            String fileContent = System.IO.File.ReadAllText(file.FullName);

                            Match fileMatch = Regex.Match(fileContent, source.SearchInFileRegex);

                            if (fileMatch.Success)
                                fileList.Add(file);
                        }
                        else
                            fileList.Add(file);
                    }
                }
            }
            else
            {
                // Without a regex the wildcard goes straight to GetFiles; the default *.* from
                // SourceProperties picks every file.
                tmpList = dir.GetFiles(source.WildCardExpression,
                    source.IncludeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

                foreach (FileInfo file in tmpList)
                {
                    // Check if we should dig into the file and validate it
                    if (source.SearchInFileRegex.Length > 0)
                    {
                        String fileContent = System.IO.File.ReadAllText(file.FullName);

                        Match fileMatch = Regex.Match(fileContent, source.SearchInFileRegex);

                        if (fileMatch.Success)
                            fileList.Add(file);
                    }
                    else
                        fileList.Add(file);
                }
            }

            return fileList;
        }

        /// <summary>
        /// Take a given file and determine if it meets the time criteria
        /// Return false if the file shouldn't be archived
        /// </summary>
        /// <param name="source">The source properties</param>
        /// <param name="destination">The destination properties</param>
        /// <param name="file">The file to validate</param>
        /// <returns></returns>
        private bool ValidateSource(SourceProperties source, DestinationProperties destination, FileInfo file)
        {
            // A file qualifies only when its chosen timestamp is strictly earlier than
            // ArchiveBeforeDate; equal or later returns false. Created styles compare
            // CreationTime, while the modified styles and the default, which covers
            // ByLastModifiedDate, compare LastWriteTime. Example: with the cutoff at today's
            // midnight, a file last written yesterday compares as earlier and is archived, while
            // one written this morning is skipped.
            switch (destination.DestinationStyle)
            {
                case DestinationStyle.ByLastModifiedMonth:
                    if (file.LastWriteTime.CompareTo(source.ArchiveBeforeDate) >= 0)
                        return false;
                    break;
                case DestinationStyle.ByLastModifiedYear:
                    if (file.LastWriteTime.CompareTo(source.ArchiveBeforeDate) >= 0)
                        return false;
                    break;
                case DestinationStyle.ByCreatedDate:
                    if (file.CreationTime.CompareTo(source.ArchiveBeforeDate) >= 0)
                        return false;
                    break;
                case DestinationStyle.ByCreatedMonth:
                    if (file.CreationTime.CompareTo(source.ArchiveBeforeDate) >= 0)
                        return false;
                    break;
                case DestinationStyle.ByCreatedYear:
                    if (file.CreationTime.CompareTo(source.ArchiveBeforeDate) >= 0)
                        return false;
                    break;
                default:
                    if (file.LastWriteTime.CompareTo(source.ArchiveBeforeDate) >= 0)
                        return false;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Take a given folder and compress it
        /// </summary>
        /// <param name="sourceFolder">Folder to compress</param>
        /// <param name="zippedFileName">Save as name</param>
        private void CompressFolder(string sourceFolder, string zippedFileName)
        {
            // Only files directly in the folder are added, each as a flat entry named by its file
            // name; File.Create replaces any archive already at that path.
            ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(zippedFileName));

            foreach (string f in Directory.GetFiles(sourceFolder))
            {
                FileInfo fileInfo = new FileInfo(f);
                ZipEntry zipEntry = new ZipEntry(fileInfo.Name);

                FileStream fileStream = File.OpenRead(f);
                // Each file is buffered whole; Convert.ToInt32 throws OverflowException for a file
                // larger than int.MaxValue bytes, which Archive logs for that folder.
                byte[] buffer = new byte[Convert.ToInt32(fileStream.Length)];

                fileStream.Read(buffer, 0, (int)fileStream.Length);

                zipEntry.DateTime = fileInfo.LastWriteTime;
                // Size and DateTime are set before PutNextEntry so the entry header carries the
                // file's length and last write time.
                zipEntry.Size = fileStream.Length;
                fileStream.Close();
                zipOutputStream.PutNextEntry(zipEntry);
                zipOutputStream.Write(buffer, 0, buffer.Length);

            }
            // Finish writes the archive's central directory, and Close then closes the underlying
            // file stream.
            zipOutputStream.Finish();
            zipOutputStream.Close();
        }

        /// <summary>
        /// Decompresses a given file
        /// </summary>
        /// <param name="zipFile">File to unzip</param>
        /// <param name="outputFolder">Where to save output</param>
        static void UnCompressFolder(string zipFile, string outputFolder)
        {
            ZipInputStream s = new ZipInputStream(File.OpenRead(zipFile));

            ZipEntry theEntry;

            // The output folder is created at the first entry, so an archive with no entries
            // creates no folder.
            while ((theEntry = s.GetNextEntry()) != null)
            {

                if (!Directory.Exists(outputFolder))
                    Directory.CreateDirectory(outputFolder);

                // Entries are written flat into the output folder by name, matching the layout
                // CompressFolder produces; File.Create overwrites a same-named file.
                FileStream streamWriter = File.Create(outputFolder + Path.DirectorySeparatorChar + theEntry.Name);

                int size = (int)theEntry.Size;
                byte[] data = new byte[size];

                // The buffer is sized from the entry's recorded size, and the loop copies until
                // Read returns zero at the end of the current entry.
                while (true)
                {
                    size = s.Read(data, 0, data.Length);

                    if (size > 0)
                    {
                        streamWriter.Write(data, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }
                streamWriter.Close();
            }
            s.Close();
        }

        /// <summary>
        /// Log an error
        /// </summary>
        /// <param name="error">Error to log</param>
        private void LogError(string error)
        {
            string source = "File Archiver";
            string log = "Application";

            // The event source is registered under the Application log on first use; then each
            // message is written as an Error entry.
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, log);

            EventLog.WriteEntry(source, error, EventLogEntryType.Error);
        }

        /// <summary>
        /// Archive files as described
        /// </summary>
        /// <param name="source">The source properties</param>
        /// <param name="destination">The destination properties</param>
        /// <returns>true for success</returns>
        public bool Archive(SourceProperties source, DestinationProperties destination)
        {
            List<FileInfo> fileList = null;

            // Only a failure while listing files makes Archive return false; failures for single
            // files or folders are logged and the run continues.
            try
            {
                // Get the files that this need to archive
                fileList = GetFilesToMove(source, destination);
            }
            catch (Exception ex)
            {
                // Log the error
                LogError(String.Format("Exception: Could not load files to move: {0}", ex.Message));

                return false;
            }

            if (fileList == null)
                return false;

            List<String> compressedFolderList = new List<String>();

            foreach (FileInfo f in fileList)
            {
                try
                {
                    if (!ValidateSource(source, destination, f))
                        continue;

                    string destinationPath = "";

                    // determine directory to save to, if it doesn't exist, make it!
                    string dirName = f.LastWriteTime.ToString("MM-dd-yyyy");

                    // Month styles use MMMM, the full month name in the current culture, so files
                    // from the same month of different years share one folder; year styles use the
                    // four-digit year.
                    switch (destination.DestinationStyle)
                    {
                        case DestinationStyle.ByLastModifiedMonth:
                            dirName = f.LastWriteTime.ToString("MMMM");
                            break;
                        case DestinationStyle.ByLastModifiedYear:
                            dirName = f.LastWriteTime.ToString("yyyy");
                            break;
                        case DestinationStyle.ByCreatedDate:
                            dirName = f.CreationTime.ToString("MM-dd-yyyy");
                            break;
                        case DestinationStyle.ByCreatedMonth:
                            dirName = f.CreationTime.ToString("MMMM");
                            break;
                        case DestinationStyle.ByCreatedYear:
                            dirName = f.CreationTime.ToString("yyyy");
                            break;
                    }

                    // A separator is inserted only when DestinationFolder does not already end
                    // with one; an empty DestinationFolder makes the index -1 and throws, which
                    // the per-file catch logs.
                    if (destination.DestinationFolder[destination.DestinationFolder.Length-1] != Path.DirectorySeparatorChar)
                        destinationPath = destination.DestinationFolder + Path.DirectorySeparatorChar + dirName;
                    else
                        destinationPath = destination.DestinationFolder + dirName;

                    // When using compression add destination to
                    // list of folders to compress after adding
                    // all files.
                    if(destination.ZipOutput == true)
                        if (compressedFolderList.Exists(item => item == destinationPath) == false)
                            compressedFolderList.Add(destinationPath);

                    // If the target folder name exist, and isn't unpacked yet, then uncompress it
                    if (File.Exists(destinationPath + ".zip") && !Directory.Exists(destinationPath))
                        UnCompressFolder(destinationPath + ".zip", destinationPath);

                    // The folder is queued for compression before any overwrite check, so it is
                    // zipped even if this file is then skipped. Extraction has to come before this
                    // creation step: once the folder exists the unpack test no longer fires, and
                    // the later zip would replace the old archive without its contents.
                    if (!Directory.Exists(destinationPath))
                        Directory.CreateDirectory(destinationPath);

                    // Actual file path to move to
                    destinationPath = destinationPath + Path.DirectorySeparatorChar + f.Name;

                    // If this file already exists in the destination then delete it if we're supposed to overwrite files
                    if (File.Exists(destinationPath))
                    {
                        // With overwriting off, the existing destination file is kept and the
                        // source file stays where it is.
                        if (destination.OverwriteFiles)
                            File.Delete(destinationPath);
                        else
                            continue;
                    }

                    // Move the file
                    File.Move(f.FullName, destinationPath);
                }
                catch (Exception ex)
                {
                    // Log the error
                    LogError(String.Format("Exception: Could not move files: {0}", ex.Message));
                }
            }

            // Compress the destination folder(s) if we're supposed to
            if(destination.ZipOutput)
                foreach (String s in compressedFolderList)
                {
                    // Each folder is deleted, with its contents, only after its archive is written
                    // without error; a failed compression leaves the folder in place and moves on
                    // to the next one.
                    try
                    {
                        CompressFolder(s, s + ".zip");
                        Directory.Delete(s, true);
                    }
                    catch (Exception ex)
                    {
                        // Log the error
                        LogError(String.Format("Exception: Could not compress folder {0}: {1}", s, ex.Message));
                    }
                }

            // True does not mean every file moved; per-file errors appear only in the event log.
            return true;
        }
    }
    #endregion

    #region DestinationProperties

    /// <summary>
    /// Destination half of an archive request, passed through the service contract.
    /// </summary>
    [DataContract]
    public class DestinationProperties
    {
        [DataMemberAttribute()]
        public string DestinationFolder { get; set; }

        [DataMemberAttribute()]
        public DestinationStyle DestinationStyle { get; set; }

        public bool ZipOutput { get; set; }

        public bool OverwriteFiles { get; set; }

        public DestinationProperties()
        {
            // ByLastModifiedDate is the default style, which GetDestinationProperties leaves in
            // place for an unrecognized destinationStyle string.
            this.DestinationStyle = FileArchiverLib.DestinationStyle.ByLastModifiedDate;
            ZipOutput = false;
        }
    }

    #endregion

    #region Enums

    /// <summary>
    /// Member names match the destinationStyle strings accepted in configuration; each picks both
    /// the timestamp tested against the cutoff and the folder name format.
    /// </summary>
    [DataContract]
    public enum DestinationStyle
    {
        [EnumMember]
        ByLastModifiedDate,
        [EnumMember]
        ByLastModifiedMonth,
        [EnumMember]
        ByLastModifiedYear,
        [EnumMember]
        ByCreatedDate,
        [EnumMember]
        ByCreatedMonth,
        [EnumMember]
        ByCreatedYear
    };

    #endregion
}
