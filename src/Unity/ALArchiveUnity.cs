/*
 * Unpacks a tar archive, loaded as a Unity TextAsset, into a Zallezo folder under the data
 * directory, and reads the app info JSON from that folder. The public CreateFilesAndDirectories
 * creates the folder, wraps the asset bytes in a MemoryStream and hands it to the size-checking
 * overload, which passes it to the record loop. That loop walks the archive in 512-byte blocks,
 * reading each header's type, name and octal size by absolute position. It creates directories and
 * copies file data, and gunzips any ".gz" entry into a file without that extension. Each helper
 * moves the stream's Position itself and puts it back to 0, so the stream must be seekable.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace BranoVex.Unity
{
    /// <summary>
    /// Tar-backed IALArchive: all archive reading goes through absolute stream positions, so no
    /// read depends on where the previous one left off.
    /// </summary>
    class ALArchiveUnity : IALArchive
    {
        /// <summary>
        /// Header layout of the standard tar format: 512-byte blocks, name in bytes 0–99, octal
        /// size in bytes 124–135, type flag at byte 156.
        /// </summary>
        private static readonly int ALTAR_BLOCK_SIZE = 512;
        private static readonly int ALTAR_TYPE_POSITION = 156;
        private static readonly int ALTAR_NAME_POSITION = 0;
        private static readonly int ALTAR_NAME_SIZE = 100;
        private static readonly int ALTAR_SIZE_POSITION = 124;
        private static readonly int ALTAR_SIZE_SIZE = 12;
        private static readonly int ALTAR_MAX_BLOCK_LOAD_IN_MEMORY = 100; // Most blocks will be 512 bytes, but just to be safe
        private static readonly int ALTAR_MAXSIZE = 50 * 1024;
        /// <summary>
        /// Everything this class writes or reads lives under dataDir/Zallezo; the settings archive
        /// is unpacked straight into that folder.
        /// </summary>
        private const string ZALLEZO_DIR_NAME = "Zallezo";
        private const string ZALLEZO_APPINFO_NAME = "app.zallezo";
        private const string ZALLEZO_RESOURCE_DATA_SUBDIR = "Data";
        public ALArchiveUnity()
        {
         
            
        }
        /// <summary>
        /// Loads the app info from the file app.zallezo in the Zallezo dir under [dataDir]
        /// </summary>
        /// <param name="dataDir">The place where the Zallezo app directory is located (Env.getExternalStoragePublicDirectory</param>
        /// <param name="info">an ALAPPInfo class instance used as the target to override, use new instance if you don't have one or don't need it</param>
        /// <returns>an ALAppInfo instance containing infos from file or given info</returns>
        public ALAppInfo LoadAppInfo(string dataDir, string settingsFilePath, string settingsFileName, ALAppInfo info = null)
        {
            // With dataDir "/data" this reads "/data/Zallezo/app.zallezo", a file that unpacking
            // the settings archive can produce.
            string fn = System.IO.Path.Combine(System.IO.Path.Combine(dataDir, ZALLEZO_DIR_NAME), ZALLEZO_APPINFO_NAME);

            // A missing or unreadable file throws here and is not caught in this method; only JSON
            // errors are caught in the parser below.
            String content = System.IO.File.ReadAllText(fn);

            return loadAppInfoFromString(content, info);
        }
        /// <summary>
        /// Converts an Json String into an ALAppInfo object, overrides the give object if it exist and has the same AppId
        /// </summary>
        /// <param name="appInfoString">a JsonString representing an ALAppInfoInstance</param>
        /// <param name="info">an ALAppInfo instance to use as target to override, can be null</param>
        /// <returns></returns>
        private ALAppInfo loadAppInfoFromString(String appInfoString, ALAppInfo info = null)
        {
            try
            {
                if (info != null)
                {
                    // With a target given, the JSON fields are written into that same instance, so
                    // the caller's object is updated in place.
                    JsonUtility.FromJsonOverwrite(appInfoString, info);

                }
                else
                {
                    // Without a target, a fresh instance is built from the JSON.
                    info = JsonUtility.FromJson<ALAppInfo>(appInfoString);

                }
            }
            catch (Exception e)
            {
                // A parse failure is logged, not thrown; the caller then gets the unchanged
                // target, or null when none was passed.
                ALLog.Error("Error trying to read AppInfo from string! {0}", e);
            }

            return info;
        }
        /// <summary>
        /// Build the path to where we want to store the DB by platform standards
        /// </summary>
        /// <param name="dataDir">The path is embedded in the app private data, ie.. /Data/data/APPPACKAGE/... we only put the F part here</param>
        /// <param name="appId">In case the platform expects reside the db in a folder with the appId</param>
        /// <returns>The desired database dir full path, or null in case of an Error</returns>
        public string GetDatabaseDir(string dataDir, string appId)
        {
            // With dataDir "/data" and appId "abc" the result is "/data/Zallezo/abc"; this method
            // does not create the folder.
            return System.IO.Path.Combine(System.IO.Path.Combine(dataDir, ZALLEZO_DIR_NAME), appId);
        }
        /// <summary>
        /// Extracts the settings archive from the resources into the Zallezo dir under [dataDir]
        /// </summary>
        public bool CreateFilesAndDirectories(string dataDir, string settingsFileDir, string settingsFileName,bool skipExistingDirectories)
        {
            
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            bool retVal = false;

            // The destination is created before loading so the record loop can combine entry names
            // with an existing root.
            string destPath = System.IO.Path.Combine(dataDir, ZALLEZO_DIR_NAME);

            if (!System.IO.Directory.Exists(destPath))
            {
                System.IO.Directory.CreateDirectory(destPath);
            }

            

            ALLog.Debug("Executing platform independent CreateFilesAndDirectories.");
            Stream strCatalogStream = null;
            try
            {
                try
                {

                    // Resources.Load takes a path relative to a Resources folder, without the file
                    // extension.
                    var textAsset =Resources.Load<TextAsset>(settingsFileName);
                    if(textAsset == null)
                    {
                        ALLog.Debug("settings file not found! {0}", settingsFileName); 
                    }

                    // A MemoryStream over the asset bytes gives the seekable stream that the
                    // positional header reads need.
                    strCatalogStream = new MemoryStream(textAsset.bytes);
                }
                catch (Exception e)
                {
                    ALLog.Error("Error loading file from Resources {0}", e);
                }

                // A null stream here means the asset could not be loaded, and the method returns
                // false without touching the archive.
                if (strCatalogStream != null)
                {
                    // Exceptions other than IOException from the record loop, such as a bad octal
                    // size, are not caught in this method or in the overload it calls.
                    retVal = CreateFilesAndDirectories(destPath, strCatalogStream, skipExistingDirectories);
                }
                else
                {
                    ALLog.Error("Failed to load SettingsFile!");
                }
            }
            finally
            {
                // The stream is disposed whether unpacking succeeded, failed or threw.
                if (strCatalogStream != null)
                {
                    strCatalogStream.Dispose();
                }
            }
            sw.Stop();
            ALLog.Debug("CreateFilesAndDirectories finished in {0} with {1} ", sw.ElapsedMilliseconds, retVal);
            return retVal;
        }

        /// this method does  not belong to this Interface
        internal bool CreateFilesAndDirectories(string destPath, Stream tarInputStream, bool skipExistingDirectories)
        {
            long nsize;
            try
            {
                // Length is read up front because the record loop needs the total size to know
                // where to stop.
                nsize = tarInputStream.Length;
            }
            catch (System.IO.IOException e)
            {
                ALLog.Error("Error 101 - File does not exist: {0}", e, e);
                return false;
            }
            // Offsets in the record loop are int, so archives longer than int.MaxValue bytes are
            // refused.
            if (nsize > int.MaxValue)
            {
                ALLog.Error("Error 102 - File Too Big. Max Allowed: {0}", int.MaxValue / 1024d);
                return false;
            }
            int size = (int)nsize;
            bool retVal = false;

            try
            {

                // Only IOExceptions from the loop are turned into a false result here.
                retVal = CreateFilesAndDirectories(destPath, tarInputStream, size, skipExistingDirectories);

            }
            catch (System.IO.IOException e)
            {
                ALLog.Error("Error 103 - Archive Error: {0}", e, e);
            }

            return retVal;
        }

        /// this method does  not belong to this Interface
        private bool CreateFilesAndDirectories(string path, Stream tarStream, int size, bool skipExistingDirectories)
        {
            ALLog.Debug("CreateFilesAndDirectories called path: {0}, size: {1}", path, size);
            int offset = 0;


            // read records
            {
                // Each pass handles one header block plus any data blocks that follow it, then
                // moves offset to the next header.
                while (offset < size)
                {
                    // Starts at 1 for the header block itself; cases add the data blocks that
                    // follow it.
                    int blocks = 1; // Number of blocks this offset will add

                    // get block type
                    byte nType = this.TypeForFile(tarStream, offset);

                    switch (Convert.ToChar(nType))
                    {
                        case '0': // regular file
                            ALLog.Debug("Type : file");
                            // Name bytes up to the first NUL, decoded as UTF-8.
                            string fname = this.NameForFile(tarStream, offset);

                            // A "./" prefix is removed so "./Data/a.txt" lands at path/Data/a.txt.
                            if (fname.StartsWith("./"))
                            {
                                fname = fname.Substring(2);
                            }

                            string completeFilePath = System.IO.Path.Combine(path, fname);

                            // Data blocks follow the header, rounded up to whole blocks: fsize
                            // 1000 gives (999 / 512) + 1 = 2, so blocks becomes 3 and offset
                            // advances 1536 bytes.
                            int fsize = this.SizeForFile(tarStream, offset);

                            // An empty entry has no data blocks, so blocks stays 1; an empty file
                            // is still created at the target path.
                            if (fsize == 0)
                            {
                                ALLog.Error("Error 104 - Archive empty_file - {0}", completeFilePath);
                                System.IO.File.Create(completeFilePath).Dispose();
                            }
                            else
                            {
                                // Update our blocks count
                                blocks += (fsize - 1) / ALTAR_BLOCK_SIZE + 1;
                                bool skipFile = false;
                                // With skipping enabled, only entries inside a subfolder (name
                                // contains "/") are skipped, either when the file exists or, for
                                // "x.gz", when the unpacked "x" already exists.
                                if (skipExistingDirectories && fname.Contains("/"))
                                {
                                    if (System.IO.File.Exists(completeFilePath))
                                    {
                                        skipFile = true;
                                    }

                                    if (completeFilePath.EndsWith(".gz"))
                                    {
                                        string ungzippedFilePath = completeFilePath.Substring(0, completeFilePath.LastIndexOf("."));
                                        if (System.IO.File.Exists(ungzippedFilePath))
                                        {
                                            skipFile = true;
                                        }
                                    }
                                }
                                else if (fname.StartsWith("."))
                                {
                                    // Reached when skipping is off, or when the name has no "/":
                                    // any such name starting with "." is not written.
                                    skipFile = true;
                                }

                                if (!skipFile)
                                {
                                    // Data begins one block after the header; the block count
                                    // above is added either way, so a skipped file's data is still
                                    // passed over.
                                    this.WriteFileData(tarStream, offset + ALTAR_BLOCK_SIZE, fsize, completeFilePath);
                                }
                            }
                            break;
                        case '5': // directory
                            ALLog.Debug("Type : directory");

                            string dname = this.NameForFile(tarStream, offset);

                            // Entries for the archive root itself ("./" or ".") are ignored, since
                            // the root folder already exists.
                            if (!dname.Equals("./") && !dname.Equals("."))
                            {
                                if (dname.StartsWith("./"))
                                {
                                    dname = dname.Substring(2);
                                }

                                String completeDirectoryPath = System.IO.Path.Combine(path, dname);

                                bool skipDir = false;
                                // With skipping enabled, an existing nested directory is left
                                // alone; top-level directories are always passed to
                                // CreateDirectory, which does nothing if they exist.
                                if (skipExistingDirectories && dname.Contains("/") && System.IO.Directory.Exists(completeDirectoryPath))
                                {
                                    skipDir = true;
                                }
                                if (!skipDir)
                                {
                                    System.IO.Directory.CreateDirectory(completeDirectoryPath);
                                }

                            }

                            break;
                        // Zero blocks, such as the padding at the end of a tar file, add nothing
                        // and the loop steps one block forward.
                        case '\0': // null block
                            ALLog.Debug("Type : nullblock");
                            break;
                        case 'x': // extra header info
                            ALLog.Debug("Type : headerblock");
                            // The extended header's payload is skipped and not applied to the next
                            // entry: size 30 gives Ceiling(30 / 512.0) = 1, so blocks becomes 2.
                            blocks += (int)Math.Ceiling(this.SizeForFile(tarStream, offset) / (double)ALTAR_BLOCK_SIZE);
                            break;
                        /* Non-file items not supported */
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '6':
                        case '7':
                        case 'g':
                            ALLog.Error("Error 105 - Archive unsupported block");
                            int dsize = this.SizeForFile(tarStream, offset);
                            blocks += (int)Math.Ceiling(dsize / (double)ALTAR_BLOCK_SIZE);
                            break;
                        // Any other type flag stops unpacking with false; entries already written
                        // stay on disk.
                        default:
                            ALLog.Error("Error 106 - Archive invalid block type {0}", nType);
                            return false;
                    }

                    // Every header and data region fills whole 512-byte blocks, so offset always
                    // stays on a header boundary.
                    offset += blocks * ALTAR_BLOCK_SIZE;
                }

            }

            // Reaching the stream's end without an unknown type counts as success, even when files
            // were skipped or empty.
            return true;

        }

        /// this method does  not belong to this Interface
        private byte TypeForFile(Stream tarStream, int offset)
        {
            // Absolute position: header start plus 156.
            tarStream.Position = offset + ALTAR_TYPE_POSITION;
            byte b = (byte)tarStream.ReadByte();
            // Position goes back to 0 after each read, matching the other helpers, none of which
            // relies on the stream's previous position.
            tarStream.Position = 0;
            return b;
        }

        /// this method does  not belong to this Interface
        private string NameForFile(Stream tarStream, int offset)
        {
            // The name field starts at the header's first byte, so the header offset is used
            // unchanged.
            byte[] nameBuf = DataForFile(tarStream, offset, ALTAR_NAME_SIZE);
            int iEnd = 0;
            // Stops at the first NUL or at 100 bytes; a name filling all 100 bytes has no
            // terminator.
            for (iEnd = 0; iEnd < nameBuf.Length && nameBuf[iEnd] != 0x00; iEnd++) ;

            return Encoding.UTF8.GetString(nameBuf, 0, iEnd);
        }

        /// <summary>
        /// Reads the octal size field of the header at the given offset
        /// </summary>
        private int SizeForFile(Stream tarStream, int offset)
        {

            // The size field is 12 bytes of octal ASCII, usually NUL-terminated.
            byte[] buf = DataForFile(tarStream, offset + ALTAR_SIZE_POSITION, ALTAR_SIZE_SIZE);
            int iEnd = 0;

            Encoding encoding = Encoding.UTF8;
            for (iEnd = 0; iEnd < buf.Length && buf[iEnd] != 0x00; iEnd++) ;
            string sizeText = encoding.GetString(buf, 0, iEnd);
            // Trim removes padding spaces some tar writers put around the digits.
            sizeText = sizeText.Trim();

            // Parsed as base 8: "00000001750" gives 1000 bytes.
            return Convert.ToInt32(sizeText, 8);
        }

        /* write the data contained in part of the app file for an specific path */
        private void WriteFileData(Stream tarStream, int location, int length, string path)
        {
            ALLog.Debug("Writing File : stream location: {0}, length: {1}, path: {2}", location, length, path);
            // An existing file is deleted first so the copy fully replaces it.
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }

            // The caller passes the first data byte, one block after the header.
            tarStream.Position = location;
            System.IO.Stream fileStream = System.IO.File.Create(path);
            if (fileStream != null)
            {
                byte[] buffer;

                int FILE_BLOCK_SIZE = 2048;
                while (length > 0)
                {
                    // Copies in chunks of at most 2048 bytes; length counts down by bytes actually
                    // read, so the last chunk may be shorter.
                    int len = Math.Min(FILE_BLOCK_SIZE, length);

                    buffer = new byte[len];
                    int bytesRead = tarStream.Read(buffer, 0, len);
                    fileStream.Write(buffer, 0, bytesRead);

                    location += bytesRead;
                    length -= bytesRead;
                }
                fileStream.Dispose();
            }
            // Resets Position like the other helpers, after the copy and before any decompression.
            tarStream.Position = 0;
            // A "Data/a.db.gz" entry is gunzipped to "Data/a.db" and the compressed copy is
            // deleted, leaving only the unpacked file.
            if (path.EndsWith(".gz"))
            {
                String ungzippedFilePath = path.Substring(0, path.LastIndexOf("."));
                this.ExtractFromFile(ungzippedFilePath, path);
                System.IO.File.Delete(path);
            }

        }

        /// <summary>
        /// Decompresses the gzip file at filePath into destPath, replacing any existing destPath.
        /// </summary>
        void ExtractFromFile(string destPath, string filePath)
        {
            // Deleting first ensures a stale target does not survive if decompression fails.
            if (System.IO.File.Exists(destPath))
            {
                System.IO.File.Delete(destPath);
            }

            using System.IO.Stream destFileStream = System.IO.File.Create(destPath);
            using System.IO.Stream gzStream = File.OpenRead(filePath);
            using Stream gunzipStream = new GZipStream(gzStream, CompressionMode.Decompress, true);

            int FILE_BLOCK_SIZE = 2048;
            byte[] uzbuffer = new byte[FILE_BLOCK_SIZE];
            int bytesRead = 0;

            // Reads until the gzip stream returns 0, writing only the bytes each read actually
            // produced.
            while ((bytesRead = gunzipStream.Read(uzbuffer, 0, FILE_BLOCK_SIZE)) > 0)
            {
                destFileStream.Write(uzbuffer, 0, bytesRead);
            }
        }

        void ExtractFileData(Stream tarStream, int location, int length, string path)
        {

            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }

            tarStream.Position = location;
            byte[] buffer;

            int FILE_BLOCK_SIZE = 2048;
            buffer = new byte[length];
            byte[] uzbuffer = new byte[FILE_BLOCK_SIZE];
            MemoryStream compressedStream = null;
            Stream decompressionStream = null;
            System.IO.Stream fileStream = System.IO.File.Create(path);
            compressedStream = new MemoryStream(buffer);
            decompressionStream = new GZipStream(compressedStream, CompressionMode.Decompress, true);
            if (fileStream != null)
            {


                while (length > 0)
                {
                    int len = Math.Min(FILE_BLOCK_SIZE, length);

                    int bytesRead = tarStream.Read(buffer, 0, len);
                    int bytesReadUZ = decompressionStream.Read(uzbuffer, 0, len);
                    while (bytesReadUZ > 0)
                    {
                        fileStream.Write(uzbuffer, 0, bytesReadUZ);
                        bytesReadUZ = decompressionStream.Read(uzbuffer, 0, bytesReadUZ);
                    }

                    location += bytesRead;
                    length -= bytesRead;
                }
                compressedStream.Dispose();
                decompressionStream.Dispose();
                fileStream.Dispose();
                tarStream.Position = 0;
            }

        }


        /* returns the data from location with the given length */
        private byte[] DataForFile(Stream tarStream, int location, int length)
        {
            // Reads length bytes from an absolute location and resets Position to 0; the buffer is
            // allocated at full length regardless of how many bytes the read returns.
            byte[] buffer = new byte[length];
            tarStream.Position = location;
            tarStream.Read(buffer, 0, length);
            tarStream.Position = 0;
            return buffer;
        }
    }
}
