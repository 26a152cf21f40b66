/*
 * Shows the console menu and turns one key press into the export items for a round of Program's
 * main loop. An empty result ends that loop, so any key without a case means exit. The override
 * choice returns a single marker item that Program handles instead of exporting anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriraVik.Toolbox.PELVAVIO.ExpressManager.Export
{
    class ExportMenu
    {
        /// <summary>
        /// When an override is active, the server and user are shown, but the password is replaced
        /// by a fixed string of hashes.
        /// </summary>
        internal static void DisplayMenu()
        {
            if (Program.DatabaseOverrideEnabled == true)
            {
                UIMessages.WriteWarningMessage("Default Database settings overridden!");
                UIMessages.WriteWarningMessage(string.Format("Server: {0}", Program.OverrideServer));
                UIMessages.WriteWarningMessage(string.Format("User ID: {0}", Program.OverrideUserID));
                UIMessages.WriteWarningMessage(string.Format("Password: {0}", "########"));
                System.Console.WriteLine("");
            }
            System.Console.WriteLine("Please enter which items you would like exported:");
            System.Console.WriteLine();
            System.Console.WriteLine("1. Address Book");
            System.Console.WriteLine("2. Articles");
            // This choice produces the item named Packages, written to Packages.csv.
            System.Console.WriteLine("3. Boxes");
            System.Console.WriteLine("4. All");
            System.Console.WriteLine("");
            System.Console.WriteLine("0. Override Database Info");
            System.Console.WriteLine("");
            System.Console.WriteLine("X. Exit");
        }

        internal static ExportItem[] GetExportItems()
        {
            List<ExportItem> exportItemList = new List<ExportItem>();

            DisplayMenu();

            // ReadKey echoes the key and returns without waiting for Enter, so only the first
            // character typed counts.
            ConsoleKeyInfo keyInfo = System.Console.ReadKey();

            // Matching uses KeyChar, so case matters. 'O' and 'o' are accepted alongside '0', but
            // only uppercase 'X' has its own case, and every unmatched key, lowercase x included,
            // leaves the list empty.
            switch (keyInfo.KeyChar)
            {
                case '1':
                    // The address book comes from PELVAVIO_AB, while articles and boxes come from
                    // PELVAVIO_S1.
                    exportItemList.Add(new ExportItem("AddressBook", SqlStrings.AddressBook, "AddressBook.csv", "PELVAVIO_AB", ExportItem.ExportTypeEnum.AddressBook));
                    break;
                case '2':
                    exportItemList.Add(new ExportItem("Articles", SqlStrings.Articles, "Articles.csv", "PELVAVIO_S1", ExportItem.ExportTypeEnum.Articles));
                    break;
                case '3':
                    exportItemList.Add(new ExportItem("Packages", SqlStrings.Packages, "Packages.csv", "PELVAVIO_S1", ExportItem.ExportTypeEnum.Packages));
                    break;
                // Each item uses the same database as its single-choice case; the address book is
                // exported first, then packages, then articles.
                case '4':
                    exportItemList.Add(new ExportItem("AddressBook", SqlStrings.AddressBook, "AddressBook.csv", "PELVAVIO_AB", ExportItem.ExportTypeEnum.AddressBook));
                    exportItemList.Add(new ExportItem("Packages", SqlStrings.Packages, "Packages.csv", "PELVAVIO_S1", ExportItem.ExportTypeEnum.Packages));
                    exportItemList.Add(new ExportItem("Articles", SqlStrings.Articles, "Articles.csv", "PELVAVIO_S1", ExportItem.ExportTypeEnum.Articles));
                    break;
                case '0':
                case 'O':
                case 'o':
                    exportItemList.Add(new ExportItem("DatabaseOverride", "", "", "", ExportItem.ExportTypeEnum.DatabaseOverride));
                    break;
                case 'X':
                    //Do Nothing, just exit
                    break;
            }

            System.Console.WriteLine("");

            return exportItemList.ToArray();
        }
    }
}
