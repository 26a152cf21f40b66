/*
 * File-system helpers that create the output folder, write export text files, check whether a file
 * exists, and empty a directory. Each reports problems through a bool result and an out parameter.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PriraVik.Toolbox.PELVAVIO.ExpressManager.Export
{
    public static class FileHelper
    {
        /// <summary>
        /// Returns true when the folder already exists; the success line is printed only when the
        /// folder is actually created.
        /// </summary>
        public static bool CreateFolder(string folderPath, out Exception exception)
        {
            exception = null;
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                    Console.WriteLine("The Folder '{0}' was created Sucessfully", folderPath);
                }

                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Writes the header and then each row as its own line, replacing any existing file; an
        /// empty rows array leaves just the header. The using block disposes the writer before true
        /// is returned, so all text is flushed. The encoding is StreamWriter's default, UTF-8
        /// without a byte order mark.
        /// </summary>
        public static bool ExportToCSVFile(string filePath, string header, string[] rows, out string errorMessage)
        {
            errorMessage = "";

            try
            {
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    sw.WriteLine(header);

                    foreach (string row in rows)
                    {
                        sw.WriteLine(row);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The DirectoryInfo is built on the file path only to reach its Parent. The folder is
        /// checked before the file, so the message names whichever is missing first.
        /// </summary>
        public static bool FileExist(string filePath, out string errorMessage)
        {
            errorMessage = "";

            DirectoryInfo parentDirectory = new DirectoryInfo(filePath);

            if (!parentDirectory.Parent.Exists)
            {
                errorMessage = string.Format("The directory '{0}' does not exist.", parentDirectory.Parent.FullName);
                
                return false;
            }

            if (!File.Exists(filePath))
            {
                errorMessage = string.Format("The file '{0}' does not exist.", filePath);
               
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes every file and then every subdirectory recursively, but keeps the directory
        /// itself; a failure partway leaves earlier deletions in place.
        /// </summary>
        public static bool ClearDirectory(string directoryPath, out string errorMessage)
        {
            errorMessage = "";

            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);

                 foreach (System.IO.FileInfo file in directoryInfo.GetFiles()) file.Delete();
                 foreach (System.IO.DirectoryInfo subDirectory in directoryInfo.GetDirectories()) subDirectory.Delete(true);

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Unable to clear target directory '{0}' : {1}", directoryPath, ex.Message);
                return false;
            }
        }
    }
}
