/*
 * Console entry point that drives the export. It makes sure an output folder exists under the
 * user's documents folder and then loops. Each round shows the menu and, for the chosen items,
 * either collects override connection details or connects, exports each item through DataHelper,
 * and closes. The connection string is held in a local variable, so an override carries over to
 * later rounds. The loop ends when the menu returns no items, and the process exits with whatever
 * exit code was last set.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PriraVik.Toolbox.PELVAVIO.ExpressManager.Export
{
    class Program
    {
        /// <summary>
        /// During the loop only a connection failure changes this. Failed exports mark the round as
        /// failed but leave the exit code untouched, and it is never reset to success.
        /// </summary>
        internal static int _exitCode = (int)ExitCodes.Success;
        static string indention = "\t";
        static string indention2X = "\t\t ";

        public static ConsoleColor OriginalForegroundColor;
        public static ConsoleColor OriginalBackgroundColor;

        static bool runInteractive = true;

        static ExportItem[] exportItems = new ExportItem[] { };

        /// <summary>
        /// Reset at the start of each round and cleared by any failed item; it decides whether
        /// Success or Failed is printed.
        /// </summary>
        static bool successful = true;

        /// <summary>
        /// Set by the Ctrl+C handler while the override prompts are open; once it is true, each
        /// later prompt is skipped.
        /// </summary>
        static bool databaseOverrideCanceled = false;

        public static bool DatabaseOverrideEnabled { get; set; }

        /// <summary>
        /// Default server shown in the override prompt; it is kept if the user just presses Enter.
        /// </summary>
        public static string OverrideServer { get; set; } = ".\\EXPRESSMANAGER";

        public static string OverrideUserID { get; set; }

        public static string OverridePassword { get; set; }

        public static string OutputFolder { get; set; }

        static void Main(string[] args)
        {
            OriginalForegroundColor = System.Console.ForegroundColor;
            OriginalBackgroundColor = System.Console.BackgroundColor;

            OutputFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PELVAVIOExport");

            //Try to create the output folder
            Exception exception;
            // Directory.Exists is checked first, so CreateFolder runs only when needed. On failure
            // the exception is shown, the exit code is set, and the process exits after a key
            // press.
            if (!Directory.Exists(OutputFolder) && !FileHelper.CreateFolder(OutputFolder, out exception))
            {
                UIMessages.WriteErrorMessage(string.Format("Unable to Create Output Folder: {0}", OutputFolder));
                UIMessages.WriteWarningMessage(exception.Message);
                _exitCode = (int)ExitCodes.UnableToCreateOutputFolder;
                if (runInteractive)
                {
                    Console.ReadKey();
                }
                System.Console.WriteLine("Terminating...");
                Environment.Exit(_exitCode);
            }

            WriteHeader();

            // Default login, used until an override replaces it. Each connection opens on the
            // database named in this string, and ExportData then switches databases per item.
            var connectionString = "Server=tcp:.\\EXPRESSMANAGER;Database=PELVAVIO_AB;Trusted_Connection=False; User ID = iSolAdmin; Password = YOUR_PASSWORD;";

            exportItems = ExportMenu.GetExportItems();

            while(exportItems.Length > 0)
            {
                string connectionErrorMessage = "";
                successful = true;

                // The menu returns an override item only on its own, so this branch replaces any
                // export in that round.
                if (exportItems.Where(e => e.ExportType == ExportItem.ExportTypeEnum.DatabaseOverride).Any() == true)
                {
                    databaseOverrideCanceled = false;

                    System.Console.Clear();
                    UIMessages.WriteMessage("Database Override", System.Console.BackgroundColor, ConsoleColor.Yellow);
                    System.Console.WriteLine("");

                    UIMessages.WriteMessage("CTRL+C to cancel", System.Console.BackgroundColor, ConsoleColor.Red);
                    // The handler sets Cancel, so Ctrl+C does not end the process and only flags
                    // the override as cancelled. The handler is detached again at the end of this
                    // branch.
                    Console.CancelKeyPress += new ConsoleCancelEventHandler(Console_CancelKeyPress);

                    System.Console.WriteLine();
                    var server = GetConnectionInput(string.Format("Enter Server [{0}]:", Program.OverrideServer));

                    // A null or empty reply keeps the current server. This change is applied even
                    // if Ctrl+C was pressed during this prompt, because only the later steps check
                    // the flag.
                    if (server != null && server.Length > 0)
                    {
                        Program.OverrideServer = server;
                    }

                    if (!databaseOverrideCanceled)
                    {
                        Program.OverrideUserID = GetConnectionInput("Enter UserID:");
                    }

                    if (!databaseOverrideCanceled)
                    {
                        Program.OverridePassword = GetConnectionInput("Enter Password:");
                    }

                    if (!databaseOverrideCanceled)
                    {
                        // The new string is built, and the override flag set, only when none of
                        // the prompts was cancelled; otherwise the previous connection string
                        // stays in use.
                        connectionString = string.Format("Server=tcp:{0};Database=PELVAVIO_AB;Trusted_Connection=False; User ID = {1}; Password = {2};", Program.OverrideServer, Program.OverrideUserID, Program.OverridePassword);
                        Program.DatabaseOverrideEnabled = true;
                    }

                    // A new delegate instance still removes the handler, because delegates to the
                    // same static method compare equal.
                    Console.CancelKeyPress -= new ConsoleCancelEventHandler(Console_CancelKeyPress);
                    WriteHeader();
                }
                else if (!DataHelper.ConnectAndOpen(connectionString, out connectionErrorMessage))
                {
                    UIMessages.WriteErrorMessage(string.Format("Unable to connect to database: {0}", connectionErrorMessage));

                    successful = false;
                    Program._exitCode = (int)ExitCodes.UnableToConnectFlag;
                }
                else
                {
                    //Export Data
                    foreach (var exportItem in exportItems)
                    {
                        string queryError = "";

                        // When the registry read succeeds, RegistryHelper.PrintVersionInfo prints
                        // the address-book "Exporting" text during the entity lookup, so it is not
                        // written here.
                        if (exportItem.ExportType != ExportItem.ExportTypeEnum.AddressBook)
                        {
                            System.Console.Write("Exporting {0}...", exportItem.Name);
                        }

                        // A failing item is reported and the loop moves on to the next one, so one
                        // bad query does not stop the others.
                        if (!DataHelper.ExportData(exportItem, out queryError))
                        {
                            UIMessages.WriteErrorMessage(queryError);
                            successful = false;
                        }
                        else
                        {
                            System.Console.Write("Done!");
                            System.Console.WriteLine("");
                        }
                    }

                    DataHelper.Close();

                    System.Console.WriteLine("");

                    if (successful)
                    {
                        UIMessages.WriteSuccessMessage("Success");
                        UIMessages.WriteWarningMessage(string.Format("Files written to {0} Directory", Program.OutputFolder));
                    }
                    else
                    {
                        UIMessages.WriteErrorMessage("Failed");
                    }
                }
                System.Console.WriteLine("");
                exportItems = ExportMenu.GetExportItems();
            }

            if (runInteractive && exportItems.Length > 0)
            {
                System.Console.ReadKey();
            }

            System.Console.WriteLine("Terminating...");
            Environment.Exit(_exitCode);
        }

        private static void WriteHeader()
        {
            System.Console.WriteLine("");
            UIMessages.WriteMessage("Express Manager Data Export for Toolbox (c) PriraVik Corp 2019", Program.OriginalBackgroundColor, ConsoleColor.Green);
            System.Console.WriteLine("");
        }

        private static string GetConnectionInput(string message)
        {
            UIMessages.WriteMessage(message, System.Console.BackgroundColor, ConsoleColor.White, false);
            var input = System.Console.ReadLine();
            System.Console.WriteLine();
            return input;
        }

        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            e.Cancel = true;
            databaseOverrideCanceled = true;
        }

        /// <summary>
        /// Turns each literal four-character text \r\n into a real line break followed by a tab, so
        /// multi-line resource text continues indented.
        /// </summary>
        private static string ProcessResourceString(string resourceString)
        {
            return resourceString.Replace(@"\r\n", Environment.NewLine + indention);
        }
    }
}
