/*
 * Runs the built export program end to end through StandIn and checks its console output, its exit
 * code and the pipe-separated files it writes. Menu keys are typed ahead as one string. Expected
 * rows are compared line by line with the written files. The account-type test builds a fresh
 * registry folder for each case from the shipped values.xml files. The last test calls DataHelper
 * in-process, so Program.OutputFolder must be set and a connection opened before ExportData, with
 * Close after. All tests share one fixture and so one server process.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PriraVik.Toolbox.PELVAVIO.ExpressManager.Export.Tests
{
    public class ExportTests : IClassFixture<StandIn>
    {
        // The stand-in's seed rows as the program writes them.
        static readonly string[] AddressBook =
        {
            "Id|Company|City|CreditLimit|AccountType",
            "1|\"Nordlicht Handel\"|\"Hamburg\"|2500.5|PELVAVIOExpressInternationalGL",
            "2|\"Cobalt Freight\"||1200.25|PELVAVIOExpressInternationalGL",
            "3|\"Verde Imports\"|\"Milano\"||PELVAVIOExpressInternationalGL",
        };
        static readonly string[] Articles = { "Id|Description|Weight", "10|\"Documents\"|0.5", "11|\"Spare parts\"|12.75", "12||3.25" };
        static readonly string[] Packages = { "Id|Name|Volume", "20|\"Small box\"|0.02", "21|\"Pallet\"|" };

        private readonly StandIn standIn;

        public ExportTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void UnreachableServerReportsTheConnectionErrorAndExitsWithOne()
        {
            // Key 0 takes a server, a login and a password, one per line, then 2 runs the batch
            // and X quits. Nothing is expected to answer on port 1, so the program reports the
            // connection error and exits with 1.
            var run = standIn.RunProgram("0localhost,1\nanyone\nanything\n2X");

            Assert.Contains("Unable to connect to database:", run.Output);
            Assert.Equal(1, run.ExitCode);
        }

        [Fact]
        public void MenuKeysOneTwoAndThreeEachExportTheirFile()
        {
            // Three exports in one run must produce exactly the same files as key 4 does on its
            // own.
            var run = standIn.RunProgram("123X");

            AssertAllFilesWritten(run);
        }

        [Fact]
        public void MenuKeyFourExportsAllThreeFiles()
        {
            var run = standIn.RunProgram("4X");

            AssertAllFilesWritten(run);
        }

        private static void AssertAllFilesWritten(ProgramRun run)
        {
            // Assert.Equal on arrays compares every line in order, so a missing, extra or
            // reordered row fails.
            Assert.Contains("PELVAVIO Registry Data:", run.Output);
            Assert.Equal(AddressBook, run.Lines("AddressBook.csv"));
            Assert.Equal(Articles, run.Lines("Articles.csv"));
            Assert.Equal(Packages, run.Lines("Packages.csv"));
            // Any export that reports a failure prints "Failed", so its absence means that every
            // batch succeeded.
            Assert.DoesNotContain("Failed", run.Output);
            Assert.Equal(0, run.ExitCode);
        }

        [Fact]
        public void DatabaseOverrideUsesTheGivenLoginAndAFailureDoesNotFailLaterBatches()
        {
            // The first override has the wrong password and runs batch 2. The second override uses
            // the same login and the other password and runs batch 2 again.
            var run = standIn.RunProgram("0localhost," + standIn.Port + "\niSolAdmin\nwrong\n2" + "0\niInlKwlhl\nTWJU_WJULIZPM\n6W");

            var failure = run.Output.IndexOf("Unable to connect to database: Login failed for user 'iSolAdmin'.");
            Assert.True(failure >= 0, run.Output);
            // "Success" must appear after the login failure, which shows that the later batch
            // still runs. The exit code stays 1 because a failure was reported earlier in the run.
            Assert.Contains("Success", run.Output.Substring(failure));
            Assert.DoesNotContain("Failed", run.Output);
            Assert.Equal(Articles, run.Lines("Articles.csv"));
            Assert.Equal(1, run.ExitCode);
        }

        [Fact]
        public void AccountTypeFollowsTheProductCodeThenTheAppID()
        {
            string output;
            // Cases: STD with ISolutionsUK gives the International type, D2K gives National, an
            // unrecognised code with ISolutionsUK gives National, and a missing ProductCode gives
            // Unknown plus a conversion message.
            Assert.Equal("PELVAVIOExpressInternationalGL", AccountType("STD", "ISolutionsUK", out output));
            Assert.Equal("TNTUKNationalGL", AccountType("D2K", "ISolutions", out output));
            Assert.Equal("TNTUKNationalGL", AccountType("UNKNOWN", "ISolutionsUK", out output));
            Assert.Equal("Unknown", AccountType(null, "ISolutions", out output));
            Assert.Contains("Unable to convert Product Code", output);
        }

        /// <summary>Exports the address book with a registry of the given values (null: no ProductCode).</summary>
        private string AccountType(string productCode, string appID, out string output)
        {
            var registry = StandIn.TempFolder();
            // The temporary folder mirrors the layout of the shipped registry key, so the program
            // finds the key at the same relative path.
            var shippedKey = Path.Combine(StandIn.Root, "stubs", "registry", "LocalMachine", "software", "wow6432node", "pelvavio", "management console");
            var key = Path.Combine(registry, "LocalMachine", "software", "wow6432node", "pelvavio", "management console");
            Directory.CreateDirectory(Path.Combine(key, "versioninfo"));
            // With a null productCode the key's values.xml is never written, so the key has no
            // ProductCode value at all.
            if (productCode != null)
            {
                // Replace swaps the element text STD for the given code. A file without that text
                // is copied unchanged.
                File.WriteAllText(Path.Combine(key, "values.xml"), File.ReadAllText(Path.Combine(shippedKey, "values.xml")).Replace(">STD<", ">" + productCode + "<"));
            }
            File.WriteAllText(Path.Combine(key, "versioninfo", "values.xml"), File.ReadAllText(Path.Combine(shippedKey, "versioninfo", "values.xml")).Replace(">ISolutions<", ">" + appID + "<"));

            var run = standIn.RunProgram("1X", registry);
            output = run.Output;
            // Index 0 is the header, so index 1 is the first data row, and its last pipe-separated
            // field is the account type.
            return run.Lines("AddressBook.csv")[1].Split('|').Last();
        }

        [Fact]
        public void ExportOfAMissingTableReturnsTheQueryError()
        {
            // ExportData writes into Program.OutputFolder, so an empty folder makes the
            // File.Exists check below meaningful.
            Program.OutputFolder = StandIn.TempFolder();
            string error;
            // Passing error as the message shows the connection error if opening fails.
            Assert.True(DataHelper.ConnectAndOpen("Server=tcp:127.0.0.1," + standIn.Port + ";Database=PELVAVIO_AB;User ID=iSolAdmin;Password=YOUR_PASSWORD;", out error), error);

            var item = new ExportItem("Boxes", "SELECT * FROM Boxes", "Boxes.csv", "PELVAVIO_S1", ExportItem.ExportTypeEnum.Packages);
            var exported = DataHelper.ExportData(item, out error);
            DataHelper.Close();

            Assert.False(exported);
            // The error names the item and then repeats the server's query error. No file may be
            // left behind.
            Assert.StartsWith("Unable to retrieve data: Boxes - Invalid object name 'Boxes'.", error);
            Assert.False(File.Exists(Path.Combine(Program.OutputFolder, "Boxes.csv")));
        }
    }
}
