/*
 * Console entry point that picks a log folder from the first argument and posts each file in it
 * through Upload. "inot" or "iis" in any case selects the known folders, any other value is taken
 * as a folder path, and no argument means the iNot folder. The exit code is Success only if every
 * file was posted; a missing folder or any failed post gives FailToPostDocument.
 */
using System;
using System.IO;

namespace CyteNor.Analytics.UploadLogs
{
    class Program
    {
        static void Main(string[] args)
        {
            // Starts at the failure code, so any exit before the end of the try reports failure.
            var exitCode = ExitCode.FailToPostDocument;

            try
            {
                string logspath = string.Empty;

                if (args != null && args.Length > 0)
                {
                    // ToLower makes the keywords case-insensitive, so "IIS" also selects the IIS
                    // folder.
                    switch (args[0].ToLower())
                    {
                        case "inot":
                            logspath = LogsPath.InotLogsPath;
                            break;
                        case "iis":
                            logspath = LogsPath.IISLogsPath;
                            break;
                        default:
                            logspath = args[0];
                            break;
                    }
                }
                else
                {
                    logspath = LogsPath.InotLogsPath;
                }
                if (!Directory.Exists(logspath))
                throw new Exception(string.Format("Directory {0} doesn't exist", logspath));
                
                // Only files directly in the folder are taken, not subfolders, and the first
                // failing file ends the loop, so later files are not posted.
                foreach (var file in Directory.GetFiles(logspath))
                {
                    try
                    {
                        // The first call triggers Upload's static constructor, which runs
                        // Bootstrapper.Init.
                        Upload.PostDocument(file);
                    }
                    catch (Exception exception)
                    {
                        throw new Exception(string.Format("Fail to postDocument: {0}", file), exception);
                    }
                }

                exitCode = ExitCode.Success;
            }
            catch (Exception)
            {
                exitCode = ExitCode.FailToPostDocument;
            }

            // The process exit code is the enum's integer value.
            Environment.Exit((int)exitCode);
        }
    }
}
