/*
 * Runs one complete sync against local development blob storage and a prepared install folder,
 * then checks what it left behind. SyncRun clears and seeds the storage containers and the
 * install, shifts the process time zone so that local time reads one o'clock, and starts the sync
 * twice on the window. It records the screen log and a few flags, then puts the zone back. xUnit
 * builds SyncRun once and hands it to every SyncTests case, so those cases only read results and
 * the database. SyncStepTests calls single sync steps on fresh installs to reach branches and
 * error paths the full run does not take.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json.Linq;
using welviZo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One sync (RunProcess, as the timer starts it, with Sync Now pressed while it runs; on the window that
    /// Program makes) behind the licence check, against the stand-ins: an RO file waiting in ROFilePath, an
    /// invoice csv in CCC, an older and a newer product update in storage, the Full Product Download box
    /// ticked, and the clock's zone set so that the sync falls in the database upsync's night slot.
    /// </summary>
    public class SyncRun
    {
        /// <summary>
        /// Install is used as a prefix ending in a path separator, since files are joined to it by
        /// plain concatenation.
        /// </summary>
        public readonly string Install;
        public readonly string ScreenLog;
        /// <summary>
        /// True only if, after the run, both the Full Product Download box and
        /// Form1.RUNFULLPRODUCTSYNC read false.
        /// </summary>
        public bool FullSyncCleared;
        public bool ZipUploaded;
        /// <summary>
        /// The well-known development-storage connection string, so every container here is the
        /// local emulator's.
        /// </summary>
        public readonly CloudBlobClient Blobs = CloudStorageAccount.Parse("UseDevelopmentStorage=true").CreateCloudBlobClient();

        public SyncRun()
        {
            // Blobs left by earlier runs are deleted so that the existence checks in SyncTests can
            // only pass on what this run uploads.
            CloudBlobContainer newfiles = Blobs.GetContainerReference("newfiles");
            if (newfiles.Exists())
                foreach (CloudBlob blob in newfiles.ListBlobs().OfType<CloudBlob>())
                    blob.Delete();
            CloudBlobContainer productupdates = Blobs.GetContainerReference("productupdates");
            foreach (CloudBlob blob in productupdates.ListBlobs(null, true).OfType<CloudBlob>())
                blob.Delete();
            // The update names carry dates on either side of the empty backup written below, and
            // the tests expect only the later one to be fetched.
            productupdates.GetBlockBlobReference(Helpers.Shop + "/NewProducts20250101.csv").UploadText("an older update");
            productupdates.GetBlockBlobReference(Helpers.Shop + "/NewProducts20991231.csv").UploadText("PRIMER-1,Epoxy primer gray");
            CloudBlobContainer zipfiles = Blobs.GetContainerReference("zipfiles");
            // The trailing underscore in the prefix limits the deletion to this shop's zips, so a
            // shop whose code starts with the same digits is left alone.
            foreach (CloudBlob blob in zipfiles.ListBlobs().OfType<CloudBlob>().Where(b => b.Name.StartsWith("mmp_" + Helpers.Shop + "_")))
                blob.Delete();

            Install = Helpers.MakeInstall();
            File.Copy(Path.Combine(Helpers.Root, "tests", "data", "roextract.xml"), Install + "ROImport/roextract.xml");
            File.WriteAllText(Install + "CCC/" + Helpers.Shop + "_invoices.csv", "RO-1001,1402.50");
            // Empty backup file; only its dated name is needed.
            File.WriteAllText(Install + "Backups/NewProducts20260101.csv", "");

            // The zone makes local time 01:xx, in the night slot, and the upsync is due in this half hour. In a half
            // hour's last minute this waits for the next one, so that the sync ends in the half hour it began in.
            if (DateTime.UtcNow.Minute == 30 || DateTime.UtcNow.Minute == 59)
                System.Threading.Thread.Sleep((61 - DateTime.UtcNow.Second) * 1000);
            // Kept so the finally block can restore it; a null restores "no TZ set".
            string tz = Environment.GetEnvironmentVariable("TZ");
            // zone is how far ahead of UTC local time must be to read 01. For example, UTC hour 10
            // gives (1 - 10 + 24) % 24 = 15, which is above 14, so the name is Etc/GMT+9, which is
            // UTC-9 under the inverted Etc sign rule, giving 01. UTC hour 22 gives 3 and
            // Etc/GMT-3, which is UTC+3, again 01. UTC hour 1 gives 0 and plain Etc/GMT.
            int zone = (1 - DateTime.UtcNow.Hour + 24) % 24;
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (zone > 14 ? "+" + (24 - zone) : zone > 0 ? "-" + zone : ""));
            // Without clearing the cache, TimeZoneInfo.Local and DateTime.Now would keep the zone
            // that was read before TZ changed.
            TimeZoneInfo.ClearCachedData();
            Form1.rnd = new Random();
            Form1.DatabaseSyncOK = false;
            // These Form1 statics live for the whole process, so they are set here. The index is 2
            // for minutes up to 30 and 3 after that, and the wait above keeps the minute from
            // crossing that boundary during the run.
            Form1.DatabaseSyncIndex = 2 + (DateTime.Now.Minute > 30 ? 1 : 0);

            string screen = null;
            try
            {
                Helpers.OnWindow(() =>
                {
                    Helpers.BehindLicence(Install);
                    Helpers.Field<System.Windows.Forms.CheckBox>("checkBoxFullSync").Checked = true;   // as "runfullsync" ticks it
                    // The second call stands for Sync Now pressed while the first sync runs, and
                    // SyncNowDuringASyncStartsNoSecondOne expects only one start.
                    Form1.RunProcess();
                    Form1.RunProcess();
                    // Waits until process.txt exists and every "Sync Process Starting..." has a
                    // matching "Next Sync at", so a second sync that did start would also be
                    // waited for.
                    Helpers.WaitFor(() => File.Exists(Install + "process.txt") && Count(Helpers.ScreenLog, "Next Sync at") == Count(Helpers.ScreenLog, "Sync Process Starting..."), 120);
                    screen = Helpers.ScreenLog;
                    FullSyncCleared = !Helpers.Field<System.Windows.Forms.CheckBox>("checkBoxFullSync").Checked && !Form1.RUNFULLPRODUCTSYNC;
                });
            }
            finally
            {
                // Restored even when the run throws, and the cache is cleared again so later tests
                // see the real zone.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
            ScreenLog = screen;
            ZipUploaded = zipfiles.ListBlobs().OfType<CloudBlob>().Any(b => b.Name.StartsWith("mmp_" + Helpers.Shop + "_"));
        }

        public static int Count(string text, string note)
        {
            // Splitting on note leaves one more piece than there are matches. For example, "x N y
            // N" split on "N" gives three pieces, so the count is 2. Text without note gives one
            // piece, so the count is 0.
            return text.Split(new[] { note }, StringSplitOptions.None).Length - 1;
        }

        public string Received(string kind)
        {
            // Returns the newest file by name order in .run/serverdata whose name ends in "_" +
            // kind. Having no such file makes Last throw.
            return File.ReadAllText(Directory.GetFiles(Path.Combine(Helpers.Root, ".run", "serverdata"), "*_" + kind).OrderBy(f => f).Last());
        }
    }

    /// <summary>
    /// The fixture is shared, so these cases must not change anything SyncRun recorded.
    /// </summary>
    public class SyncTests : IClassFixture<SyncRun>
    {
        readonly SyncRun sync;
        public SyncTests(SyncRun sync) { this.sync = sync; }

        string Db { get { return sync.Install + "MMData.mdb"; } }

        [Fact]
        public void SyncRunsEveryStepAndGetsAToken()
        {
            // The text is matched exactly as the program logs it, spelling included.
            Assert.Contains("Security Token recieved.", sync.ScreenLog);
            Assert.True(File.Exists(sync.Install + "security.txt"));
            Assert.Contains("Sync Process Finished", sync.ScreenLog);
            Assert.Equal("0", File.ReadAllText(sync.Install + "process.txt").Trim());
        }

        [Fact]
        public void SyncNowDuringASyncStartsNoSecondOne()
        {
            Assert.Equal(1, SyncRun.Count(sync.ScreenLog, "Sync Process Starting..."));
        }

        [Fact]
        public void DatabaseIsUpsyncedInItsNightSlot()
        {
            Assert.Contains("Zip file uploaded succesfully", sync.ScreenLog);
            Assert.True(sync.ZipUploaded);
        }

        [Fact]
        public void ExportIsUploadedToNewfiles()
        {
            Assert.True(sync.Blobs.GetContainerReference("newfiles").GetBlockBlobReference(Helpers.Shop + ".xmldb").Exists());
        }

        [Fact]
        public void RoFileReachesTheServerAndBecomesTheRoListThenGoesUp()
        {
            Assert.Contains("<RONumber>RO-2001</RONumber>", sync.Received("rolist.xml"));
            // The tail of this line must match the install's shop code exactly.
            Assert.Contains("Upsync xml file to Azure successful: 2 ROs taken for shop 1001", sync.ScreenLog);
            Assert.False(File.Exists(sync.Install + "ROImport/roextract.xml"));

            string[] csv = File.ReadAllLines(sync.Install + "CCC/rolist.csv");
            // One shop line, one RO line and a closing line.
            Assert.Equal(3, csv.Length);
            Assert.Equal("1001|Main Street Collision|ACCT-77", csv[0]);
            Assert.StartsWith("1|RO-2001|State Farm|J-55|84.15|1402.50|4T1B11HK5KU000001|2019|Toyota|Camry|", csv[1]);
            Assert.EndsWith("|LE|Convenience|Lee Estimator|4|3.2", csv[1]);
            Assert.EndsWith("|0|1", csv[2]);

            Assert.False(File.Exists(sync.Install + "CCC/roextract.xml"));
            Assert.True(File.Exists(sync.Install + "CCC/" + Helpers.Shop + "_roextract.xmlro"));
            Assert.True(sync.Blobs.GetContainerReference("newfiles").GetBlockBlobReference(Helpers.Shop + "_roextract.xmlro").Exists());
        }

        [Fact]
        public void ShopCsvIsUploadedAndDeleted()
        {
            Assert.True(sync.Blobs.GetContainerReference("newfiles").GetBlockBlobReference(Helpers.Shop + "_invoices.csv").Exists());
            Assert.False(File.Exists(sync.Install + "CCC/" + Helpers.Shop + "_invoices.csv"));
            Assert.True(File.Exists(sync.Install + "CCC/rolist.csv"));
        }

        [Fact]
        public void InvoiceNeedingSyncReachesTheServerAndIsMarked()
        {
            JArray invoices = JArray.Parse(sync.Received("invoices.json"));
            JToken invoice = invoices.Single();
            Assert.Equal("RH-0001", (string)invoice["roheaderid"]);
            Assert.Equal(6.5m, (decimal)invoice["bodyhrs"]);
            // Assert.Equal compares the sequences in order, so the items must arrive as 5001 then
            // 5003.
            Assert.Equal(new[] { 5001, 5003 }, invoice["items"].Select(i => (int)i["productid"]));
            Assert.Equal(0, Convert.ToInt32(Helpers.Scalar(Db, "SELECT NeedSync FROM Up18ROHeader WHERE ROHeaderID = 'RH-0001'")));
            Assert.NotEqual(DBNull.Value, Helpers.Scalar(Db, "SELECT DateUploaded FROM Up18ROHeader WHERE ROHeaderID = 'RH-0001'"));
        }

        [Fact]
        public void ProductsAreInsertedAndUpdated()
        {
            Assert.Contains("Preparing full download of Products...", sync.ScreenLog);
            Assert.True(sync.FullSyncCleared);
            // The expected value is a long because Assert.Equal on objects uses Equals, and a
            // boxed count of another integer type would not match.
            Assert.Equal(3L, Helpers.Scalar(Db, "SELECT COUNT(*) FROM Up18ProductDownload"));
            Assert.Equal("Epoxy primer gray", Helpers.Scalar(Db, "SELECT ProductName FROM Up18ProductDownload WHERE AzureProductID = 5001"));
            Assert.Equal("CLEAR-2-CS", Helpers.Scalar(Db, "SELECT Barcode FROM Up18ProductDownload WHERE AzureProductID = 5002"));
            // Convert accepts whatever numeric type the column comes back as.
            Assert.Equal(4, Convert.ToInt32(Helpers.Scalar(Db, "SELECT MinQty FROM Up18ProductDownload WHERE AzureProductID = 5002")));
        }

        [Fact]
        public void ConversionsLandAndAreMarkedOnTheServer()
        {
            Assert.Equal(2L, Helpers.Scalar(Db, "SELECT COUNT(*) FROM Up18Breakout"));
            Assert.Equal("CS", Helpers.Scalar(Db, "SELECT VendorUOM FROM Up18Breakout WHERE BreakoutID = 801"));
            Assert.Equal(new[] { 801, 802 }, JArray.Parse(sync.Received("breakouts.json")).Select(b => (int)b["breakoutid"]));
            Assert.Contains("Marked Product UoM Conversions Downloaded success. 2 conversions marked downloaded", sync.ScreenLog);
        }

        [Fact]
        public void NewerProductUpdateIsDownloaded()
        {
            Assert.Equal("PRIMER-1,Epoxy primer gray", File.ReadAllText(sync.Install + "NewProducts20991231.csv"));
            Assert.False(File.Exists(sync.Install + "NewProducts20250101.csv"));
        }
    }
}

namespace Tests
{
    /// <summary>Single steps of the sync, behind the licence check, where a branch or an error path decides.</summary>
    public class SyncStepTests
    {
        /// <summary>
        /// Unlike SyncTests, these cases share no fixture, and each builds its own install through
        /// BehindLicence.
        /// </summary>
        readonly CloudBlobClient blobs = CloudStorageAccount.Parse("UseDevelopmentStorage=true").CreateCloudBlobClient();

        static void SignIn()
        {
            // Asks for a fresh token, then requires GetToken to report success before the step
            // under test runs.
            Helpers.Call("GetNewToken");
            Assert.True((bool)Helpers.Call("GetToken"));
        }

        [Fact]
        public void FullProductDownloadOnRequestAsksForEveryProduct()
        {
            Helpers.OnWindow(() =>
            {
                string install = Helpers.BehindLicence();
                string db = install + "MMData.mdb";
                SignIn();
                Helpers.Call("DownloadProducts");
                // Emptying the table after the first download means the next count holds only what
                // that call fetches.
                Helpers.Scalar(db, "DELETE FROM Up18ProductDownload");

                Helpers.Call("DownloadProducts");   // changed since the last download: one product
                Assert.Equal(1L, Helpers.Scalar(db, "SELECT COUNT(*) FROM Up18ProductDownload"));

                clsObjects.CommandLine = new clsCmdLine(new[] { "runfullsync" });
                // The box is ticked from the parsed command line, the way "runfullsync" ticks it
                // at start-up.
                Helpers.Field<System.Windows.Forms.CheckBox>("checkBoxFullSync").Checked = clsObjects.CommandLine.GetBool("runfullsync");
                Helpers.Call("DownloadProducts");
                Assert.Contains("Preparing full download of Products...", Helpers.ScreenLog);
                Assert.Equal(3L, Helpers.Scalar(db, "SELECT COUNT(*) FROM Up18ProductDownload"));
                Helpers.Field<System.Windows.Forms.CheckBox>("checkBoxFullSync").Checked = false;
            });
        }

        [Fact]
        public void DatabaseUpsyncLeavesOneZipOfTheShop()
        {
            CloudBlobContainer zipfiles = blobs.GetContainerReference("zipfiles");
            // An older zip of this shop that the upsync must replace, and a zip of a shop whose
            // code only begins with this one's, which must survive.
            zipfiles.GetBlockBlobReference("mmp_" + Helpers.Shop + "_20001.zip").UploadText("an older upload");
            zipfiles.GetBlockBlobReference("mmp_" + Helpers.Shop + "1_20001.zip").UploadText("another shop's upload");
            Helpers.BehindLicence();

            Helpers.Call("Db2XML");
            Helpers.Call("Upsyncdb");

            var zips = zipfiles.ListBlobs().OfType<CloudBlockBlob>().Where(b => b.Name.StartsWith("mmp_" + Helpers.Shop + "_")).ToList();
            // "yMMdd" gives the year's last two digits without a leading zero, then a two-digit
            // month and a two-digit day, all taken from UTC.
            Assert.Equal("mmp_" + Helpers.Shop + "_" + DateTime.UtcNow.ToString("yMMdd") + ".zip", zips.Single().Name);
            Assert.True(zipfiles.GetBlockBlobReference("mmp_" + Helpers.Shop + "1_20001.zip").Exists());
        }

        /// <summary>
        /// Leaves programupdates holding one zip named by level, sets the UpdateRequired line of
        /// version.ini, runs the update check and returns version.ini as the check left it. Replace
        /// only acts on "UpdateRequired=0", so passing that same text leaves the file unchanged.
        /// </summary>
        string ProgramUpdate(string level, string updateRequired)
        {
            CloudBlobContainer updates = blobs.GetContainerReference("programupdates");
            foreach (CloudBlob blob in updates.ListBlobs(null, true).OfType<CloudBlob>())
                blob.Delete();
            updates.GetBlockBlobReference("mmp/" + level + ".zip").UploadText("update " + level);
            string install = Helpers.BehindLicence();
            File.WriteAllText(install + "version.ini", File.ReadAllText(install + "version.ini").Replace("UpdateRequired=0", updateRequired));
            Helpers.Call("CheckForProgramUpdates");
            return File.ReadAllText(install + "version.ini");
        }

        [Fact]
        public void NewerProgramUpdateIsDownloadedAndAnOlderOneIsNot()
        {
            string download = Path.Combine(KnownFolders.GetPath(KnownFolder.Downloads), "mmupdates", "20991231.zip");
            // Deleted first so that the file read afterwards can only come from this check.
            File.Delete(download);
            try
            {
                Assert.Contains("UpdateRequired=1", ProgramUpdate("20991231", "UpdateRequired=0"));
                Assert.Equal("update 20991231", File.ReadAllText(download));
            }
            finally { File.Delete(download); }

            // Starting from UpdateRequired=1, an older level must bring the flag back to 0 and
            // download nothing.
            Assert.Contains("UpdateRequired=0", ProgramUpdate("20250101", "UpdateRequired=1"));
            Assert.False(File.Exists(Path.Combine(KnownFolders.GetPath(KnownFolder.Downloads), "mmupdates", "20250101.zip")));
        }

        [Fact]
        public void MissingRoFileIsReportedAndNothingIsImported()
        {
            Helpers.OnWindow(() =>
            {
                string install = Helpers.BehindLicence();
                // The new install has no RO file waiting, so this call takes the not-found branch.
                Helpers.Call("CheckForAndImportROFile");
                Assert.Contains("Imported CCC invoice file not found", Helpers.ScreenLog);
                Assert.Contains("0 files fetched", Helpers.ScreenLog);
                Assert.False(File.Exists(install + "CCC/rolist.csv"));
            });
        }

        [Fact]
        public void RoDocumentTheServerRefusesIsReported()
        {
            Helpers.OnWindow(() =>
            {
                string install = Helpers.BehindLicence();
                SignIn();
                // A well-formed document that the server does not accept as an RO list, so both
                // the upsync and the csv step report errors.
                File.WriteAllText(install + "ROImport/roextract.xml", "<Orders><RO/></Orders>");
                Helpers.Call("CheckForAndImportROFile");
                Assert.Contains("Upsync xml to Azure failed: The document is no Supplier RO list.", Helpers.ScreenLog);
                Assert.Contains("Creating invoice csv file ERROR", Helpers.ScreenLog);
            });
        }

        [Fact]
        public void TokenTheServerRefusesUploadsNothing()
        {
            Helpers.OnWindow(() =>
            {
                string install = Helpers.BehindLicence();
                // A token the server never issued, so the invoice stays marked NeedSync = 1 and
                // the product download reports a failure.
                Form1.securitytoken = "not-issued";
                Helpers.Call("UploadInvoices");
                Helpers.Call("DownloadProducts");
                Assert.Equal(1, Convert.ToInt32(Helpers.Scalar(install + "MMData.mdb", "SELECT NeedSync FROM Up18ROHeader WHERE ROHeaderID = 'RH-0001'")));
                Assert.Contains("Downloading Products failed.", Helpers.ScreenLog);
            });
        }
    }
}
