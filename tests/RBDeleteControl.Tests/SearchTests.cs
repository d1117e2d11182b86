/*
 * The tests fill one catalog with six versions of three paths across both sets and drive the
 * search panel as a user would. The Search helper sets the mask, set, latest-only, date and
 * location controls, clicks Search and reads back the listed row IDs. Results are grouped by tree
 * group, and the files are listed newest first within each group. The row left at Status 1 appears
 * in no result.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace RBDeleteControl.Tests
{
    public class SearchTests
    {
        // Documents: notes.txt (1, 5), image.png (3); Reports: report.doc (2), a copy of notes.txt (4)
        // and draft.txt, not backed up (6). BackupLocation: Server, Local, Cloud
        public static string NewSearchCatalog(params string[] sSettings)
        {
            string sClientDB = TestCatalog.NewClientDB();
            TestCatalog.AddFile(sClientDB, 1, 1, "2026-11-02 09:00:00", @"C:\Docs\notes.txt", "100", 0);
            TestCatalog.AddFile(sClientDB, 2, 2, "2026-11-15 09:00:00", @"C:\Reports\report.doc", "110", 0);
            TestCatalog.AddFile(sClientDB, 3, 1, "2026-11-20 09:00:00", @"C:\Docs\image.png", "001", 0);
            TestCatalog.AddFile(sClientDB, 4, 2, "2026-11-25 09:00:00", @"C:\Docs\notes.txt", "100", 0);
            TestCatalog.AddFile(sClientDB, 5, 1, "2026-12-01 09:00:00", @"C:\Docs\notes.txt", "010", 0);
            TestCatalog.AddFile(sClientDB, 6, 2, "2026-11-25 09:00:00", @"C:\Reports\draft.txt", "100", 0);
            // Status 1 keeps row 6 out of every search below, even the Server search whose flag it
            // carries.
            TestCatalog.Exec(sClientDB, "UPDATE [Catalog] SET Status = 1 WHERE ID = 6");
            TestCatalog.Settings(sClientDB, sSettings);
            return sClientDB;
        }

        // the IDs listed by a search as the user makes it; sDateMode null: all dates
        public static string Search(Control dlg, string sMask, string sSet, bool bLatest, string sDateMode, DateTime dtFrom, DateTime dtTo, string sLocation)
        {
            ((TextBox)TestCatalog.Find(dlg, "txtMask")).Text = sMask;
            ((ComboBox)TestCatalog.Find(dlg, "cboBackupSet")).Text = sSet;
            ((CheckBox)TestCatalog.Find(dlg, "chkLatest")).Checked = bLatest;
            ((CheckBox)TestCatalog.Find(dlg, "chkAllDates")).Checked = (sDateMode == null);
            // All-dates is set first, and the date controls are touched only when a mode is given,
            // so a null mode leaves the pickers as they were.
            if (sDateMode != null)
            {
                ((ComboBox)TestCatalog.Find(dlg, "cboDateMode")).Text = sDateMode;
                ((DateTimePicker)TestCatalog.Find(dlg, "dtpFrom")).Value = dtFrom;
                ((DateTimePicker)TestCatalog.Find(dlg, "dtpTo")).Value = dtTo;
            }
            ((ComboBox)TestCatalog.Find(dlg, "cboLocation")).Text = sLocation;
            TestCatalog.Click(dlg, "btnSearch");
            return TestCatalog.Listed(dlg, false);
        }

        /// <summary>
        /// The short form searches all dates and all locations.
        /// </summary>
        public static string Search(Control dlg, string sMask, string sSet, bool bLatest)
        {
            return Search(dlg, sMask, sSet, bLatest, null, DateTime.MinValue, DateTime.MinValue, "All");
        }

        [Fact]
        public void SearchListsTheFilesOfTheMaskUnderTheirGroups()
        {
            string sClientDB = NewSearchCatalog();
            // Row 3 becomes a plugin item with a mailbox path instead of a file path. Row 5 gets a
            // PatchName whose file is written under ClientDB's BitBackup folder next.
            TestCatalog.Exec(sClientDB, "UPDATE [Catalog] SET Plugin = 'Exchange Server', [File] = 'Mailbox\\John' WHERE ID = 3; UPDATE [Catalog] SET PatchName = 'notes5.patch' WHERE ID = 5");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(sClientDB, "BitBackup"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(sClientDB, "BitBackup/notes5.patch"), "patch");
            rbDeleteControl dlg = TestCatalog.Open("OK");

            // The semicolon splits the mask into two patterns. Rows 1, 4 and 5 match *.txt and row
            // 2 matches report, listed newest first. Row 6 also ends in .txt but is dropped by its
            // Status.
            Assert.Equal("5,4,2,1", Search(dlg, "*.txt;report", "All", false));
            // bPatchExists follows whether the row's PatchName file is present in BitBackup: row 5
            // has one, and row 4 has no PatchName.
            Assert.True(((Delete.UIControls.cRestore)TestCatalog.FileNode(dlg, 5).Tag).bPatchExists);
            Assert.False(((Delete.UIControls.cRestore)TestCatalog.FileNode(dlg, 4).Tag).bPatchExists);
            // File groups are named by the drive root, and a file node reads its full path, a dash
            // and its DateStamp.
            Assert.Equal(@"C:\|C:\Docs\notes.txt - " + new DateTime(2026, 12, 1, 9, 0, 0), TestCatalog.Listed(dlg, true).Split(',')[0]);
            Assert.Equal("Select files to delete (4 Files)", TestCatalog.Find(dlg, "lblStatus").Text);

            // Within Documents, the two notes.txt versions under C:\ come first, newest first,
            // then the plugin row in its own group.
            Assert.Equal("5,1,3", Search(dlg, "*.*", "Documents", false));
            // A plugin row is grouped under its plugin name and shows its File value with no date.
            Assert.EndsWith(@",Exchange Server|Mailbox\John", TestCatalog.Listed(dlg, true));
            // A Plugin value that only adds words after the same name must still land in the same
            // group.
            TestCatalog.Exec(sClientDB, "UPDATE [Catalog] SET Plugin = 'Exchange Server 2010' WHERE ID = 3");
            Search(dlg, "*.*", "Documents", false);
            Assert.EndsWith(@",Exchange Server|Mailbox\John", TestCatalog.Listed(dlg, true));
            Assert.Empty(TestCatalog.Boxes);
            TestCatalog.Close(dlg);
        }

        [Fact]
        public void SearchByDateModesAndLocations()
        {
            NewSearchCatalog();
            rbDeleteControl dlg = TestCatalog.Open("OK");
            DateTime dt16 = new DateTime(2026, 11, 16);

            // dt16 falls after row 2's backup and before row 3's: After lists 5, 4 and 3, and
            // Before lists 2 and 1.
            Assert.Equal("5,4,3", Search(dlg, "*.*", "All", false, "After Date", dt16, dt16, "All"));
            Assert.Equal("2,1", Search(dlg, "*.*", "All", false, "Before Date", dt16, dt16, "All"));
            // On Date matches row 2 although its time of day differs from the picker's.
            Assert.Equal("2", Search(dlg, "*.*", "All", false, "On Date", new DateTime(2026, 11, 15), dt16, "All"));
            // The range runs from before row 2 to after row 3, so those two rows match and nothing
            // else does.
            Assert.Equal("3,2", Search(dlg, "*.*", "All", false, "Between Dates", new DateTime(2026, 11, 10), new DateTime(2026, 11, 22), "All"));
            // The BackupLocation digits are Server, Local and Cloud in that order. 110 (row 2) and
            // 010 (row 5) count as Local, 001 (row 3) counts as Cloud, and 100 and 110 count as
            // Server.
            Assert.Equal("5,2", Search(dlg, "*.*", "All", false, null, dt16, dt16, "Local"));
            Assert.Equal("3", Search(dlg, "*.*", "All", false, null, dt16, dt16, "Cloud"));
            Assert.Equal("4,2,1", Search(dlg, "*.*", "All", false, null, dt16, dt16, "Server"));
            // Date mode and location combine: of the Server rows, only row 4 is after dt16.
            Assert.Equal("4", Search(dlg, "*.*", "All", false, "After Date", dt16, dt16, "Server"));
            Assert.Empty(TestCatalog.Boxes);
            TestCatalog.Close(dlg);
        }

        [Fact]
        public void LatestVersionOnlyListsTheNewestVersionOfEachFile()
        {
            NewSearchCatalog();
            rbDeleteControl dlg = TestCatalog.Open("OK");

            // With latest only, rows 1 and 5 share a path in Documents, and only the newer one, 5,
            // remains.
            Assert.Equal("5", Search(dlg, "*.txt", "Documents", true));
            // Across all sets, row 4 in Reports shares that path too and also gives way to 5, so
            // versions are collapsed by path regardless of set.
            Assert.Equal("5,3,2", Search(dlg, "*.*", "All", true));
            Assert.Empty(TestCatalog.Boxes);
            TestCatalog.Close(dlg);
        }

        [Fact]
        public void SqlServerCatalogSearchesAndMarksAsTheAccessCatalog()
        {
            DateTime dt16 = new DateTime(2026, 11, 16);
            // The same checks run once for DBType 0 and once for DBType 1, and each pass builds
            // its own catalog.
            foreach (string sDBType in new string[] { "0", "1" })
            {
                string sClientDB = NewSearchCatalog("DBType", sDBType, "DBServer", "localhost");
                // a SQL Server client has no backup.mdb in its ClientDB folder
                string sClientFolder = (sDBType == "1") ? System.IO.Path.Combine(sClientDB, "client") : sClientDB;
                System.IO.Directory.CreateDirectory(sClientFolder);
                // Settings starts from an empty key, so these values replace those written inside
                // NewSearchCatalog. ClientDB now names the client folder, and DBName names the
                // catalog file.
                TestCatalog.Settings(sClientFolder, "DBType", sDBType, "DBServer", "localhost", "DBName", System.IO.Path.Combine(sClientDB, "backup.mdb"));
                rbDeleteControl dlg = TestCatalog.Open("OK");

                // The latest versions are 5, 3 and 2, and the After filter keeps 5 and 3.
                Assert.Equal("5,3", Search(dlg, "*.*", "All", true, "After Date", dt16, dt16, "All"));
                // In Documents the latest versions are 5 and 3, and only 3 falls in the range.
                Assert.Equal("3", Search(dlg, "*.*", "Documents", true, "Between Dates", new DateTime(2026, 11, 10), new DateTime(2026, 11, 22), "All"));
                Assert.Equal("5", Search(dlg, "notes", "Documents", true, null, dt16, dt16, "Local"));
                // Checking a node writes its mark to the catalog straight away, with no button
                // pressed.
                TestCatalog.FileNode(dlg, 5).Checked = true;
                Assert.Equal("5", TestCatalog.Marked(sClientDB));
                Assert.Empty(TestCatalog.Boxes);
                TestCatalog.Close(dlg);
            }
        }
    }
}
