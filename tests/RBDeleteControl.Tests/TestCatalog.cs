/*
 * The helpers build a throwaway client: a SQLite catalog file made from backup.sql in a temp
 * folder, the registry settings the dialog reads, and an optional local FTP server run by
 * pyftpdlib. The dialog runs on the real message loop, where a timer answers each message box it
 * shows and records the box's caption and text in Boxes. Boxes, Answer, the registry key and the
 * log file are shared statics, so tests run one at a time. A test's own Settings call must come
 * after NewClientDB, because NewClientDB rewrites the key.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Delete.UIControls;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using RBDeleteControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RBDeleteControl.Tests
{
    // Catalogs, settings, the FTP server and the dialog's windows for the tests
    public static class TestCatalog
    {
        /// <summary>
        /// Settings wipes and rewrites this key for every catalog, so no test sees values left by
        /// another.
        /// </summary>
        public const string SettingsKey = @"Software\FennoVik, Inc.\Remote Backup\Settings";
        // "caption: text" of each message box the dialog showed, answered with Answer
        public static ArrayList Boxes = new ArrayList();
        /// <summary>
        /// Answer is read on each timer tick, so Open sets it before the dialog can show a box.
        /// </summary>
        public static string Answer = "OK";
        /// <summary>
        /// The timer is created on the first Open and never stopped, so it keeps answering boxes
        /// for every later dialog in the process.
        /// </summary>
        private static System.Windows.Forms.Timer tmAnswer;

        static TestCatalog()
        {
            // Mono keeps its registry under MONO_REGISTRY_PATH. Setting it here, before any member
            // touches Registry, puts the LocalMachine keys that Settings writes in a folder of
            // this test process.
            string sRegistry = Path.Combine(Path.GetTempPath(), "rbtest-registry-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(sRegistry);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", sRegistry);
        }

        // a client folder with backup.mdb from backup.sql: sets 1 Documents and 2 Reports, backups
        // from 2026-11-02 09:00 to 2026-12-01 09:00, and the FTP preferences of FtpServer
        public static string NewClientDB(string sSchemaChange)
        {
            // A new GUID folder per call keeps the catalogs of different tests apart.
            string sClientDB = Path.Combine(Path.GetTempPath(), "rbtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sClientDB);
            string sSchema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backup.sql"));
            // When sSchemaChange is given, every occurrence of it is cut out of backup.sql,
            // letting a test build a catalog without that part of the schema.
            if (sSchemaChange != null)
            {
                sSchema = sSchema.Replace(sSchemaChange, "");
            }
            // The whole schema runs as one command, and the SQLite provider executes its
            // statements in turn.
            Exec(sClientDB, sSchema);
            // The two BackupAudit entries give the dialog its first and last backup. The
            // Preferences row holds values passed through Encrypt, followed by the client folder
            // twice.
            Exec(sClientDB, "INSERT INTO SetNames (ID, Name) VALUES (1, 'Documents'); INSERT INTO SetNames (ID, Name) VALUES (2, 'Reports');" +
                "INSERT INTO BackupAudit VALUES ('2026-11-02 09:00:00'); INSERT INTO BackupAudit VALUES ('2026-12-01 09:00:00');" +
                "INSERT INTO Preferences VALUES ('" + Encrypt("rbuser") + "', '" + Encrypt("rbpass") + "', '" + Encrypt("127.0.0.1") + "', '0', '" +
                Encrypt("None") + "', '" + sClientDB + "', '" + sClientDB + "')");
            // Settings points ClientDB at the new folder and resets every other value to its
            // default.
            Settings(sClientDB);
            return sClientDB;
        }

        public static string NewClientDB()
        {
            return NewClientDB(null);
        }

        // a backed-up file version; sLocation: the Server, Local and Cloud flags
        public static void AddFile(string sClientDB, int iID, int iSetID, string sDate, string sPath, string sLocation, int iDelete)
        {
            // Each row gets Status 2, StoreName file{ID}.rb and SubFolder set{SetID}, which are
            // the names FtpServer.Stored writes, and Filename equal to File. For C:\Docs\notes.txt
            // the stored Extension is txt.
            Exec(sClientDB, "INSERT INTO [Catalog] (ID, DateStamp, SetNameID, Extension, [File], Status, Attributes, Filename, StoreMethod, StoreName, SubFolder, BackupLocation, [Delete]) " +
                "VALUES (" + iID + ", '" + sDate + "', " + iSetID + ", '" + Path.GetExtension(sPath).TrimStart('.') + "', '" + sPath + "', 2, '', '" + sPath + "', 1, 'file" + iID + ".rb', 'set" + iSetID + "', '" + sLocation + "', " + iDelete + ")");
        }

        // C:\Docs\a very long folder\report.doc of set 1, a long path with no Filename: its base (7,
        // Patch 1, 2026-11-04), a patch of it (8, Patch 2, 2026-11-18) and a volume that depends on
        // set1 (9, 2026-11-10); 8 and 9 with iDelete
        public static void AddLongPathFiles(string sClientDB, int iDelete)
        {
            // These rows leave File and Filename unset and reach their path through LongPathID.
            // Row 7 stays unmarked whatever iDelete is.
            string sInsert = "INSERT INTO [Catalog] (ID, DateStamp, SetNameID, Extension, Status, Attributes, StoreMethod, StoreName, SubFolder, BackupLocation, LongPathID, Patch, DependentFolder, [Delete]) VALUES ";
            Exec(sClientDB, "INSERT INTO LongPaths VALUES (7, 'C:\\Docs\\a very long folder\\report.doc');" +
                sInsert + "(7, '2026-11-04 09:00:00', 1, 'doc', 2, '', 1, 'file7.rb', 'set1', '100', 7, 1, NULL, 0);" +
                sInsert + "(8, '2026-11-18 09:00:00', 1, 'doc', 2, '', 1, 'file8.rb', 'set1', '100', 7, 2, NULL, " + iDelete + ");" +
                sInsert + "(9, '2026-11-10 09:00:00', 1, 'doc', 2, '', 1, 'file9.rb', 'set1', '100', 7, 0, 'set1', " + iDelete + ")");
        }

        public static void Exec(string sClientDB, string sSql)
        {
            // Each call opens its own connection and closes it when the using block ends.
            using (SqliteConnection sqlConn = new SqliteConnection("Data Source=" + Path.Combine(sClientDB, "backup.mdb")))
            {
                sqlConn.Open();
                new SqliteCommand(sSql, sqlConn).ExecuteNonQuery();
            }
        }

        // the IDs of the catalog rows marked for delete, as "1,3"
        public static string Marked(string sClientDB)
        {
            ArrayList alIDs = new ArrayList();
            using (SqliteConnection sqlConn = new SqliteConnection("Data Source=" + Path.Combine(sClientDB, "backup.mdb")))
            {
                sqlConn.Open();
                // -1 in Delete is the mark the dialog sets, and ordering by ID makes the result
                // independent of insert order.
                SqliteDataReader sqlReader = new SqliteCommand("SELECT ID FROM [Catalog] WHERE [Delete]=-1 ORDER BY ID", sqlConn).ExecuteReader();
                while (sqlReader.Read())
                {
                    alIDs.Add(Convert.ToString(sqlReader.GetValue(0)));
                }
                sqlReader.Close();
            }
            // With no marked rows the result is an empty string.
            return String.Join(",", (string[])alIDs.ToArray(typeof(string)));
        }

        // the client's settings; sValues: name, value pairs over the defaults
        public static void Settings(string sClientDB, params string[] sValues)
        {
            // Passing false makes a missing key no error, so the first call works too.
            Registry.LocalMachine.DeleteSubKeyTree(SettingsKey, false);
            RegistryKey regSettings = Registry.LocalMachine.CreateSubKey(SettingsKey);
            // Every call starts from these defaults, so values given to an earlier call do not
            // carry over.
            string[] sDefaults = { "ClientDB", sClientDB, "DBType", "0", "DBServer", "", "DBName", "", "DBUser", "", "DBPass", "",
                "Culture", "English US", "BackupSet", "1", "DLog", "FALSE", "LocalTransfer", "false", "LocalTransferPath", "" };
            for (int i = 0; i < sDefaults.Length; i += 2)
            {
                regSettings.SetValue(sDefaults[i], sDefaults[i + 1]);
            }
            // sValues must hold name, value pairs; an odd count reads past the end of the array
            // and throws.
            for (int i = 0; i < sValues.Length; i += 2)
            {
                regSettings.SetValue(sValues[i], sValues[i + 1]);
            }
            regSettings.Close();
        }

        public static string Encrypt(string sText)
        {
            // The text is encrypted with TripleDES in ECB mode, using a key hashed by MD5 from a
            // fixed phrase, and the cipher text is returned as Base64 for the Preferences row.
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes("FennoVik Remote Backup"));
            tdes.Mode = CipherMode.ECB;
            byte[] bText = Encoding.UTF8.GetBytes(sText);
            return Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(bText, 0, bText.Length));
        }

        // new rbDeleteControl() shown, message boxes answered with sAnswer
        public static rbDeleteControl Open(string sAnswer)
        {
            // Answer and Boxes are reset before the dialog is built, because loading it can
            // already raise the resume prompt.
            Answer = sAnswer;
            Boxes.Clear();
            // A WinForms timer ticks only while messages are pumped, whether by DoEvents or by the
            // modal loop of an open message box, which is how a box gets answered while the dialog
            // waits on it.
            if (tmAnswer == null)
            {
                tmAnswer = new System.Windows.Forms.Timer();
                tmAnswer.Interval = 100;
                tmAnswer.Tick += new EventHandler(AnswerBoxes);
                tmAnswer.Start();
            }
            rbDeleteControl dlg = new rbDeleteControl();
            dlg.Show();
            // DoEvents pumps the messages that Show queued, so they are handled before the test
            // reads the controls.
            Application.DoEvents();
            return dlg;
        }

        private static void AnswerBoxes(object sender, EventArgs e)
        {
            // Only visible forms with a private msgbox_text field are treated as message boxes;
            // every other form is skipped.
            foreach (Form frmOpen in Application.OpenForms)
            {
                FieldInfo fiText = frmOpen.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (fiText == null || !frmOpen.Visible)
                {
                    continue;
                }
                // Each box is recorded as its caption, a colon and a space, then its text, which
                // is the form the tests compare against.
                Boxes.Add(frmOpen.Text + ": " + fiText.GetValue(frmOpen));
                Button[] btnBox = (Button[])frmOpen.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frmOpen);
                foreach (Button btnAnswer in btnBox)
                {
                    // Button text is compared with its & mnemonic removed, so &Yes matches Yes.
                    if (btnAnswer != null && btnAnswer.Text.Replace("&", "") == Answer)
                    {
                        btnAnswer.PerformClick();
                        return;
                    }
                }
                // When no button text equals Answer, the first button is clicked. Either way one
                // box is handled per tick, and any other waits for the next tick.
                btnBox[0].PerformClick();
                return;
            }
        }

        public static Control Find(Control ctlParent, string sName)
        {
            // Nested controls are searched too, and a missing name throws when the empty result is
            // indexed.
            return ctlParent.Controls.Find(sName, true)[0];
        }

        public static void Click(Control ctlParent, string sButton)
        {
            ((Button)Find(ctlParent, sButton)).PerformClick();
            // DoEvents lets the messages raised by the click run before the test checks the
            // result.
            Application.DoEvents();
        }

        // the file nodes of the tree: "ID" or, with bText, "group|text", in list order
        public static string Listed(Control dlg, bool bText)
        {
            ArrayList alFiles = new ArrayList();
            foreach (TreeNode tnGroup in ((TreeView)Find(dlg, "tvFiles")).Nodes)
            {
                foreach (TreeNode tnFile in tnGroup.Nodes)
                {
                    // Top-level nodes are the groups, and their children are the files. Each file
                    // node's Tag is a cRestore whose RcdID is the catalog ID. An empty tree gives
                    // an empty string.
                    alFiles.Add(bText ? tnGroup.Text + "|" + tnFile.Text : Convert.ToString(((cRestore)tnFile.Tag).RcdID));
                }
            }
            return String.Join(",", (string[])alFiles.ToArray(typeof(string)));
        }

        public static TreeNode FileNode(Control dlg, long lngID)
        {
            foreach (TreeNode tnGroup in ((TreeView)Find(dlg, "tvFiles")).Nodes)
            {
                foreach (TreeNode tnFile in tnGroup.Nodes)
                {
                    if (((cRestore)tnFile.Tag).RcdID == lngID)
                    {
                        return tnFile;
                    }
                }
            }
            // This is reached when no listed file carries that ID, and callers dereference the
            // result directly.
            return null;
        }

        public static void Close(Form dlg)
        {
            // The form is disposed after Close, then DoEvents runs the messages that closing
            // queued.
            dlg.Close();
            dlg.Dispose();
            Application.DoEvents();
        }

        public static string LogFile
        {
            // The dialog writes its log to this file in the temp folder, shared by every test and
            // run.
            get { return Path.Combine(Path.GetTempPath(), "RBDelete.log"); }
        }

        public static long LogLength()
        {
            // The length is zero when no log exists yet, so LogSince then returns the whole file.
            return File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
        }

        // what the log got since lngFrom
        public static string LogSince(long lngFrom)
        {
            string sLog = File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";
            // Math.Min keeps Substring in range when the log is shorter than lngFrom, giving an
            // empty string.
            return sLog.Substring((int)Math.Min(lngFrom, sLog.Length));
        }
    }

    // Debian's pyftpdlib on 127.0.0.1 with a temporary root, login rbuser / rbpass
    public class FtpServer : IDisposable
    {
        public string Root;
        public int Port;
        private Process prcServer;

        public FtpServer()
        {
            // Binding port 0 lets the system pick a free port, which is released at once so the
            // server can take it.
            TcpListener tcpFree = new TcpListener(IPAddress.Loopback, 0);
            tcpFree.Start();
            Port = ((IPEndPoint)tcpFree.LocalEndpoint).Port;
            tcpFree.Stop();
            Root = Path.Combine(Path.GetTempPath(), "rbtest-ftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // -w gives the login write access, and -d makes the temporary Root the FTP root.
            ProcessStartInfo psiServer = new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + Port + " -d " + Root + " -u rbuser -P rbpass -w");
            psiServer.UseShellExecute = false;
            psiServer.RedirectStandardError = true;
            prcServer = Process.Start(psiServer);
            // Reading stderr asynchronously keeps the redirected pipe from filling up and stalling
            // the server.
            prcServer.BeginErrorReadLine();
            // The constructor waits for the server to accept a connection, trying up to 100 times
            // 100 ms apart, about ten seconds in all.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    return;
                }
                catch (SocketException e)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string Stored(int iSetID, int iID)
        {
            // The file goes to set{iSetID}/file{iID}.rb under Root, matching the SubFolder and
            // StoreName that AddFile gives the row, so row 3 of set 1 lands at set1/file3.rb.
            string sFolder = Path.Combine(Root, "set" + iSetID);
            Directory.CreateDirectory(sFolder);
            string sFile = Path.Combine(sFolder, "file" + iID + ".rb");
            File.WriteAllText(sFile, "stored copy");
            return sFile;
        }

        public void Dispose()
        {
            // WaitForExit after Kill means the server process has ended when Dispose returns.
            prcServer.Kill();
            prcServer.WaitForExit();
        }
    }
}
