/*
 * The tests point the registry settings at files written into the client folder and check what the
 * dialog reads from them. That covers the language file for its title and prompt, the culture map,
 * the switch values, and whether queries and errors reach the shared RBDelete.log.
 */
using System;
using System.IO;
using Xunit;

namespace RBDeleteControl.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void CultureGivesTheTitleAndMessagesFromTheLanguageFile()
        {
            string sClientDB = TestCatalog.NewClientDB();
            TestCatalog.AddFile(sClientDB, 1, 1, "2026-11-02 09:00:00", @"C:\Docs\notes.txt", "100", -1);
            // the dialog's path keeps its backslashes: the folder is named Culture\French
            string sLangFolder = Path.Combine(sClientDB, "Culture\\French");
            Directory.CreateDirectory(sLangFolder);
            // Msg5 becomes the caption and Msg4 the text of the resume prompt that row 1's mark
            // brings up.
            File.WriteAllText(Path.Combine(sLangFolder, "French.ini"), "[delete]\nTitle=Fichiers a supprimer\nMsg4=Charger les fichiers marques ?\nMsg5=Reprendre\n");
            File.WriteAllText(Path.Combine(sClientDB, "cinfo.ini"), "[Culture Info]\nFrench=fr-FR\n");
            TestCatalog.Settings(sClientDB, "Culture", "French", "LocalTransfer", "True");
            rbDeleteControl dlg = TestCatalog.Open("No");

            Assert.Equal("Fichiers a supprimer", dlg.Text);
            Assert.Equal(new object[] { "Reprendre: Charger les fichiers marques ?" }, TestCatalog.Boxes.ToArray());
            Assert.Equal("fr-FR", dlg.GetCultureCode("French"));
            // A language absent from cinfo.ini gives an empty code.
            Assert.Equal("", dlg.GetCultureCode("Klingon"));
            Assert.Equal("set1", dlg.FirstSlash("/set1"));
            // LocalTransfer was set to True here, and DLog keeps the default FALSE from Settings.
            Assert.True(dlg.GetSwitchDeleteStatus("LocalTransfer"));
            Assert.False(dlg.GetSwitchDeleteStatus("DLog"));
            TestCatalog.Close(dlg);
        }

        [Fact]
        public void DevelopmentLogHoldsTheQueriesOnlyWhenDLogIsSetAndErrorsAlways()
        {
            string sClientDB = SearchTests.NewSearchCatalog("DLog", "TRUE");
            // Only the log text written after this length is checked, because the log file is
            // shared across tests and runs.
            long lngLog = TestCatalog.LogLength();
            rbDeleteControl dlg = TestCatalog.Open("OK");
            SearchTests.Search(dlg, "*.txt", "All", false);
            TestCatalog.Close(dlg);
            // The mask's * becomes % in the Like pattern, and a % is added after it.
            Assert.Contains("RestoreQuery(): Query - SELECT FullCatalog.* from FullCatalog WHERE ((FullCatalog.OrigName Like '%.txt%'))", TestCatalog.LogSince(lngLog));

            // Only DLog is changed; every other value returns to its default.
            TestCatalog.Settings(sClientDB, "DLog", "FALSE");
            lngLog = TestCatalog.LogLength();
            dlg = TestCatalog.Open("OK");
            SearchTests.Search(dlg, "*.txt", "All", false);
            TestCatalog.Close(dlg);
            // ClientDB now names a folder that does not exist, so the constructor cannot open the
            // catalog, and that error is logged even with DLog FALSE.
            TestCatalog.Settings(Path.Combine(sClientDB, "missing"));
            new rbDeleteControl(true, "");
            Assert.DoesNotContain("RestoreQuery(): Query", TestCatalog.LogSince(lngLog));
            Assert.Contains("Error in establishing connection to the database", TestCatalog.LogSince(lngLog));
        }
    }
}
