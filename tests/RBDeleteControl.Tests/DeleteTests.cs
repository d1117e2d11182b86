/*
 * Exercises the delete dialog end to end against a temporary client catalog. It covers marking and
 * unmarking files by checking tree nodes, deleting checked files from an FTP server or a local
 * backup folder, the silent run over files marked beforehand, and the query that lists marked
 * rows. Each test builds its catalog, opens the dialog or a silent instance, and acts on nodes by
 * catalog ID. It then checks the stored copies, the catalog marks, the log and any message boxes
 * shown.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace RBDeleteControl.Tests
{
    public class DeleteTests
    {
        [Fact]
        public void CheckingAFileMarksItAndUncheckingClearsTheMark()
        {
            string sClientDB = SearchTests.NewSearchCatalog();
            rbDeleteControl dlg = TestCatalog.Open("OK");
            SearchTests.Search(dlg, "*.*", "All", false);

            // Marks are read back as a comma-joined list of IDs in ascending order, whatever order
            // the boxes were checked in.
            TestCatalog.FileNode(dlg, 3).Checked = true;
            TestCatalog.FileNode(dlg, 1).Checked = true;
            Assert.Equal("1,3", TestCatalog.Marked(sClientDB));
            TestCatalog.FileNode(dlg, 3).Checked = false;
            Assert.Equal("1", TestCatalog.Marked(sClientDB));
            // Checking a group node marks all five files under it, because the check spreads to
            // each child.
            TestCatalog.FileNode(dlg, 1).Parent.Checked = true;
            Assert.Equal("1,2,3,4,5", TestCatalog.Marked(sClientDB));

            // a catalog that refuses the change: the user is told
            TestCatalog.Exec(sClientDB, "CREATE TRIGGER trRefuse BEFORE UPDATE ON [Catalog] BEGIN SELECT RAISE(ABORT, 'refused'); END");
            // With the trigger in place, both unchecking and re-checking fail. Each shows its own
            // message box, and the marks stay as they were.
            TestCatalog.FileNode(dlg, 3).Checked = false;
            TestCatalog.FileNode(dlg, 3).Checked = true;
            Assert.Equal(2, TestCatalog.Boxes.Count);
            Assert.Equal(": Error in unmarking the file for delete", TestCatalog.Boxes[0]);
            Assert.StartsWith(": Error in marking the file for delete, Error: ", (string)TestCatalog.Boxes[1]);
            Assert.Equal("1,2,3,4,5", TestCatalog.Marked(sClientDB));
            TestCatalog.Close(dlg);
        }

        [Fact]
        public void CheckingAFileAddsTheDeleteColumnToAnOlderCatalog()
        {
            // A catalog built with the extra column fragment and a single row; checking that file
            // must mark it without any message box.
            string sClientDB = TestCatalog.NewClientDB(", [Delete] BIT");
            TestCatalog.Exec(sClientDB, "INSERT INTO [Catalog] (ID, DateStamp, SetNameID, Extension, [File], Status, Attributes, Filename, StoreMethod, StoreName, SubFolder, BackupLocation) " +
                "VALUES (1, '2026-11-02 09:00:00', 1, 'txt', 'C:\\Docs\\notes.txt', 2, '', 'C:\\Docs\\notes.txt', 1, 'file1.rb', 'set1', '100')");
            rbDeleteControl dlg = TestCatalog.Open("OK");
            SearchTests.Search(dlg, "*.*", "All", false);

            TestCatalog.FileNode(dlg, 1).Checked = true;
            Assert.Equal("1", TestCatalog.Marked(sClientDB));
            Assert.Empty(TestCatalog.Boxes);
            TestCatalog.Close(dlg);
        }

        [Fact]
        public void DeleteRemovesTheCheckedFilesFromTheFtpServer()
        {
            using (FtpServer ftpServer = new FtpServer())
            {
                string sClientDB = SearchTests.NewSearchCatalog("DLog", "TRUE");
                TestCatalog.AddLongPathFiles(sClientDB, 0);
                TestCatalog.Exec(sClientDB, "UPDATE Preferences SET FTPPort = '" + ftpServer.Port + "'");
                // Files 1, 2, 5, 8 and 9 get stored copies on the server; file 3 does not, so
                // deleting it will fail.
                string sFile1 = ftpServer.Stored(1, 1);
                string sFile2 = ftpServer.Stored(2, 2);
                string sFile5 = ftpServer.Stored(1, 5);
                string sFile8 = ftpServer.Stored(1, 8);
                string sFile9 = ftpServer.Stored(1, 9);
                long lngLog = TestCatalog.LogLength();
                rbDeleteControl dlg = TestCatalog.Open("OK");
                SearchTests.Search(dlg, "*.*", "All", false);
                TestCatalog.FileNode(dlg, 1).Checked = true;
                TestCatalog.FileNode(dlg, 2).Checked = true;
                TestCatalog.FileNode(dlg, 3).Checked = true;
                TestCatalog.FileNode(dlg, 8).Checked = true;
                TestCatalog.FileNode(dlg, 9).Checked = true;

                // Of the five checked files, only file 3 has no stored copy. Four are deleted, and
                // file 3 stays marked and listed.
                TestCatalog.Click(dlg, "btnDelete");
                Assert.False(File.Exists(sFile1));
                Assert.False(File.Exists(sFile2));
                // File 5 was never checked, so its stored copy stays.
                Assert.True(File.Exists(sFile5));
                // the bases of the patch and of the volume are found by their long path ID and named by it
                Assert.False(File.Exists(sFile8));
                Assert.False(File.Exists(sFile9));
                Assert.Contains("SELECT * FROM LongPaths WHERE PathID = 7", TestCatalog.LogSince(lngLog));
                Assert.Equal("3", TestCatalog.Marked(sClientDB));
                // The remaining nodes are the unchecked files plus the failed file 3.
                Assert.Equal("5,4,3,7", TestCatalog.Listed(dlg, false));
                // The failure is logged in the "Error in deleting name (store name)" form and
                // counted out of the status text.
                Assert.Contains("Error in deleting C:\\Docs\\image.png (file3.rb)", TestCatalog.LogSince(lngLog));
                Assert.Equal("4 files deleted", TestCatalog.Find(dlg, "lblStatus").Text);
                Assert.Empty(TestCatalog.Boxes);
                TestCatalog.Close(dlg);
            }
        }

        [Fact]
        public void DeleteWithLocalTransferRemovesTheFilesFromTheLocalBackupFolder()
        {
            string sLocalBackup = Path.Combine(Path.GetTempPath(), "rbtest-local-" + Guid.NewGuid().ToString("N"));
            // The folder layout matches the path the delete builds: backup folder, then SubFolder
            // set1, then the store name.
            Directory.CreateDirectory(Path.Combine(sLocalBackup, "set1"));
            File.WriteAllText(Path.Combine(sLocalBackup, "set1/file1.rb"), "stored copy");
            File.WriteAllText(Path.Combine(sLocalBackup, "set1/file5.rb"), "stored copy");
            string sClientDB = SearchTests.NewSearchCatalog("LocalTransfer", "true", "LocalTransferPath", sLocalBackup);
            rbDeleteControl dlg = TestCatalog.Open("OK");
            SearchTests.Search(dlg, "*.*", "All", false);
            TestCatalog.FileNode(dlg, 1).Checked = true;

            TestCatalog.Click(dlg, "btnDelete");
            Assert.False(File.Exists(Path.Combine(sLocalBackup, "set1/file1.rb")));
            Assert.True(File.Exists(Path.Combine(sLocalBackup, "set1/file5.rb")));
            // A successful local delete also clears the file's mark.
            Assert.Equal("", TestCatalog.Marked(sClientDB));
            TestCatalog.Close(dlg);
        }

        [Fact]
        public void SilentDeleteRemovesTheMarkedFilesAndClearsAllMarks()
        {
            using (FtpServer ftpServer = new FtpServer())
            {
                string sClientDB = SearchTests.NewSearchCatalog("DLog", "TRUE");
                TestCatalog.AddLongPathFiles(sClientDB, -1);
                // Files 1 and 2 are marked in the catalog directly, without any window.
                TestCatalog.Exec(sClientDB, "UPDATE Preferences SET FTPPort = '" + ftpServer.Port + "'; UPDATE [Catalog] SET [Delete] = -1 WHERE ID IN (1, 2)");
                string sFile1 = ftpServer.Stored(1, 1);
                string sFile2 = ftpServer.Stored(2, 2);
                string sFile5 = ftpServer.Stored(1, 5);
                string sFile8 = ftpServer.Stored(1, 8);
                // a SQL Server database of a set with a user and no password
                TestCatalog.Exec(sClientDB, "UPDATE SetNames SET SQLUser = '" + TestCatalog.Encrypt("sa") + "' WHERE ID = 1; UPDATE [Catalog] SET Plugin = 'SQL Server', [Delete] = -1 WHERE ID = 3");
                string sFile3 = ftpServer.Stored(1, 3);
                long lngLog = TestCatalog.LogLength();

                // The silent constructor plus Start_Restore runs without a form; the last
                // assertion expects none to be open.
                rbDeleteControl rbSilent = new rbDeleteControl(true, "");
                rbSilent.Start_Restore();
                Assert.False(File.Exists(sFile1));
                Assert.False(File.Exists(sFile2));
                Assert.False(File.Exists(sFile3));
                Assert.True(File.Exists(sFile5));
                // a marked long path with no Filename, and its patch base
                Assert.False(File.Exists(sFile8));
                Assert.Contains("SELECT * FROM LongPaths WHERE PathID = 7", TestCatalog.LogSince(lngLog));
                // After the silent run no marks remain at all.
                Assert.Equal("", TestCatalog.Marked(sClientDB));
                Assert.Equal(0, Application.OpenForms.Count);
            }
        }

        [Fact]
        public void DeleteQueryReturnsTheMarkedCatalogRows()
        {
            string sClientDB = SearchTests.NewSearchCatalog();
            TestCatalog.Exec(sClientDB, "UPDATE [Catalog] SET [Delete] = -1 WHERE ID IN (2, 5)");

            // DeleteQuery can be called on a silent instance without running a delete. It returns
            // only the rows marked -1, here 2 and 5, with the set name joined in.
            DataSet ds = new rbDeleteControl(true, "").DeleteQuery();
            Assert.Equal(2, ds.Tables["Catalog"].Rows.Count);
            Assert.Equal("C:\\Reports\\report.doc|Reports", ds.Tables["Catalog"].Select("ID = 2")[0]["OrigName"] + "|" + ds.Tables["Catalog"].Select("ID = 2")[0]["SetName"]);
            Assert.Single(ds.Tables["Catalog"].Select("ID = 5"));
        }
    }
}
