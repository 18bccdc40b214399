using System;
using System.IO;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using System.Collections;

namespace SubversionNotify
{
    public class ZipHelper
    {
        public ZipHelper()
        {
        }

        public static bool CreateZipPackage(string[] filesToZip, string basePath, string zipFileName, bool keepPathInfo)
        {
            return CreateZipPackage(filesToZip, basePath, zipFileName, keepPathInfo, 0);
        }

        public static bool CreateZipPackage(string[] filesToZip, string basePath, string zipFileName)
        {
            return CreateZipPackage(filesToZip, basePath, zipFileName, true);
        }

        /// <summary>
        /// Builds the archive under a temporary name, then moves it onto zipFileName. A failure
        /// waits 100 ms and retries, for at most six attempts (retryCount 0 to 5). After the last
        /// attempt the exception propagates, so this never returns false.
        /// </summary>
        private static bool CreateZipPackage(string[] filesToZip, string basePath, string zipFileName, bool keepPathInfo, int retryCount)
        {
            //dim the create variables
            string zipFileWithRetryCount = null;
            FileStream zipStream = null;
            try
            {

                //dim the arguments
                if (basePath.Length != 0 && !basePath.EndsWith(@"\")) basePath += @"\";

                //dim add support functions
                ICSharpCode.SharpZipLib.Checksum.Crc32 crc32 = new Crc32();

                // Each attempt writes to its own name, which the catch below closes and deletes
                // when the attempt fails. Example: C:\out\a.zip with retryCount 2 gives
                // C:\out\~2~a.zip.
                zipFileWithRetryCount = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(zipFileName), "~" + retryCount.ToString() + "~" + System.IO.Path.GetFileName(zipFileName));

                //create the file stream
                zipStream = System.IO.File.Create(zipFileWithRetryCount);
                ZipOutputStream zipOutputStream = new
                ZipOutputStream(zipStream);

                //set the compression level
                zipOutputStream.SetLevel(5);

                //create the file string
                string fileName = string.Empty;

                //cycle each file
                foreach (string itemToZip in filesToZip)
                {
                    fileName = itemToZip;
                    // Files missing under basePath are skipped without notice. An empty or
                    // all-missing list still produces an empty archive.
                    if (System.IO.File.Exists(basePath + fileName))
                    {

                        //create a file stream
                        FileStream fileStream = File.OpenRead(basePath + fileName);

                        //open the file
                        byte[] buffer = new byte[fileStream.Length];
                        // The whole file is read into one buffer, so its length must fit in a byte
                        // array.
                        fileStream.Read(buffer, 0, buffer.Length);

                        //dim the zip entry
                        ZipEntry zipEntry;

                        //retain the path info
                        if (keepPathInfo)
                            zipEntry = new ZipEntry(fileName);
                        else //just write to the root
                            zipEntry = new ZipEntry(System.IO.Path.GetFileName(fileName));

                        //set some properties
                        zipEntry.DateTime = System.DateTime.Now;
                        // Size and CRC are set before PutNextEntry so the entry header carries
                        // them.
                        zipEntry.Size = fileStream.Length;

                        //close the file stream
                        fileStream.Close();

                        //add the crc support
                        crc32.Reset();
                        crc32.Update(buffer);
                        zipEntry.Crc = crc32.Value;

                        //put the file into the package
                        zipOutputStream.PutNextEntry(zipEntry);

                        //and write it
                        zipOutputStream.Write(buffer, 0, buffer.Length);
                    }
                }
                zipOutputStream.Finish();
                zipOutputStream.Close();
                // File.Move fails if the target exists, so any older archive is removed first.
                if (System.IO.File.Exists(zipFileName))
                {
                    System.IO.File.Delete(zipFileName);
                }
                System.IO.File.Move(zipFileWithRetryCount, zipFileName);
            }
            catch (System.Exception exp)
            {
                //close and remove this attempt's archive
                if (zipStream != null)
                {
                    zipStream.Close();
                    System.IO.File.Delete(zipFileWithRetryCount);
                }
                if (retryCount < 5)
                {

                    //wait
                    System.Threading.Thread.Sleep(100);

                    //retry
                    return CreateZipPackage(filesToZip, basePath, zipFileName, keepPathInfo, retryCount + 1);
                }
                else
                {
                    throw exp;
                }
            }
            return true;
        }


        /// <summary>
        /// Extracts by file name only, dropping directory parts. Entries with the same name
        /// overwrite each other, and directory entries give an empty name and are skipped. Any
        /// failure returns false instead of throwing.
        /// </summary>
        public static bool UnpackZipPackage(string destinationDir, string zipFileName)
        {
            ZipInputStream zipInputStream = null;
            FileStream fileStream = null;
            try
            {
                //create the input sream
                zipInputStream = new
                ZipInputStream(System.IO.File.OpenRead(zipFileName));

                //get the entry
                ZipEntry zipEntry;

                while ((zipEntry = zipInputStream.GetNextEntry()) != null)
                {
                    string fileName = System.IO.Path.GetFileName(zipEntry.Name);
                    if (fileName != string.Empty)
                    {

                        //create the file stream
                        fileStream = File.Create(destinationDir + @"\" +
                        System.IO.Path.GetFileName(zipEntry.Name));

                        //write each row
                        int size = 2048;
                        byte[] fileBuffer = new byte[size];
                        while (true)
                        {
                            // Read returns 0 at the end of the current entry, not the end of the
                            // archive.
                            size = zipInputStream.Read(fileBuffer, 0, fileBuffer.Length);
                            if (size > 0)
                            {
                                fileStream.Write(fileBuffer, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                        fileStream.Close();
                    }
                }
                zipInputStream.Close();
                return true;
            }
            catch (System.Exception)
            {
                if (fileStream != null) fileStream.Close();
                if (zipInputStream != null) zipInputStream.Close();
                return false;
            }
        }

        /// <summary>
        /// This method will unzip the input, append the files, and re-zip
        /// </summary>
        public static bool AppendZipPackage(string[] filesToZip, string basePath, string zipFileName, bool keepPathInfo)
        {
            // A fresh folder for each call, so concurrent appends do not share extracted files.
            // The finally block removes it even when this returns false or throws.
            string workingPath = System.IO.Path.GetTempPath() + "\\" + Guid.NewGuid().ToString();
            try
            {

                //The total list of items to zip
                ArrayList itemsToZip = new ArrayList();

                System.IO.Directory.CreateDirectory(workingPath);
                if (System.IO.File.Exists(zipFileName))
                {
                    //add the zipped files to the list, by their names in the working folder
                    if (UnpackZipPackage(workingPath, zipFileName))
                        foreach (string unpackedFile in System.IO.Directory.GetFiles(workingPath))
                            itemsToZip.Add(System.IO.Path.GetFileName(unpackedFile));
                    else
                        return false;
                }

                //loop through each file, copying it to the working folder under its relative path
                for (int i = 0; i < filesToZip.Length; i++)
                {
                    if (System.IO.File.Exists(basePath + filesToZip[i]))
                    {
                        string copiedFile = workingPath + "\\" + filesToZip[i];
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copiedFile));
                        System.IO.File.Copy(basePath + filesToZip[i], copiedFile, true);
                    }
                    if (!itemsToZip.Contains(filesToZip[i]))
                        itemsToZip.Add(filesToZip[i]);
                }

                //now zip them
                string[] stringFileList = new string[itemsToZip.Count];
                itemsToZip.CopyTo(stringFileList);
                return ZipHelper.CreateZipPackage(stringFileList, workingPath, zipFileName, keepPathInfo);
            }
            finally
            {
                if (System.IO.Directory.Exists(workingPath))
                    System.IO.Directory.Delete(workingPath, true);
            }
        }
    }
}
