/*
 * Each test builds a fresh client catalog and registry settings through TestCatalog, opens the
 * dialog, and checks the controls and the catalog's delete marks it leaves behind. A catalog with
 * rows already marked for delete brings up a resume prompt while the form loads, so each test
 * passes the answer for its message boxes to Open before the dialog is shown.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace RBDeleteControl.Tests
{
    public class DialogTests
    {
        [Fact]
        public void OpenListsTheBackupSetsPreselectsTheSettingAndTheBackupDates()
        {
            string sClientDB = TestCatalog.NewClientDB();
            // BackupSet 2 is the ID of Reports in NewClientDB's SetNames, so the set combo should
            // open on Reports.
            TestCatalog.Settings(sClientDB, "BackupSet", "2");
            rbDeleteControl dlg = TestCatalog.Open("OK");

            ComboBox cboSets = (ComboBox)TestCatalog.Find(dlg, "cboBackupSet");
            // the form's own Load (LoadCustomizedText) ends with its default "Select Files To Delete"
            Assert.Equal("Select Files to Delete", dlg.Text, true);
            // The combo lists All first, then the set names.
            Assert.Equal(new object[] { "All", "Documents", "Reports" }, new System.Collections.ArrayList(cboSets.Items).ToArray());
            Assert.Equal("Reports", cboSets.Text);
            DateTimePicker dtpFrom = (DateTimePicker)TestCatalog.Find(dlg, "dtpFrom");
            DateTimePicker dtpTo = (DateTimePicker)TestCatalog.Find(dlg, "dtpTo");
            // The pickers start at the earliest and latest BackupAudit entries, and each bounds
            // the other: To cannot go before the first backup and From cannot go past the last.
            Assert.Equal(new DateTime(2026, 11, 2, 9, 0, 0), dtpFrom.Value);
            Assert.Equal(new DateTime(2026, 12, 1, 9, 0, 0), dtpTo.Value);
            Assert.Equal(new DateTime(2026, 11, 2, 9, 0, 0), dtpTo.MinDate);
            Assert.Equal(new DateTime(2026, 12, 1, 9, 0, 0), dtpFrom.MaxDate);
            // No row is marked, so no resume prompt came up.
            Assert.Empty(TestCatalog.Boxes);
            TestCatalog.Close(dlg);
        }

        [Fact]
        public void ResumeYesListsTheMarkedFilesChecked()
        {
            string sClientDB = TestCatalog.NewClientDB();
            // Only row 3 carries -1, the mark for delete.
            TestCatalog.AddFile(sClientDB, 1, 1, "2026-11-02 09:00:00", @"C:\Docs\notes.txt", "100", 0);
            TestCatalog.AddFile(sClientDB, 3, 2, "2026-11-15 09:00:00", @"C:\Reports\report.doc", "110", -1);
            rbDeleteControl dlg = TestCatalog.Open("Yes");

            // The prompt was answered Yes, so the dialog loads the marked rows: row 3 is listed
            // and checked, row 1 is left out, and the mark stays in the catalog.
            Assert.Equal(new object[] { "Resume Delete: You have some files marked for Delete, Do you want to load those files?" }, TestCatalog.Boxes.ToArray());
            Assert.Equal("3", TestCatalog.Listed(dlg, false));
            Assert.True(TestCatalog.FileNode(dlg, 3).Checked);
            Assert.Equal("3", TestCatalog.Marked(sClientDB));
            TestCatalog.Close(dlg);
        }

        [Fact]
        public void ResumeNoClearsTheMarks()
        {
            string sClientDB = TestCatalog.NewClientDB();
            TestCatalog.AddFile(sClientDB, 1, 1, "2026-11-02 09:00:00", @"C:\Docs\notes.txt", "100", -1);
            TestCatalog.AddFile(sClientDB, 3, 2, "2026-11-15 09:00:00", @"C:\Reports\report.doc", "110", -1);
            // Both rows are marked. Answering No lists nothing and resets their Delete column, so
            // Marked returns an empty string.
            rbDeleteControl dlg = TestCatalog.Open("No");

            Assert.Single(TestCatalog.Boxes);
            Assert.Equal("", TestCatalog.Listed(dlg, false));
            Assert.Equal("", TestCatalog.Marked(sClientDB));
            TestCatalog.Close(dlg);
        }

        [Fact]
        public void CancelClosesTheDialog()
        {
            TestCatalog.NewClientDB();
            rbDeleteControl dlg = TestCatalog.Open("OK");

            // The cancel handler leaves the form disposed, so the test does not call Close.
            TestCatalog.Click(dlg, "btnCancel");
            Assert.True(dlg.IsDisposed);
        }
    }
}
