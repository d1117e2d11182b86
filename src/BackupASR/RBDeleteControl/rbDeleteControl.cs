/*
 * Hosts a file-selection control in a form and lets the user mark catalogued backup files for
 * deletion, keeping those marks in a backup catalog database that is either an Access (Jet) file
 * or SQL Server, both reached through OLE DB. A constructor reads connection, culture and logging
 * settings from the local machine registry. Then the control's Load event opens the shared oleDB
 * connection, fills the backup-set list and date range, and offers to resume any files already
 * marked. A search event rebuilds saved queries or views and streams the result rows into cRestore
 * objects shown in the control. Check events set or clear the Delete flag in Catalog, and
 * file-info requests add patch base details to a cRestore. Most helpers run on oleDB without
 * opening it, so InitiateConnection, or the State checks that call it, must run before any of
 * them.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Data.OleDb;
using Dart.PowerTCP.Ftp;
using Delete.UIControls;
using Microsoft.Win32;

namespace RBDeleteControl
{
	/// <summary>
	/// A single form with two construction paths: the parameterless one builds the normal
	/// interactive dialog, and the (bSilent, strRedirectPath) one can build the control without the
	/// designer layout and load marked files immediately. Instance fields hold settings from the
	/// registry, the shared connection and UI text. The static hook fields are shared across every
	/// instance of the form.
	/// </summary>
	public class rbDeleteControl : System.Windows.Forms.Form
	{
        /// <summary>
        /// WH_CBT is the Win32 id for a computer-based-training hook, passed as the first argument
        /// of SetWindowsHookEx. HCBT_ACTIVATE is the code the hook receives when a window is about
        /// to be activated. The two equal 5 but go into different parameters, so they cannot be
        /// swapped for each other.
        /// </summary>
        private const int WH_CBT = 5;
        private const int HCBT_ACTIVATE = 5;
        /// <summary>
        /// These are the Win32 dialog item ids of the standard message box buttons (IDOK through
        /// IDNO). DialogHookProc passes each one to SetDlgItemText to relabel that button. The
        /// values must match the system ids, or the button text is not replaced.
        /// </summary>
        const int ID_BUT_OK = 1;
        const int ID_BUT_CANCEL = 2;
        const int ID_BUT_ABORT = 3;
        const int ID_BUT_RETRY = 4;
        const int ID_BUT_IGNORE = 5;
        const int ID_BUT_YES = 6;
        const int ID_BUT_NO = 7;

		/// <summary>
		/// This is the designer container that Dispose releases when disposing is true.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Reads one key from a section of an INI file. The default is returned when the key is
		/// absent. GetIniFileString passes a preallocated 1024-character string as lpReturnString
		/// and reads the text back up to the first null character, relying on the Unicode entry
		/// point to write into that buffer.
		/// </summary>
		[DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		public static extern int GetPrivateProfileString(
			string lpAppName, 
			string lpKeyName,
			string lpDefault, 
			string lpReturnString, 
			int nSize, 
			string lpFilename);
		/// <summary>
		/// Declared counterpart that writes a key and value into an INI section. It uses the same
		/// Unicode entry point and calling convention as the read above.
		/// </summary>
		[DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		public static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFilename );	
		private Dart.PowerTCP.Ftp.Ftp ftp1;
		/// <summary>
		/// This is the hosted selection and restore control. Its events drive every database action
		/// in this form. It is created either by InitializeComponent or, in silent mode, by
		/// InitializeControls, so its event wiring depends on which constructor ran.
		/// </summary>
		private Delete.UIControls.RestoreUI RBrestoreUI;
		/// <summary>
		/// Disposes the designer container and then the base form. Any exception from either step
		/// is swallowed, so a failed disposal never propagates to the caller closing the form.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            try
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                // base.Dispose sits inside the same try, so an exception from the container's
                // Dispose skips the base form's disposal rather than escaping.
                base.Dispose( disposing );
            }
            catch (Exception E) { }
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds the interactive layout. It creates the control with its parameterless constructor
		/// and wires eight handlers: Load, Cancelled, RestoreFinished, RestoreStarted,
		/// FileInfoRequested, SearchStarted, Checked and FileRestoreFinished. It docks the control
		/// to fill a 671 by 478 client area. The form's own Load then runs rbDeleteControl_Load,
		/// which reapplies the localized title.
		/// </summary>
		private void InitializeComponent()
		{
			this.RBrestoreUI = new Delete.UIControls.RestoreUI();
            RBrestoreUI.Load += RBrestoreUI_Load;
            RBrestoreUI.Cancelled += RBrestoreUI_Cancel;
            RBrestoreUI.RestoreFinished += RBrestoreUI_RestoreFinished;
            RBrestoreUI.RestoreStarted += RBrestoreUI_RestoreStarted;
            RBrestoreUI.FileInfoRequested += RBrestoreUI_FileInfoRequested;
            RBrestoreUI.SearchStarted += RBrestoreUI_SearchStarted;
            RBrestoreUI.Checked += RBrestoreUI_Checked;
            RBrestoreUI.FileRestoreFinished += RBrestoreUI_FileRestoreFinished;
			this.SuspendLayout();
			// 
			// RBrestoreUI
			// 
			this.RBrestoreUI.BackColor = System.Drawing.SystemColors.Window;
			this.RBrestoreUI.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.RBrestoreUI.Dock = System.Windows.Forms.DockStyle.Fill;
			this.RBrestoreUI.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.RBrestoreUI.Location = new System.Drawing.Point(0, 0);
			this.RBrestoreUI.Name = "RBrestoreUI";
			this.RBrestoreUI.Size = new System.Drawing.Size(671, 478);
			this.RBrestoreUI.TabIndex = 0;
			// 
			// rbDeleteControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(671, 478);
			this.Controls.Add(this.RBrestoreUI);
			this.Name = "rbDeleteControl";
			this.Text = "Select Files to Delete";
            this.Load += new System.EventHandler(this.rbDeleteControl_Load);
			this.ResumeLayout(false);

		}

        /// <summary>
        /// Silent-mode replacement for InitializeComponent. The control is built with the silent
        /// flag and redirect path, and six handlers are wired. SearchStarted and Checked are not
        /// among them, so searches and check marks raised by the control do not reach this form in
        /// that mode. The control is not added to Controls and no layout is applied.
        /// </summary>
        private void InitializeControls(bool bSilent, string strRedirectPath)
        {
            this.RBrestoreUI = new Delete.UIControls.RestoreUI(bSilent, strRedirectPath);
            RBrestoreUI.Load += RBrestoreUI_Load;
            RBrestoreUI.Cancelled += RBrestoreUI_Cancel;
            RBrestoreUI.RestoreFinished += RBrestoreUI_RestoreFinished;
            RBrestoreUI.RestoreStarted += RBrestoreUI_RestoreStarted;
            RBrestoreUI.FileInfoRequested += RBrestoreUI_FileInfoRequested;
            RBrestoreUI.FileRestoreFinished += RBrestoreUI_FileRestoreFinished;
        }

        /// <summary>
        /// The P/Invoke imports below let RBrestoreUI_Load install a thread-local CBT hook around
        /// its MessageBox.Show call, so the dialog's buttons can be relabeled before it appears.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool UnhookWindowsHookEx(int idHook);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
        [DllImport("user32.dll")]
        private static extern bool SetDlgItemText(IntPtr hWnd, int nIDDlgItem, string lpString);
        /// <summary>
        /// Holds the handle returned by SetWindowsHookEx. DialogHookProc passes it to
        /// CallNextHookEx, and UnhookWindowsHookEx removes the hook with it. Because it is static,
        /// a second form installing a hook overwrites the value held for the first.
        /// </summary>
        private static int _hook = 0;
        /// <summary>
        /// Managed signature matching the Win32 hook callback: the hook code, then the two message
        /// parameters, returning the value to hand back to the system.
        /// </summary>
        private delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        public delegate void IdleDelegate();
        /// <summary>
        /// Keeps a reference to the delegate that was marshaled to native code. Without it the
        /// garbage collector could collect the delegate while the hook is still installed, and the
        /// next hook call would jump into freed memory.
        /// </summary>
        private static HookProc dlgHookProc;
        /// <summary>
        /// CBT hook callback. For HCBT_ACTIVATE, wParam is the handle of the window being
        /// activated, which is the message box shown while the hook is installed. Each of the seven
        /// standard button ids gets the matching BUT_ string, and ids the dialog does not contain
        /// are ignored by SetDlgItemText. Every call then forwards to the next hook so other hooks
        /// on the thread still run.
        /// </summary>
        public int DialogHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // The hook contract requires that a negative code is passed straight on without
            // processing, so this returns before the activation handling.
            if (nCode < 0)
            {
                return CallNextHookEx(_hook, nCode, wParam, lParam);
            }
            if (nCode == HCBT_ACTIVATE)
            {
                    // For a YesNo box only ids 6 and 7 exist, so in practice only BUT_YES and
                    // BUT_NO change visible text.
                    SetDlgItemText(wParam, ID_BUT_OK, BUT_OK);
                    SetDlgItemText(wParam, ID_BUT_CANCEL, BUT_CANCEL);
                    SetDlgItemText(wParam, ID_BUT_ABORT, BUT_ABORT);
                    SetDlgItemText(wParam, ID_BUT_RETRY, BUT_RETRY);
                    SetDlgItemText(wParam, ID_BUT_IGNORE, BUT_IGNORE);
                    SetDlgItemText(wParam, ID_BUT_YES, BUT_YES);
                    SetDlgItemText(wParam, ID_BUT_NO, BUT_NO);
            }
            return CallNextHookEx(_hook, nCode, wParam, lParam);
        }

        /// <summary>
        /// Culture name read from the registry "Culture" value. The exact value "English US" skips
        /// the language-file lookup, and the built-in English strings are used.
        /// </summary>
        private string gCulture;
        /// <summary>
        /// Full path of the language INI file, or null when none was found. It is passed to every
        /// GetIniFileString call for localized titles, messages and button labels.
        /// </summary>
        private string langfile;
        /// <summary>
        /// Scratch text shared between RBrestoreUI_Load and RBrestoreUI_SearchStarted for message
        /// text, captions and status lines. Each use assigns it before reading it.
        /// </summary>
        string sMsg1;
        string sMsg2 = "";
        /// <summary>
        /// True only when a non-English culture has an existing language file. It selects between
        /// INI lookups and English literals in the load prompt and search status messages.
        /// </summary>
        bool bLoadCustom;

        /// <summary>
        /// Button captions written into the message box by DialogHookProc. Only BUT_YES and BUT_NO
        /// are assigned in this form, in RBrestoreUI_Load. The rest stay empty, which only matters
        /// for a dialog that has those buttons while the hook is installed.
        /// </summary>
        string BUT_OK = "";
        string BUT_CANCEL = "";
        string BUT_ABORT = "";
        string BUT_RETRY = "";
        string BUT_IGNORE = "";
        string BUT_YES = "";
        string BUT_NO = "";
		#endregion
		
        /// <summary>
        /// Backup set ID as text, from the registry "BackupSet" value. When non-empty,
        /// RBrestoreUI_Load converts it to a set name with getBackupSetName and preselects that
        /// set. The default "0" normally has no SetNames row, which gives the name "ALL".
        /// </summary>
        public string defBackupSet = "0";
        /// <summary>
        /// Chooses the [Delete] flag over the Restore flag in every catalog query and message. Each
        /// assignment in this form sets it to true, so the queries and texts take their delete
        /// branches.
        /// </summary>
        private bool bSwitchDelete = true;
        /// <summary>
        /// Interactive constructor. It builds the designer layout first, so the control exists
        /// before any settings are read. It then reads the registry settings and sets the title.
        /// The reads use Convert, so a missing value becomes "" or 0 rather than an exception. A
        /// missing settings key leaves RegQTINC null: the DLog read fails into its own catch, the
        /// ClientDB read then throws into the outer catch, and every later setting keeps its
        /// default.
        /// </summary>
        public rbDeleteControl()
		{
            InitializeComponent();
            // OpenRemoteBaseKey with an empty machine name opens the local machine's
            // HKEY_LOCAL_MACHINE hive, the same as a local key.
            RegistryKey RegKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
            RegistryKey RegQTINC = RegKey.OpenSubKey(@"Software\FennoVik, Inc.\Remote Backup\Settings");

            try
            {
                try
                {
                    // Convert.ToString turns a missing value into "", so this catch is reached
                    // only when RegQTINC itself is null.
                    Manager.DevLog = Convert.ToString(RegQTINC.GetValue("DLog"));
                    Manager.DevLog = Manager.DevLog.ToUpper();
                }
                catch(Exception ex)
                {
                    // With logging settings unreadable, DevLog becomes "FALSE". Every later DevLog
                    // check compares the upper-cased text, so any value other than TRUE or DFS
                    // disables the level-3 query logging.
                    Manager.DevLog = "FALSE";
                }
                
                // DevLog equal to TRUE or DFS turns on the level-3 development log. The same
                // two-value check is repeated before every logged query in this form.
                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper()=="DFS")
                {
                    Manager.WriteLog("calling rbDeleteControl()...", 3);
                    Manager.WriteLog("DEVEOPMENT-LOG ENABLED(Control).", 3);       
                }

                bSwitchDelete = true;

                // ClientDB names the folder that holds backup.mdb, rbicon.ico, cinfo.ini and the
                // Culture subfolder. ToString throws on a missing value, which skips the icon,
                // database type, credentials, culture and backup-set reads below.
                string strClientDBPath = RegQTINC.GetValue("ClientDB").ToString();
                _DBPath = Path.Combine(strClientDBPath, "backup.mdb");

                // The icon is optional: the form keeps its default icon when rbicon.ico is absent
                // from the ClientDB folder.
                if (File.Exists(Path.Combine(strClientDBPath, "rbicon.ico")))
                {
                    System.Drawing.Icon iconApp = new System.Drawing.Icon(Path.Combine(strClientDBPath, "rbicon.ico"));
                    this.Icon = iconApp;
                }

                try
                {
                    // Convert.ToInt32 of a missing value gives 0, so the Access (Jet) provider is
                    // the default. A value of 1 selects SQL Server. Any other number leaves
                    // InitiateConnection without a connection string.
                    intDBType = Convert.ToInt32(RegQTINC.GetValue("DBType"));
                }
                catch (Exception exc) { intDBType = 0; }
                // SQL Server name, server, user and password. They are read even for Access, are
                // only used when intDBType is 1, and are "" when absent.
                sDBDatabase = Convert.ToString(RegQTINC.GetValue("DBName"));
                sDBServer = Convert.ToString(RegQTINC.GetValue("DBServer"));
                sDBUser = Convert.ToString(RegQTINC.GetValue("DBUser"));
                sDBPass = Convert.ToString(RegQTINC.GetValue("DBPass"));

                gCulture = Convert.ToString(RegQTINC.GetValue("Culture"));
                // A missing BackupSet value becomes "", which RBrestoreUI_Load treats as no
                // default set to preselect.
                defBackupSet = Convert.ToString(RegQTINC.GetValue("BackupSet"));

                // For any culture other than "English US", this looks for that culture's INI file.
                // bLoadCustom records whether it exists. For "English US" bLoadCustom keeps its
                // initial false.
                if (gCulture != null && gCulture != "English US")
                {
                    langfile = GetLangFilePath(gCulture);
                    if (langfile != null && File.Exists(langfile))
                    {
                        bLoadCustom = true;
                    }
                    else
                    {
                        bLoadCustom = false;
                    }
                }
            }
            catch (Exception exc)
            {
            }

            // Sets the localized title. GetIniFileString returns the English default when the
            // language file has no delete/Title key.
            if (bSwitchDelete == true)
            {
                this.Text = GetIniFileString(this.langfile, "delete", "Title", "Select Files To Delete");
            }
            else
            {
                this.Text = GetIniFileString(this.langfile, "restore", "Title", "Select Files To Restore");
            }

		}

        /// <summary>
        /// Constructor used by callers that may run without an interactive window. With bSilent
        /// true, the control is created without layout, the connection is opened at once, and every
        /// file already flagged for deletion is queued into the control. Unlike the parameterless
        /// constructor, most registry reads here use ToString, so the first missing value ends its
        /// try block and leaves the remaining settings at their defaults. Any exception escaping
        /// these steps is written to the log at level 0 instead of being shown.
        /// </summary>
        public rbDeleteControl(bool bSilent, string strRedirectPath)
        {
            string strClientDBPath = null;
            try
            {
                bSwitchDelete = true;
            
                // Stored before anything else, because error reporting in InitiateConnection,
                // getConnection and PopulateRestore uses it to choose the log over message boxes.
                // RBrestoreUI_FileInfoRequested and RBrestoreUI_RestoreFinished also branch on it.
                this.bSilentInterface = bSilent;

                if (bSilent == true)
                {
                    InitializeControls(bSilent, strRedirectPath);
                }
                else
                {
                    InitializeComponent();
                }

                RegistryKey RegKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
                RegistryKey RegQTINC = RegKey.OpenSubKey(@"Software\FennoVik, Inc.\Remote Backup\Settings");

                
                // If ClientDB cannot be read, _DBPath stays null and strClientDBPath stays null.
                // InitiateConnection then falls back to its fixed default database path.
                try
                {
                    strClientDBPath = RegQTINC.GetValue("ClientDB").ToString();
                    _DBPath = Path.Combine(strClientDBPath, "backup.mdb");
                    try
                    {
                        // A failure reading Culture, such as a missing value, is swallowed by the
                        // inner catch. bLoadCustom then stays false and LoadCustomizedText is not
                        // called from here.
                        gCulture = RegQTINC.GetValue("Culture").ToString();
                        if (gCulture != null && gCulture != "English US")
                        {
                            langfile = GetLangFilePath(gCulture);
                            if (langfile != null && File.Exists(langfile))
                            {
                                bLoadCustom = true;
                            }
                            else
                            {
                                bLoadCustom = false;
                            }
                        }
                        // LoadCustomizedText reads the culture again and sets the form title from
                        // the language file.
                        if (bLoadCustom == true)
                        {
                            LoadCustomizedText();
                        }
                    }
                    catch (Exception ex) { }

                    try
                    {
                        // As in the other constructor, a missing DBType converts to 0 (Access).
                        // Only an unconvertible value reaches this catch.
                        intDBType = Convert.ToInt32(RegQTINC.GetValue("DBType"));
                    }
                    catch (Exception ex1) { intDBType = 0; }
                    // These ToString calls run in order, so one missing value stops the rest. For
                    // example, an install with no DBUser value leaves sDBPass unread and
                    // defBackupSet at "0".
                    sDBDatabase = RegQTINC.GetValue("DBName").ToString();
                    sDBServer = RegQTINC.GetValue("DBServer").ToString();
                    sDBUser = RegQTINC.GetValue("DBUser").ToString();
                    sDBPass = RegQTINC.GetValue("DBPass").ToString();
                    defBackupSet = System.Convert.ToString(RegQTINC.GetValue("BackupSet"));
                }
                catch (Exception ex2) { }

                try
                {
                    // Logging settings are read after the connection settings here. A failure in
                    // the block above therefore does not prevent DevLog from being set.
                    Manager.DevLog = Convert.ToString(RegQTINC.GetValue("DLog"));
                    Manager.DevLog = Manager.DevLog.ToUpper();
                }
                catch (Exception ex)
                {
                    Manager.DevLog = "FALSE";
                }

                if (bSilent == true)
                {
                    // Silent path: the connection is opened here, because no control Load event
                    // will open it. The flagged rows are then queued straight away.
                    // AddMarkedFilestoRestore closes the connection again when it finishes.
                    InitiateConnection();
                    AddMarkedFilestoRestore();
                }
                else
                {

                    // strClientDBPath is still null if ClientDB could not be read. Path.Combine
                    // then throws ArgumentNullException, which the outer catch logs.
                    if (File.Exists(Path.Combine(strClientDBPath, "rbicon.ico")))
                    {
                        System.Drawing.Icon iconApp = new System.Drawing.Icon(Path.Combine(strClientDBPath, "rbicon.ico"));
                        this.Icon = iconApp;
                    }
                }
            }
            catch (Exception E) { Manager.WriteLog("Error in rbDeleteControl in rbDeleteControl(), Error: " + E.Message, 0); }
        }

        /// <summary>
        /// Opens the shared oleDB connection. The connection string is built once, on the first
        /// call, and cached in _ConnString. Later changes to the database fields have no effect
        /// unless ConnectionString is set back to null. On failure the error is logged in silent
        /// mode or shown otherwise, and oleDB is left unopened.
        /// </summary>
        private void InitiateConnection()
        {
            try
            {
                // An explicitly assigned ConnectionString skips the whole registry-based
                // construction below.
                if (_ConnString == null)
                {
                    if (_DBPath == null)
                    {
                        // Used only when the registry supplied no ClientDB folder and no DBPath
                        // was assigned.
                        _DBPath = @"C:\Program Files\Remote Backup\backup.mdb";
                    }
                    // For intDBType 0 the Jet provider opens the Access file as Admin. For
                    // example, _DBPath C:\RB\backup.mdb gives
                    // "Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data
                    // Source=C:\RB\backup.mdb".
                    if (intDBType == 0)
                    {
                        _ConnString = @"Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + _DBPath;
                    }
                    else if (intDBType == 1)
                    {

                        // With a user name, SQL authentication is used. Without one, the string
                        // asks for Windows integrated security. For example, server SRV, database
                        // RB and no user give "Provider=SQLOLEDB;Data Source=SRV;Initial
                        // Catalog=RB;Integrated Security=SSPI;".
                        if (!(sDBUser == null || sDBUser == ""))
                        {
                            _ConnString = "Provider=SQLOLEDB;Data Source=" + sDBServer + ";Initial Catalog=" + sDBDatabase + ";UserId=" + sDBUser + ";Password=" + sDBPass + ";";
                        }
                        else
                        {
                            _ConnString = "Provider=SQLOLEDB;Data Source=" + sDBServer + ";Initial Catalog=" + sDBDatabase + ";Integrated Security=SSPI;";
                        }
                    }
                }
                // Each call assigns a new connection object to oleDB. Callers test oleDB.State
                // first, so an already open connection is not replaced.
                this.oleDB = new OleDbConnection(_ConnString);
                this.oleDB.Open();
            }
            catch (Exception e)
            {
                if (bSilentInterface == true)
                {
                    Manager.WriteLog("Error in establishing connection to the database " + e.Message, 0);
                }
                else
                {
                    MessageBox.Show("Error in establishing connection to the database " + e.Message);
                }
            }
        }

        /// <summary>
        /// Builds the connection string the same way as InitiateConnection and shares the cached
        /// _ConnString. It returns a separately opened connection that is not stored in oleDB, so
        /// queries on it can run alongside a reader open on oleDB. On failure it reports the error
        /// and returns null, and the caller's first command then fails.
        /// </summary>
        private OleDbConnection getConnection()
        {
            OleDbConnection oleDBase;
            try
            {
                if (_ConnString == null)
                {
                    if (_DBPath == null)
                    {
                        _DBPath = @"C:\Program Files\Remote Backup\backup.mdb";
                    }
                    if (intDBType == 0)
                    {
                        _ConnString = @"Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + _DBPath;
                    }
                    else if (intDBType == 1)
                    {

                        if (!(sDBUser == null || sDBUser == ""))
                        {
                            _ConnString = "Provider=SQLOLEDB;Data Source=" + sDBServer + ";Initial Catalog=" + sDBDatabase + ";UserId=" + sDBUser + ";Password=" + sDBPass + ";";
                        }
                        else
                        {
                            _ConnString = "Provider=SQLOLEDB;Data Source=" + sDBServer + ";Initial Catalog=" + sDBDatabase + ";Integrated Security=SSPI;";
                        }
                    }
                }
                oleDBase = new OleDbConnection(_ConnString);
                oleDBase.Open();
                return oleDBase;
            }
            catch (Exception e)
            {
                if (bSilentInterface == true)
                {
                    Manager.WriteLog("Error in establishing connection to the database " + e.Message, 0);
                }
                else
                {
                    MessageBox.Show("Error in establishing connection to the database " + e.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Consulted only while _ConnString is still null. Setting it after the first connection
        /// has been built changes nothing.
        /// </summary>
        public string DBPath
        {
            get { return _DBPath; }
            set { _DBPath = value; }
        }

        /// <summary>
        /// A non-null value here replaces the registry-derived connection string for every later
        /// connection. Setting null makes the next InitiateConnection or getConnection rebuild it.
        /// </summary>
        public string ConnectionString
        {
            get { return _ConnString; }
            set { _ConnString = value; }
        }

        /// <summary>
        /// Returns every FullCatalog row whose flag column is set, in a DataSet table named
        /// "Catalog". It runs on oleDB, which must already be open. This public overload differs
        /// from the private DeleteQuery(string), which drops a saved query or view.
        /// </summary>
        public DataSet DeleteQuery()
        {
            OleDbCommand oleCom = new OleDbCommand();
            DataSet ds = new DataSet();
            string strQuery = "";

            if (bSwitchDelete == true)
            {
                // -1 is how Jet stores a true Yes/No value, so this selects rows flagged for
                // deletion.
                strQuery = "SELECT * FROM FullCatalog WHERE [Delete]=-1";
            }
            else
            {
                strQuery = "SELECT * FROM FullCatalog WHERE Restore=-1";
            }

            if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
            {
                Manager.WriteLog("DeleteQuery() : Query - " + strQuery, 3);
            }

            oleCom = new OleDbCommand(strQuery, oleDB);
            OleDbDataAdapter oleda = new OleDbDataAdapter(oleCom);
            oleda.Fill(ds, "Catalog");
            return ds;
        }

        /// <summary>
        /// Answers the control's request for full details of one listed file. The incoming cRestore
        /// is enriched by PopulateRestore(cRestore) with patch base and SQL settings. The result
        /// goes back through UpdateFileInformation in silent mode or through UpdateFileDelegate in
        /// interactive mode. A request without a RestoreList is ignored.
        /// </summary>
        private void RBrestoreUI_FileInfoRequested(object sender, Delete.UIControls.FileEventArgs e)
        {
            Delete.UIControls.cRestore cRest = null;
            Delete.UIControls.cRestore cRestTemp = e.RestoreList;
            if (cRestTemp != null)
            {
                cRest = PopulateRestore(cRestTemp);
                if (bSilentInterface == true)
                {
                    RBrestoreUI.UpdateFileInformation(cRest);
                }
                else
                {
                    RBrestoreUI.UpdateFileDelegate(cRest);
                }
            }
        }

        /// <summary>
        /// Public entry point that tells the control to begin processing the files queued in it.
        /// </summary>
        public void Start_Restore()
        {
            RBrestoreUI.Restore_Start();
        }

        /// <summary>
        /// Prepares the interactive dialog. The order matters: InitiateConnection must run before
        /// getBackupsets, getBackupSetName, getBackupDate and MarkedForRestore, because they all
        /// use oleDB without opening it. "All" is added first so it heads the set list. If flagged
        /// files remain, the user is asked whether to reload them.
        /// </summary>
        private void RBrestoreUI_Load(object sender, EventArgs e)
        {
            bSwitchDelete = true;

            RBrestoreUI.AddBackupset("All");

            InitiateConnection();

            ArrayList arBackupsets = this.getBackupsets();
            for (int cnt = 0; cnt < arBackupsets.Count; cnt++)
            {
                RBrestoreUI.AddBackupset(arBackupsets[cnt].ToString());
            }

            // defBackupSet is converted to a set name, for example "3" to whatever SetNames row 3
            // is named. An ID with no row gives "ALL". A non-numeric value makes Convert.ToInt32
            // in getBackupSetName throw out of this handler.
            if (!String.IsNullOrEmpty(defBackupSet))
            {
            RBrestoreUI.setDefaultBackupSet(getBackupSetName(defBackupSet));
            }
            
            // dt1 is the earliest and dt2 the latest DateStamp in BackupAudit. If either query
            // fails, for example on an empty table, that bound becomes the current time.
            DateTime dt1 = getBackupDate(true);
            DateTime dt2 = getBackupDate(false);
            RBrestoreUI.FromDate(dt1, true);
            RBrestoreUI.FromDate(dt2, false);
            RBrestoreUI.ToDate(dt1, true);
            RBrestoreUI.ToDate(dt2, false);

            // MarkedForRestore tests for any Catalog row with the flag set. Its result is kept in
            // bResumeRestore.
            bResumeRestore = MarkedForRestore();
            if (bResumeRestore == true)
            {
                DialogResult dr;

                // Prompt texts come from the language file's delete section and progress button
                // labels when bLoadCustom is true. Otherwise English literals are used.
                if (bLoadCustom == true)
                {
                    if (bSwitchDelete == true)
                    {
                        sMsg1 = GetIniFileString(langfile, "delete", "Msg4", "You have some files marked for Delete, Do you want to load those files?");
                        sMsg2 = GetIniFileString(langfile, "delete", "Msg5", "Resume Delete");
                    }
                    else
                    {
                        sMsg1 = GetIniFileString(langfile, "restore", "Msg4", "You have some files marked for Restore, Do you want to load those files?");
                        sMsg2 = GetIniFileString(langfile, "restore", "Msg5", "Resume Restore");
                    }
                    
                    BUT_YES = GetIniFileString(langfile, "progress", "btnYes", "Yes");
                    BUT_NO = GetIniFileString(langfile, "progress", "btnNo", "No");
                }
                else
                {
                    if (bSwitchDelete == true)
                    {
                        sMsg1 = "You have some files marked for Delete, Do you want to load those files?";
                        sMsg2 = "Resume Delete";
                    }
                    else
                    {
                        sMsg1 = "You have some files marked for Restore, Do you want to load those files?";
                        sMsg2 = "Resume Restore";
                    }
                
                    BUT_YES = "Yes";
                    BUT_NO = "No";
                }

                // The hook is installed on this thread just before the message box opens, so
                // DialogHookProc relabels Yes and No with BUT_YES and BUT_NO. It is removed right
                // after the box returns, so later dialogs are unaffected.
                dlgHookProc = new HookProc(DialogHookProc);
                _hook = SetWindowsHookEx(WH_CBT, dlgHookProc, IntPtr.Zero, (int)GetCurrentThreadId());
                dr = MessageBox.Show(sMsg1, sMsg2, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3);
                if (dr == DialogResult.Yes)
                {
                    // colRestore.SChecked is held true only while SearchFiles("-1", 0) runs and is
                    // cleared after either answer. The mask "-1" makes RestoreQuery return just
                    // the rows already flagged for deletion.
                    colRestore.SChecked = true;
                    RBrestoreUI.SearchFiles("-1", 0);
                }
                else
                {
                    // Declining clears the flag on every marked Catalog row, so the prompt does
                    // not appear on the next load.
                    ResetMarkedFiles();
                }
                colRestore.SChecked = false;
                //return to normal
                UnhookWindowsHookEx(_hook);

            }

            // The English literal title is assigned here, after the resume prompt.
            if (bSwitchDelete == true)
            {
                this.Text = "Select Files to Delete";
            }
            else
            {
                this.Text = "Select Files to Restore";
            }
        }

        /// <summary>
        /// The control's cancel event closes the form, which runs Dispose.
        /// </summary>
        private void RBrestoreUI_Cancel(object sender, System.EventArgs e)
        {
            Close();
        }   
        

        /// <summary>
        /// Builds and runs the catalog search and returns an open reader on oleDB, or null if the
        /// query failed. Mask "-1" lists rows flagged for deletion. Any other mask first drops and
        /// recreates helper saved queries: PROC for Access, VIEW for SQL Server. It then selects
        /// Status 2 rows from FullCatalog, FullCatalogLatest or FullCatalogLatestBySet, filtered by
        /// name mask, set, dates and backup location. Each SQL dialect gets its own syntax: #date#
        /// or 'date', IIF(IsNull) or IsNull, Mid or Substring, First or Min.
        /// </summary>
        private OleDbDataReader RestoreQuery(long lngSetID, bool bLatestOnly, string sMask, DateTime dtFrom, DateTime dtTo, bool bAllSets, bool bAllDate, string sDateSearch, string sBackupLocation)
        {
            int pos;
            string strBackupSetQuery = null, strQuery1 = null, strQuery2 = null, strQuery4 = null;
            OleDbCommand oleCom = new OleDbCommand();
            OleDbDataReader oleReader = null;
            string strWQuery = null, strWQuery1 = null, strWQuery2 = null, strWQuery3 = null, strExtQuery = null;
            string sMaskStr;
            string sConjunc = " WHERE";
            string sLike = null;
            string sExt = null;
            string strTableName=null;
            // Dates are formatted with en-US so the SQL literal is month/day/year with a 12-hour
            // time and AM/PM, whatever the machine locale. Both Access and SQL Server then read it
            // the same way.
            CultureInfo culture = new CultureInfo("en-US");

            Manager.WriteLog("calling RestoreQuery()... ", 4);

            // "-1" is the mask RBrestoreUI_Load passes when resuming, to list only files already
            // marked.
            if (sMask == "-1")
            {
                try
                {
                    oleCom.Connection = oleDB;

                    if (bSwitchDelete == true)
                    {
                        // The RIGHT JOIN keeps Catalog rows with no LongPaths entry, and OrigName
                        // takes LongPath when present or Filename otherwise. The INNER JOIN to
                        // SetNames adds the set name and drops rows whose set no longer exists.
                        oleCom.CommandText = "SELECT [Catalog].ID, [Catalog].DateStamp, [Catalog].SetNameID, [Catalog].Extension, [Catalog].File, " +
                                            "[Catalog].Restore, [Catalog].Status, [Catalog].Attributes, [Catalog].Filename, [Catalog].StoreMethod, " +
                                            "[Catalog].StoreName, [Catalog].LongPathID, [Catalog].OrigSize, [Catalog].PrepSize, [Catalog].TrfResult, " +
                                            "[Catalog].PrepResult, [Catalog].Patch, [Catalog].FullPFolder, LongPaths.LongPath, " +
                                            "IIf(IsNull([LongPath]),[Filename],[LongPath]) AS OrigName, SetNames.Name AS SetName, " +
                                            "[Catalog].SubFolder, [Catalog].EncryptMethod, [Catalog].Plugin, [Catalog].ModifiedDate, [Catalog].PatchName, " +
                                            "[Catalog].DependentFolder " +
                                            "FROM SetNames INNER JOIN (LongPaths RIGHT JOIN [Catalog] ON LongPaths.PathID = [Catalog].LongPathID) ON SetNames.ID = [Catalog].SetNameID " +
                                            "Where [Catalog].Delete=-1";
                    }
                    else
                    {
                        oleCom.CommandText = "SELECT * FROM FullCatalog WHERE Restore=-1";
                    }

                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("RestoreQuery(): Query1 - " + oleCom.CommandText, 3);
                    }

                    oleReader = oleCom.ExecuteReader();
                }
                catch (Exception e)
                {
                    // Errors in this branch are always shown in a message box, and the method
                    // returns the null reader.
                    MessageBox.Show("Error in Delete File Selection , Error:" + e.Message + " in RestoreQuery(Mask:-1)");
                }
            }
            else
            {
                try
                {
                    // Drops the two grouping queries so they can be recreated below. DeleteQuery
                    // swallows its own errors, so missing objects do not stop the search.
                    DeleteQuery("qryGetLatestBySet");
                    DeleteQuery("qryGetLatest");
                }
                catch (Exception e) { }

                try
                {
                oleCom.Connection = oleDB;

                // FullCatalogBySet is dropped and recreated as the FullCatalog join with resolved
                // OrigName and set name, which qryGetLatestBySet groups over.
                strTableName = "FullCatalogBySet";
                DeleteQuery(strTableName);

                try
                {
                    if (intDBType == 0) //MS-Access
                    {
                    strBackupSetQuery = "SELECT FullCatalog.ID, FullCatalog.DateStamp, FullCatalog.SetNameID, FullCatalog.Extension, FullCatalog.[File], " +
                                "FullCatalog.[Restore], FullCatalog.Status, FullCatalog.Attributes, FullCatalog.Filename, FullCatalog.StoreMethod, " +
                                "FullCatalog.StoreName, FullCatalog.LongPathID, FullCatalog.OrigSize, FullCatalog.PrepSize, FullCatalog.TrfResult, " +
                                "FullCatalog.PrepResult, FullCatalog.Patch, FullCatalog.FullPFolder, LongPaths.LongPath, " +
                                "IIF(IsNull(LongPaths.[LongPath]),FullCatalog.[Filename],LongPaths.[LongPath]) AS OrigName, SetNames.Name AS SetName, " +
                                "FullCatalog.SubFolder, FullCatalog.EncryptMethod, FullCatalog.Plugin, FullCatalog.ModifiedDate, " +
                                "FullCatalog.PatchName, FullCatalog.DependentFolder, FullCatalog.BackupLocation ";
                    }
                    else if (intDBType == 1) //MS-Sql
                    {
                    strBackupSetQuery = "SELECT FullCatalog.ID, FullCatalog.DateStamp, FullCatalog.SetNameID, FullCatalog.Extension, FullCatalog.[File], " +
                                                    "FullCatalog.[Restore], FullCatalog.Status, FullCatalog.Attributes, FullCatalog.Filename, FullCatalog.StoreMethod, " +
                                                    "FullCatalog.StoreName, FullCatalog.LongPathID, FullCatalog.OrigSize, FullCatalog.PrepSize, FullCatalog.TrfResult, " +
                                                    "FullCatalog.PrepResult, FullCatalog.Patch, FullCatalog.FullPFolder, LongPaths.LongPath, " +
                                                    "CAST(IsNull(LongPaths.[LongPath],FullCatalog.[Filename])  AS nvarchar) AS OrigName, SetNames.Name AS SetName, " +
                                                    "FullCatalog.SubFolder, FullCatalog.EncryptMethod, FullCatalog.Plugin, FullCatalog.ModifiedDate, " +
                                                    "FullCatalog.PatchName, FullCatalog.DependentFolder, FullCatalog.BackupLocation ";
                    }
                    strBackupSetQuery += "FROM SetNames INNER JOIN (LongPaths RIGHT JOIN [FullCatalog] ON LongPaths.PathID = FullCatalog.LongPathID) ON SetNames.ID = FullCatalog.SetNameID";


                    // Access stores a saved query through CREATE PROC and SQL Server needs CREATE
                    // VIEW. DeleteQuery drops them with the matching DROP form.
                    if (intDBType == 0) //MS-Access
                    {
                        oleCom.CommandText = "CREATE PROC FullCatalogBySet AS " + strBackupSetQuery;
                    }
                    else if (intDBType == 1) //MS-Sql
                    {
                        oleCom.CommandText = "CREATE VIEW  FullCatalogBySet AS " + strBackupSetQuery;
                    }

                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("RestoreQuery(): Query2 - " + oleCom.CommandText, 3);
                    }

                    oleCom.ExecuteNonQuery();
                    }
                    catch (Exception Ex) { }

                // qryGetLatestBySet reduces FullCatalogBySet to one row per OrigName with its
                // highest DateStamp and highest ID. For example, a name stored under IDs 10 and 14
                // yields ID 14, and later joins on that ID to pick one catalog row per file.
                if (intDBType == 0) //MS-Access
                {
                    oleCom.CommandText = "CREATE PROC qryGetLatestBySet AS SELECT FullCatalogBySet.OrigName AS OrigName, Max(FullCatalogBySet.DateStamp) AS DateStamp, " +
                        "Max(FullCatalogBySet.ID) AS ID From FullCatalogBySet GROUP BY FullCatalogBySet.OrigName;";
                }
                else if (intDBType == 1) //MS-Sql
                {
                    oleCom.CommandText = "CREATE VIEW qryGetLatestBySet AS SELECT FullCatalogBySet.OrigName AS OrigName, Max(FullCatalogBySet.DateStamp) AS DateStamp, " +
                        "Max(FullCatalogBySet.[ID]) AS [ID] From FullCatalogBySet GROUP BY FullCatalogBySet.OrigName";
                }

                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog("RestoreQuery(): Query3 - " + oleCom.CommandText, 3);
                }

                // This DDL runs outside the inner try, so an error here ends the search with a
                // message box and a null reader.
                oleCom.ExecuteNonQuery();

                // qryGetLatest does the same grouping over FullCatalog. The date and location
                // conditions below are appended before its GROUP BY.
                if (intDBType == 0) //MS-Access
                {
                    strQuery1 = "CREATE PROC qryGetLatest AS SELECT FullCatalog.OrigName AS OrigName, Max(FullCatalog.DateStamp) AS DateStamp, " +
                                     "Max(FullCatalog.ID) AS ID FROM FullCatalog ";
                }
                else if (intDBType == 1) //MS-Sql
                {
                    strQuery1 = "CREATE VIEW qryGetLatest AS SELECT FullCatalog.OrigName AS OrigName, Max(FullCatalog.DateStamp) AS DateStamp, " +
                                     "Max(FullCatalog.ID) AS ID FROM FullCatalog ";
                }

                // sConjunc starts as " WHERE" and becomes " AND" after the first condition, so
                // conditions chain in order. For example, Access with "Between Dates" and "Local"
                // appends " WHERE ...DateStamp >= #from# AND ...DateStamp <= #to# AND
                // Mid(FullCatalog.BackupLocation,2,1)='1'".
                if (!bAllDate)
                {
                    // "Before Date" uses only an upper bound of dtFrom, inclusive. dtTo is ignored
                    // in this mode.
                    if (sDateSearch == "Before Date")
                    {
                        if (intDBType == 0) //MS-Access
                        {
                            strQuery1 += sConjunc + " FullCatalog.DateStamp <= #" + dtFrom.ToString(culture) + "# ";
                        }
                        else if (intDBType == 1) //MS-Sql
                        {
                            strQuery1 += sConjunc + " FullCatalog.DateStamp <= '" + dtFrom.ToString(culture) + "' ";
                        }
                        
                        sConjunc = " AND";
                        if (sBackupLocation !=null)
                        {
                            if (intDBType == 0) //MS-Access
                            {
                                // BackupLocation is treated as a string of per-location flags:
                                // character 1 for Server, 2 for Local, 3 for Cloud, with '1'
                                // meaning present. For example, "011" matches both Local and
                                // Cloud. An unrecognized location string adds no condition.
                                if (sBackupLocation == "Local")
                                {
                                    strQuery1 += sConjunc + " Mid(FullCatalog.BackupLocation,2,1)='1' ";
                                }
                                else if (sBackupLocation == "Cloud")
                                {
                                    strQuery1 += sConjunc + " Mid(FullCatalog.BackupLocation,3,1)='1' ";
                                }
                                else if (sBackupLocation == "Server")
                                {
                                    strQuery1 += sConjunc + " Mid(FullCatalog.BackupLocation,1,1)='1' ";
                                }
                            }
                            else if (intDBType == 1) //MS-Sql
                            {
                                if (sBackupLocation == "Local")
                                {
                                    strQuery1 += sConjunc + " Substring(FullCatalog.BackupLocation,2,1)='1' ";
                                }
                                else if (sBackupLocation == "Cloud")
                                {
                                    strQuery1 += sConjunc + " Substring(FullCatalog.BackupLocation,3,1)='1' ";
                                }
                                else if (sBackupLocation == "Server")
                                {
                                    strQuery1 += sConjunc + " Substring(FullCatalog.BackupLocation,1,1)='1' ";
                                }
                            }
                            sConjunc = " AND";
                        }
                    }
                    else
                    {
                        // Any mode other than "Before Date" starts with dtFrom as an inclusive
                        // lower bound.
                        if (dtFrom.ToString() != null)
                        {
                            if (intDBType == 0) //MS-Access
                            {
                                strQuery1 += sConjunc + " FullCatalog.DateStamp >= #" + dtFrom.ToString(culture) + "# ";
                            }
                            else if (intDBType == 1) //MS-Sql
                            {
                                strQuery1 += sConjunc + " FullCatalog.DateStamp >= '" + dtFrom.ToString(culture) + "' ";
                            }
                            sConjunc = " AND";
                        }
                        // "Between Dates" adds dtTo as an inclusive upper bound.
                        if (sDateSearch == "Between Dates")
                        {
                            if (dtTo.ToString() != null)
                            {
                                if (intDBType == 0) //MS-Access
                                {
                                    strQuery1 += sConjunc + " FullCatalog.DateStamp <= #" + dtTo.ToString(culture) + "# ";
                                }
                                else if (intDBType == 1) //MS-Sql
                                {
                                    strQuery1 += sConjunc + " FullCatalog.DateStamp <= '" + dtTo.ToString(culture) + "' ";
                                }
                            }
                        }
                        else if (sDateSearch == "On Date")
                        {
                            // "On Date" uses dtFrom plus one day as the inclusive upper bound. A
                            // dtFrom at midnight therefore covers that whole day and the instant
                            // of the next midnight.
                            dtTo = dtFrom.AddDays(1);
                            if (intDBType == 0) //MS-Access
                            {
                                strQuery1 += sConjunc + " FullCatalog.DateStamp <= #" + dtTo.ToString(culture) + "# ";
                            }
                            else if (intDBType == 1) //MS-Sql
                            {
                                strQuery1 += sConjunc + " FullCatalog.DateStamp <= '" + dtTo.ToString(culture) + "' ";
                            }
                            sConjunc = " AND";
                        }

                        if (sBackupLocation != null)
                        {
                            if (intDBType == 0) //MS-Access
                            {
                                if (sBackupLocation == "Local")
                                {
                                    strQuery1 += sConjunc + " Mid(FullCatalog.BackupLocation,2,1)='1' ";
                                }
                                else if (sBackupLocation == "Cloud")
                                {
                                    strQuery1 += sConjunc + " Mid(FullCatalog.BackupLocation,3,1)='1' ";
                                }
                                else if (sBackupLocation == "Server")
                                {
                                    strQuery1 += sConjunc + " Mid(FullCatalog.BackupLocation,1,1)='1' ";
                                }
                            }
                            else if (intDBType == 1) //MS-Sql
                            {
                                if (sBackupLocation == "Local")
                                {
                                    strQuery1 += sConjunc + " Substring(FullCatalog.BackupLocation,2,1)='1' ";
                                }
                                else if (sBackupLocation == "Cloud")
                                {
                                    strQuery1 += sConjunc + " Substring(FullCatalog.BackupLocation,3,1)='1' ";
                                }
                                else if (sBackupLocation == "Server")
                                {
                                    strQuery1 += sConjunc + " Substring(FullCatalog.BackupLocation,1,1)='1' ";
                                }
                            }
                            sConjunc = " AND";
                        }
                    }
                }
                else
                {
                    // With every date allowed, a location filter has to open the WHERE clause
                    // itself, because no date condition came first.
                    if (sBackupLocation != null)
                    {
                        if (intDBType == 0) //MS-Access
                        {
                            if (sBackupLocation == "Local")
                            {
                                strQuery1 += " Where Mid(FullCatalog.BackupLocation,2,1)='1' ";
                            }
                            else if (sBackupLocation == "Cloud")
                            {
                                strQuery1 += " Where Mid(FullCatalog.BackupLocation,3,1)='1' ";
                            }
                            else if (sBackupLocation == "Server")
                            {
                                strQuery1 += " Where Mid(FullCatalog.BackupLocation,1,1)='1' ";
                            }
                        }
                        else if (intDBType == 1) //MS-Sql
                        {
                            if (sBackupLocation == "Local")
                            {
                                strQuery1 += " Where Substring(FullCatalog.BackupLocation,2,1)='1' ";
                            }
                            else if (sBackupLocation == "Cloud")
                            {
                                strQuery1 += " Where Substring(FullCatalog.BackupLocation,3,1)='1' ";
                            }
                            else if (sBackupLocation == "Server")
                            {
                                strQuery1 += " Where Substring(FullCatalog.BackupLocation,1,1)='1' ";
                            }
                        }
                    }
                }

                // Grouping by OrigName gives qryGetLatest one row per file name among the filtered
                // rows.
                strQuery1 += " GROUP BY FullCatalog.OrigName";

                oleCom.CommandText = strQuery1;

                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog("RestoreQuery(): Query4 - " + oleCom.CommandText, 3);
                }

                oleCom.ExecuteNonQuery();

                // Latest-only search across all sets (set ID 0): FullCatalogLatest is rebuilt as
                // one row per OrigName, taken from the FullCatalog rows whose ID is the maximum
                // chosen by qryGetLatest, restricted to Status 2.
                if (bLatestOnly == true)
                {
                    if (lngSetID == 0)
                    {
                        strTableName = "FullCatalogLatest";
                        DeleteQuery(strTableName);

                        if (intDBType == 0) //MS-Access
                        {
                            // Access takes the non-grouped columns with First(). SQL Server has no
                            // First aggregate, so Min() is used there and Restore is added to the
                            // GROUP BY because it is selected without an aggregate.
                            strQuery2 = "SELECT FullCatalog.OrigName AS OrigName, Max(FullCatalog.DateStamp) AS DateStamp, ";
                            strQuery2 += "First(FullCatalog.ID) AS ID, First(FullCatalog.SetNameID) AS SetNameID, First(FullCatalog.Extension) AS Extension, ";
                            strQuery2 += "First(FullCatalog.File) AS File, First(FullCatalog.Restore) AS Restore, First(FullCatalog.OrigSize) AS OrigSize, First(FullCatalog.Status) AS Status, ";
                            strQuery2 += "First(FullCatalog.PrepSize) AS PrepSize, First(FullCatalog.Attributes) AS Attributes, First(FullCatalog.Filename) AS Filename, ";
                            strQuery2 += "First(FullCatalog.StoreMethod) AS StoreMethod, First(FullCatalog.StoreName) AS StoreName, ";
                            strQuery2 += "First(FullCatalog.LongPathID) AS LongPathID, First(FullCatalog.SetName) AS SetName, First(FullCatalog.SubFolder) AS SubFolder, First(FullCatalog.FullPFolder) AS FullPFolder, ";
                            strQuery2 += "First(FullCatalog.Plugin) AS Plugin, First(FullCatalog.PatchName) AS PatchName, First(FullCatalog.DependentFolder) as DependentFolder, First(FullCatalog.Patch) AS Patch, First(FullCatalog.EncryptMethod) AS EncryptMethod FROM FullCatalog INNER JOIN qryGetLatest ON ";
                            strQuery2 += "qryGetLatest.ID = FullCatalog.ID WHERE FullCatalog.Status = 2 ";
                        }
                        else if (intDBType == 1) //MS-Sql
                        {
                            strQuery2 = "SELECT FullCatalog.OrigName AS OrigName, Max(FullCatalog.DateStamp) AS DateStamp, ";
                            strQuery2 += "Min(FullCatalog.ID) AS ID, Min(FullCatalog.SetNameID) AS SetNameID, Min(FullCatalog.Extension) AS Extension, ";
                            strQuery2 += "Min(FullCatalog.[File]) AS [File], FullCatalog.[Restore] AS [Restore], Min(FullCatalog.OrigSize) AS OrigSize, Min(FullCatalog.Status) AS Status, ";
                            strQuery2 += "Min(FullCatalog.PrepSize) AS PrepSize, Min(FullCatalog.Attributes) AS Attributes, Min(FullCatalog.Filename) AS Filename, ";
                            strQuery2 += "Min(FullCatalog.StoreMethod) AS StoreMethod, Min(FullCatalog.StoreName) AS StoreName, ";
                            strQuery2 += "Min(FullCatalog.LongPathID) AS LongPathID, Min(FullCatalog.SetName) AS SetName, Min(FullCatalog.SubFolder) AS SubFolder, Min(FullCatalog.FullPFolder) AS FullPFolder, ";
                            strQuery2 += "Min(FullCatalog.Plugin) AS Plugin, Min(FullCatalog.PatchName) AS PatchName, Min(FullCatalog.DependentFolder) as DependentFolder, Min(FullCatalog.Patch) AS Patch, Min(FullCatalog.EncryptMethod) AS EncryptMethod FROM FullCatalog INNER JOIN qryGetLatest ON ";
                            strQuery2 += "qryGetLatest.ID = FullCatalog.ID WHERE FullCatalog.Status = 2 ";                        
                        }

                        // The same date filters are applied again on FullCatalog itself, each
                        // starting with AND because the WHERE Status = 2 clause comes first.
                        if (!bAllDate)
                        {
                            if (sDateSearch == "Before Date")
                            {
                                if (intDBType == 0) //MS-Access
                                {
                                    strQuery2 += "AND FullCatalog.DateStamp <= #" + dtFrom.ToString(culture) + "# ";
                                }
                                else if (intDBType == 1) //MS-Sql
                                {
                                    strQuery2 += "AND FullCatalog.DateStamp <= '" + dtFrom.ToString(culture) + "' ";
                                }
                            }
                            else
                            {
                                if (dtFrom.ToString() != null)
                                {
                                    if (intDBType == 0) //MS-Access
                                    {
                                        strQuery2 += "AND FullCatalog.DateStamp >= #" + dtFrom.ToString(culture) + "# ";
                                    }
                                    else if (intDBType == 1) //MS-Sql
                                    {
                                        strQuery2 += "AND FullCatalog.DateStamp >= '" + dtFrom.ToString(culture) + "' ";
                                    }
                                }
                                if (sDateSearch == "Between Dates")
                                {
                                    if (dtTo.ToString() != null)
                                    {
                                        if (intDBType == 0) //MS-Access
                                        {
                                            strQuery2 += "AND FullCatalog.DateStamp <= #" + dtTo.ToString(culture) + "# ";
                                        }
                                        else if (intDBType == 1) //MS-Sql
                                        {
                                            strQuery2 += "AND FullCatalog.DateStamp <= '" + dtTo.ToString(culture) + "' ";
                                        }
                                    }
                                }
                                else if (sDateSearch == "On Date")
                                {
                                    dtTo = dtFrom.AddDays(1);
                                    if (intDBType == 0) //MS-Access
                                    {
                                        strQuery2 += "AND FullCatalog.DateStamp <= #" + dtTo.ToString(culture) + "# ";
                                    }
                                    else if (intDBType == 1) //MS-Sql
                                    {
                                        strQuery2 += "AND FullCatalog.DateStamp <= '" + dtTo.ToString(culture) + "' ";
                                    }
                                }
                            }
                        }

                        if (sBackupLocation != null)
                        {
                            if (intDBType == 0) //MS-Access
                            {
                                if (sBackupLocation == "Local")
                                {
                                    strQuery2 += "AND Mid(FullCatalog.BackupLocation,2,1)='1' ";
                                }
                                else if (sBackupLocation == "Cloud")
                                {
                                    strQuery2 += "AND Mid(FullCatalog.BackupLocation,3,1)='1' ";
                                }
                                else if (sBackupLocation == "Server")
                                {
                                    strQuery2 += "AND Mid(FullCatalog.BackupLocation,1,1)='1' ";
                                }
                            }
                            else if (intDBType == 1) //MS-Sql
                            {
                                if (sBackupLocation == "Local")
                                {
                                    strQuery2 += "AND Substring(FullCatalog.BackupLocation,2,1)='1' ";
                                }
                                else if (sBackupLocation == "Cloud")
                                {
                                    strQuery2 += "AND Substring(FullCatalog.BackupLocation,3,1)='1' ";
                                }
                                else if (sBackupLocation == "Server")
                                {
                                    strQuery2 += "AND Substring(FullCatalog.BackupLocation,1,1)='1' ";
                                }
                            }
                        }

                        // Access accepts ORDER BY inside a saved query. SQL Server rejects ORDER
                        // BY in a view definition without TOP, so its view ends at GROUP BY and
                        // the final SELECT orders the rows.
                        if (intDBType == 0) //MS-Access
                        {
                            strQuery2 += "GROUP BY FullCatalog.OrigName ORDER BY First(FullCatalog.DateStamp) DESC, First(FullCatalog.ID) DESC;";
                        }
                        else if (intDBType == 1) //MS-Sql
                        {
                            strQuery2 += "GROUP BY FullCatalog.OrigName, FullCatalog.[Restore]";
                        }

                        if (intDBType == 0) //MS-Access
                        {
                            oleCom.CommandText = "CREATE PROC " + strTableName + " AS " + strQuery2;
                        }
                        else if (intDBType == 1) //MS-Sql
                        {
                            oleCom.CommandText = "CREATE VIEW " + strTableName + " AS " + strQuery2;
                        }

                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("RestoreQuery(): Query5 - " + oleCom.CommandText, 3);
                        }

                        oleCom.ExecuteNonQuery();
                    }
                    else
                    {
                        // Latest-only search in one set: FullCatalogBySet is redefined, restricted
                        // to that set and the filters, then FullCatalogLatestBySet is built over
                        // it. qryGetLatestBySet refers to FullCatalogBySet by name, so it picks up
                        // the narrowed definition.
                        strTableName = "FullCatalogBySet";
                        DeleteQuery(strTableName);       

                        
                        if (intDBType == 0) //MS-Access
                        {
                        strQuery2 = "SELECT FullCatalog.ID, FullCatalog.DateStamp, FullCatalog.SetNameID, FullCatalog.Extension, FullCatalog.[File], " +
                                        "FullCatalog.[Restore], FullCatalog.Status, FullCatalog.Attributes, FullCatalog.Filename, FullCatalog.StoreMethod, " +
                                        "FullCatalog.StoreName, FullCatalog.LongPathID, FullCatalog.OrigSize, FullCatalog.PrepSize, FullCatalog.TrfResult, " +
                                        "FullCatalog.PrepResult, FullCatalog.Patch, FullCatalog.FullPFolder, LongPaths.LongPath, " +
                                        "IIF(IsNull(LongPaths.[LongPath]),FullCatalog.[Filename],LongPaths.[LongPath]) AS OrigName, SetNames.Name AS SetName, " +
                                        "FullCatalog.SubFolder, FullCatalog.EncryptMethod, FullCatalog.Plugin, FullCatalog.ModifiedDate, " +
                                        "FullCatalog.PatchName, FullCatalog.DependentFolder, FullCatalog.BackupLocation ";
                        }
                        else if (intDBType == 1) //MS-Sql
                        {
                            strQuery2 = "SELECT FullCatalog.ID, FullCatalog.DateStamp, FullCatalog.SetNameID, FullCatalog.Extension, FullCatalog.[File], " +
                                "FullCatalog.[Restore], FullCatalog.Status, FullCatalog.Attributes, FullCatalog.Filename, FullCatalog.StoreMethod, " +
                                "FullCatalog.StoreName, FullCatalog.LongPathID, FullCatalog.OrigSize, FullCatalog.PrepSize, FullCatalog.TrfResult, " +
                                "FullCatalog.PrepResult, FullCatalog.Patch, FullCatalog.FullPFolder, LongPaths.LongPath, " +
                                "CAST(IsNull(LongPaths.[LongPath],FullCatalog.[Filename])  AS nvarchar) AS OrigName, SetNames.Name AS SetName, " +
                                "FullCatalog.SubFolder, FullCatalog.EncryptMethod, FullCatalog.Plugin, FullCatalog.ModifiedDate, " +
                                "FullCatalog.PatchName, FullCatalog.DependentFolder, FullCatalog.BackupLocation ";
                        }

                        // The FROM clause ends with ';' so that the position found next can cut it
                        // off before the WHERE clause is appended.
                        strQuery2 += "FROM SetNames INNER JOIN (LongPaths RIGHT JOIN [FullCatalog] ON LongPaths.PathID = FullCatalog.LongPathID) ON SetNames.ID = FullCatalog.SetNameID;";

                        // The string ends in ';', so pos is its index and Substring(0, pos) drops
                        // just the semicolon. pos is 0 only if ';' came first, and the whole
                        // string is then kept.
                        pos = strQuery2.IndexOf(';');
                        if (pos == 0)
                        {
                            pos = strQuery2.Length;
                        }
                        if (sExt != null)
                        {
                            strQuery2 = strQuery2.Substring(0, pos) + " WHERE FullCatalog.Extension " + sExt;
                        }
                        else
                        {
                            // Restricts the view to the chosen set. For example, set ID 3 appends
                            // " WHERE FullCatalog.SetNameID = 3".
                            strQuery2 = strQuery2.Substring(0, pos) + " WHERE FullCatalog.SetNameID = " + lngSetID;
                        }

                        if (!bAllDate)
                        {
                            if (sDateSearch == "Before Date")
                            {
                                if (intDBType == 0) //MS-Access
                                {
                                    strQuery2 += " AND FullCatalog.DateStamp <= #" + dtFrom.ToString(culture) + "# ";
                                }
                                else if (intDBType == 1) //MS-Sql
                                {
                                    strQuery2 += " AND FullCatalog.DateStamp <= '" + dtFrom.ToString(culture) + "' ";
                                }
                            }
                            else
                            {
                                if (dtFrom.ToString() != null)
                                {
                                    if (intDBType == 0) //MS-Access
                                    {
                                        strQuery2 += " AND FullCatalog.DateStamp >= #" + dtFrom.ToString(culture) + "# ";
                                    }
                                    else if (intDBType == 1) //MS-Sql
                                    {
                                        strQuery2 += " AND FullCatalog.DateStamp >= '" + dtFrom.ToString(culture) + "' ";
                                    }
                                }
                                if (sDateSearch == "Between Dates")
                                {
                                    if (dtTo.ToString() != null)
                                    {
                                        if (intDBType == 0) //MS-Access
                                        {
                                            strQuery2 += " AND FullCatalog.DateStamp <= #" + dtTo.ToString(culture) + "# ";
                                        }
                                        else if (intDBType == 1) //MS-Sql
                                        {
                                            strQuery2 += " AND FullCatalog.DateStamp <= '" + dtTo.ToString(culture) + "' ";
                                        }
                                    }
                                }
                                else if (sDateSearch == "On Date")
                                {
                                    dtTo = dtFrom.AddDays(1);
                                    if (intDBType == 0) //MS-Access
                                    {
                                        strQuery2 += " AND FullCatalog.DateStamp <= #" + dtTo.ToString(culture) + "# ";
                                    }
                                    else if (intDBType == 1) //MS-Sql
                                    {
                                        strQuery2 += " AND FullCatalog.DateStamp <= '" + dtTo.ToString(culture) + "' ";
                                    }
                                }
                                // In this per-set view the location filter is applied only in the
                                // date-range modes. "Before Date" adds no location condition here,
                                // and the all-dates branch below adds its own.
                                if (sBackupLocation != null)
                                {
                                    if (intDBType == 0) //MS-Access
                                    {
                                        if (sBackupLocation == "Local")
                                        {
                                            strQuery2 += "AND Mid(FullCatalog.BackupLocation,2,1)='1' ";
                                        }
                                        else if (sBackupLocation == "Cloud")
                                        {
                                            strQuery2 += "AND Mid(FullCatalog.BackupLocation,3,1)='1' ";
                                        }
                                        else if (sBackupLocation == "Server")
                                        {
                                            strQuery2 += "AND Mid(FullCatalog.BackupLocation,1,1)='1' ";
                                        }
                                    }
                                    else if (intDBType == 1) //MS-Sql
                                    {
                                        if (sBackupLocation == "Local")
                                        {
                                            strQuery2 += "AND Substring(FullCatalog.BackupLocation,2,1)='1' ";
                                        }
                                        else if (sBackupLocation == "Cloud")
                                        {
                                            strQuery2 += "AND Substring(FullCatalog.BackupLocation,3,1)='1' ";
                                        }
                                        else if (sBackupLocation == "Server")
                                        {
                                            strQuery2 += "AND Substring(FullCatalog.BackupLocation,1,1)='1' ";
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (sBackupLocation != null)
                            {
                                if (intDBType == 0) //MS-Access
                                {
                                    if (sBackupLocation == "Local")
                                    {
                                        strQuery2 += " AND Mid(FullCatalog.BackupLocation,2,1)='1' ";
                                    }
                                    else if (sBackupLocation == "Cloud")
                                    {
                                        strQuery2 += " AND Mid(FullCatalog.BackupLocation,3,1)='1' ";
                                    }
                                    else if (sBackupLocation == "Server")
                                    {
                                        strQuery2 += " AND Mid(FullCatalog.BackupLocation,1,1)='1' ";
                                    }
                                }
                                else if (intDBType == 1) //MS-Sql
                                {
                                    if (sBackupLocation == "Local")
                                    {
                                        strQuery2 += " AND Substring(FullCatalog.BackupLocation,2,1)='1' ";
                                    }
                                    else if (sBackupLocation == "Cloud")
                                    {
                                        strQuery2 += " AND Substring(FullCatalog.BackupLocation,3,1)='1' ";
                                    }
                                    else if (sBackupLocation == "Server")
                                    {
                                        strQuery2 += " AND Substring(FullCatalog.BackupLocation,1,1)='1' ";
                                    }
                                }
                            }
                        }

                        if (intDBType == 0) //MS-Access
                        {
                            oleCom.CommandText = "CREATE PROC " + strTableName + " AS " + strQuery2;
                        }
                        else if (intDBType == 1) //MS-Sql
                        {
                            oleCom.CommandText = "CREATE VIEW " + strTableName + " AS " + strQuery2;
                        }

                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("RestoreQuery(): Query6 - " + oleCom.CommandText, 3);
                        }

                        oleCom.ExecuteNonQuery();
                        
                        // FullCatalogLatestBySet holds one row per OrigName from the set view,
                        // joined to qryGetLatestBySet on ID and limited to Status 2. It is then
                        // the table the final SELECT reads.
                        strTableName = "FullCatalogLatestBySet";

                        if (intDBType == 0) //MS-Access
                        {
                            strQuery2 = "SELECT FullCatalogBySet.OrigName AS OrigName, Max(FullCatalogBySet.DateStamp) AS DateStamp, " +
                                       "First(FullCatalogBySet.ID) AS ID, First(FullCatalogBySet.SetNameID) AS SetNameID, " +
                                       "First(FullCatalogBySet.Extension) AS Extension, First(FullCatalogBySet.OrigSize) AS OrigSize, First(FullCatalogBySet.File) AS File, " +
                                       "First(FullCatalogBySet.PrepSize) AS PrepSize, First(FullCatalogBySet.Restore) AS Restore, First(FullCatalogBySet.Status) AS Status, " +
                                       "First(FullCatalogBySet.Attributes) AS Attributes, First(FullCatalogBySet.Filename) AS Filename, " +
                                       "First(FullCatalogBySet.StoreMethod) AS StoreMethod, First(FullCatalogBySet.StoreName) AS StoreName, " +
                                       "First(FullCatalogBySet.LongPathID) AS LongPathID, First(FullCatalogBySet.SetName) AS SetName, First(FullCatalogBySet.FullPFolder) AS FullPFolder, " +
                                       "First(FullCatalogBySet.Plugin) AS Plugin, First(FullCatalogBySet.PatchName) AS PatchName, First(FullCatalogBySet.DependentFolder) as DependentFolder, First(FullCatalogBySet.Patch) AS Patch, First(FullCatalogBySet.SubFolder) AS SubFolder, First(FullCatalogBySet.EncryptMethod) AS EncryptMethod " +
                                       "From FullCatalogBySet INNER JOIN qryGetLatestBySet ON FullCatalogBySet.ID = qryGetLatestBySet.ID WHERE FullCatalogBySet.Status = 2 ";
                        }
                        else if (intDBType == 1) //MS-Sql
                        {
                            strQuery2 = "SELECT FullCatalogBySet.OrigName AS OrigName, Max(FullCatalogBySet.DateStamp) AS DateStamp, " +
                                       "Min(FullCatalogBySet.ID) AS ID, Min(FullCatalogBySet.SetNameID) AS SetNameID, " +
                                       "Min(FullCatalogBySet.Extension) AS Extension, Min(FullCatalogBySet.OrigSize) AS OrigSize, Min(FullCatalogBySet.[File]) AS [File], " +
                                       "Min(FullCatalogBySet.PrepSize) AS PrepSize, FullCatalogBySet.[Restore] AS [Restore], Min(FullCatalogBySet.Status) AS Status, " +
                                       "Min(FullCatalogBySet.Attributes) AS Attributes, Min(FullCatalogBySet.Filename) AS Filename, " +
                                       "Min(FullCatalogBySet.StoreMethod) AS StoreMethod, Min(FullCatalogBySet.StoreName) AS StoreName, " +
                                       "Min(FullCatalogBySet.LongPathID) AS LongPathID, Min(FullCatalogBySet.SetName) AS SetName, Min(FullCatalogBySet.FullPFolder) AS FullPFolder, " +
                                       "Min(FullCatalogBySet.Plugin) AS Plugin, Min(FullCatalogBySet.PatchName) AS PatchName, Min(FullCatalogBySet.DependentFolder) as DependentFolder, Min(FullCatalogBySet.Patch) AS Patch, Min(FullCatalogBySet.SubFolder) AS SubFolder, Min(FullCatalogBySet.EncryptMethod) AS EncryptMethod " +
                                       "From FullCatalogBySet INNER JOIN qryGetLatestBySet ON FullCatalogBySet.ID = qryGetLatestBySet.ID WHERE FullCatalogBySet.Status = 2 ";
                        }
                        if (sBackupLocation != null)
                        {
                            if (intDBType == 0) //MS-Access
                            {
                                if (sBackupLocation == "Local")
                                {
                                    strQuery2 += " AND Mid(FullCatalogBySet.BackupLocation,2,1)='1' ";
                                }
                                else if (sBackupLocation == "Cloud")
                                {
                                    strQuery2 += " AND Mid(FullCatalogBySet.BackupLocation,3,1)='1' ";
                                }
                                else if (sBackupLocation == "Server")
                                {
                                    strQuery2 += " AND Mid(FullCatalogBySet.BackupLocation,1,1)='1' ";
                                }
                            }
                            else if (intDBType == 1) //MS-Sql
                            {
                                if (sBackupLocation == "Local")
                                {
                                    strQuery2 += " AND Substring(FullCatalogBySet.BackupLocation,2,1)='1' ";
                                }
                                else if (sBackupLocation == "Cloud")
                                {
                                    strQuery2 += " AND Substring(FullCatalogBySet.BackupLocation,3,1)='1' ";
                                }
                                else if (sBackupLocation == "Server")
                                {
                                    strQuery2 += " AND Substring(FullCatalogBySet.BackupLocation,1,1)='1' ";
                                }
                            }
                        }

                        if (intDBType == 0) //MS-Access
                        {
                            strQuery2 += "GROUP BY FullCatalogBySet.OrigName ORDER BY First(FullCatalogBySet.DateStamp) DESC;";
                        }
                        else if (intDBType == 1) //MS-Sql
                        {
                            strQuery2 += "GROUP BY FullCatalogBySet.OrigName, FullCatalogBySet.[Restore]";
                        }

                        // Dropped just before its CREATE, because creating an existing saved query
                        // or view fails.
                        DeleteQuery(strTableName);

                        if (intDBType == 0) //MS-Access
                        {
                            oleCom.CommandText = "CREATE PROC " + strTableName + " AS " + strQuery2;
                        }
                        else if (intDBType == 1) //MS-Sql
                        {
                            oleCom.CommandText = "CREATE VIEW " + strTableName + " AS " + strQuery2;
                        }

                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("RestoreQuery(): Query7 - " + oleCom.CommandText, 3);
                        }

                        oleCom.ExecuteNonQuery();
                        
                        strTableName = "FullCatalogLatestBySet";
                    }
                }
                else
                {
                    // Without the latest-only option, FullCatalog is read directly. strWQuery1
                    // gathers the date and location conditions, each beginning with AND, so they
                    // can follow the status condition in the final SELECT.
                    strTableName = "FullCatalog";

                    if (!bAllDate)
                    {
                        if (sDateSearch == "Before Date")
                        {
                            if (intDBType == 0) //MS-Access
                            {
                                strWQuery1 = " AND FullCatalog.DateStamp <= #" + dtFrom.ToString(culture) + "# ";
                            }
                            else if (intDBType == 1) //MS-Sql
                            {
                                strWQuery1 = " AND FullCatalog.DateStamp <= '" + dtFrom.ToString(culture) + "' ";
                            }
                        }
                        else
                        {
                            if (dtFrom.ToString() != null)
                            {
                                if (intDBType == 0) //MS-Access
                                {
                                    strWQuery1 = " AND FullCatalog.DateStamp >= #" + dtFrom.ToString(culture) + "# ";
                                }
                                else if (intDBType == 1) //MS-Sql
                                {
                                    strWQuery1 = " AND FullCatalog.DateStamp >= '" + dtFrom.ToString(culture) + "' ";
                                }
                            }
                            if (sDateSearch == "Between Dates")
                            {
                                if (dtTo.ToString() != null)
                                {
                                    if (intDBType == 0) //MS-Access
                                    {
                                        strWQuery1 += " AND FullCatalog.DateStamp <= #" + dtTo.ToString(culture) + "# ";
                                    }
                                    else if (intDBType == 1) //MS-Sql
                                    {
                                        strWQuery1 += " AND FullCatalog.DateStamp <= '" + dtTo.ToString(culture) + "' ";
                                    }
                                }
                            }
                            else if (sDateSearch == "On Date")
                            {
                                dtTo = dtFrom.AddDays(1);
                                if (intDBType == 0) //MS-Access
                                {
                                    strWQuery1 += " AND FullCatalog.DateStamp <= #" + dtTo.ToString(culture) + "# ";
                                }
                                else if (intDBType == 1) //MS-Sql
                                {
                                    strWQuery1 += " AND FullCatalog.DateStamp <= '" + dtTo.ToString(culture) + "' ";
                                }
                            }
                        }
                    }

                    if (sBackupLocation != null)
                    {
                        if (intDBType == 0) //MS-Access
                        {
                            if (sBackupLocation == "Local")
                            {
                                strWQuery1 += "AND Mid(FullCatalog.BackupLocation,2,1)='1' ";
                            }
                            else if (sBackupLocation == "Cloud")
                            {
                                strWQuery1 += "AND Mid(FullCatalog.BackupLocation,3,1)='1' ";
                            }
                            else if (sBackupLocation == "Server")
                            {
                                strWQuery1 += "AND Mid(FullCatalog.BackupLocation,1,1)='1' ";
                            }
                        }
                        else if (intDBType == 1) //MS-Sql
                        {
                            if (sBackupLocation == "Local")
                            {
                                strWQuery1 += "AND Substring(FullCatalog.BackupLocation,2,1)='1' ";
                            }
                            else if (sBackupLocation == "Cloud")
                            {
                                strWQuery1 += "AND Substring(FullCatalog.BackupLocation,3,1)='1' ";
                            }
                            else if (sBackupLocation == "Server")
                            {
                                strWQuery1 += "AND Substring(FullCatalog.BackupLocation,1,1)='1' ";
                            }
                        }
                    }
                }  

                // A specific set adds a SetNameID condition on whichever table was chosen. For
                // example, "(FullCatalogLatestBySet.SetNameID = 3)".
                if (lngSetID != 0)
                {
                    strWQuery = "(" + strTableName + ".SetNameID = " + lngSetID + ")";
                }
                else
                {
                    strWQuery = null;
                }

                if (sExt != null)
                {
                    strExtQuery = "(" + strTableName + ".Extension " + sExt + ")";
                }

                // The mask is split on ';'. Each part has its quotes doubled and its '*' removed,
                // and is matched anywhere in OrigName; the parts are joined with OR. For example,
                // "*.doc;report" becomes "((T.OrigName Like '%.doc%') OR (T.OrigName Like
                // '%report%'))". The '%' wildcard is the ANSI form that both providers accept.
                string[] vals = sMask.Split(';');

                foreach (string val in vals)
                {
                    sMaskStr = val;
                    sMaskStr = sMaskStr.Replace("'", "''");
                    // Empty, "*.*" and "*" parts match everything, so they add no condition.
                    if (sMaskStr == "" || sMaskStr == "*.*" || sMaskStr == "*")
                    {
                        continue;
                    }
                    //------Create search string ----------
                    if (sMaskStr.IndexOf('*') >= 0)
                    {
                        sLike = sMaskStr.Replace("*", "");
                        if (strWQuery2 != null)
                        {
                            strWQuery2 += " OR ";
                        }
                        strWQuery2 += "(" + strTableName + ".OrigName Like '%" + sLike + "%')";
                    }
                    else
                    {
                        if (strWQuery2 != null)
                        {
                            strWQuery2 += " OR ";
                        }
                        strWQuery2 += "(" + strTableName + ".OrigName Like '%" + sMaskStr + "%')";
                    }
                }

                if (strWQuery2 != null)
                {
                    strWQuery2 = "(" + strWQuery2 + ")";
                }

                // Only catalog rows with Status 2 are listed in the final result.
                strWQuery3 = "(" + strTableName + ".Status = 2) ";

                // With no set, the mask condition is included unless the whole mask is "", "*.*"
                // or "*". Date and location conditions follow, and the newest DateStamp comes
                // first.
                if (lngSetID == 0)
                {
                    //------Create query -----------------
                    strQuery4 = "SELECT " + strTableName + ".* from " + strTableName;
                    if (sMask == "" || sMask == "*.*" || sMask =="*")
                    {
                        strQuery4 += " WHERE " + strWQuery3;
                    }
                    else
                    {
                        strQuery4 += " WHERE " + strWQuery2 + " AND " + strWQuery3;
                    }
                    if (strWQuery1 != null)
                    {
                        strQuery4 += strWQuery1;
                    }
                    strQuery4 += " ORDER BY " + strTableName + ".DateStamp DESC ";
                }
                else
                {
                    // With a set, the WHERE clause starts with the SetNameID condition and every
                    // other part is appended with AND, again newest first.
                    strQuery4 = "SELECT " + strTableName + ".* from " + strTableName + " WHERE ";

                    if (strWQuery != null)
                    {
                        strQuery4 += strWQuery;
                    }
                    if (sExt != null)
                    {
                        strQuery4 += " AND " + strExtQuery;
                    }
                    if (strWQuery2 != null)
                    {
                        strQuery4 += " AND " + strWQuery2;
                    }
                    if (strWQuery1 != null)
                    {
                        strQuery4 += strWQuery1;
                    }
                    if (strWQuery3 != null)
                    {
                        strQuery4 += " AND " + strWQuery3;
                    }
                    strQuery4 += " ORDER BY " + strTableName + ".DateStamp DESC ";
                }
                oleCom.CommandText = strQuery4;

                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog("RestoreQuery(): Query - " + oleCom.CommandText, 3);
                }

                // The reader is returned open on oleDB. The caller must close it before running
                // other commands that depend on the connection being free.
                oleReader = oleCom.ExecuteReader();
                } 
                catch (Exception E)
                {
                    MessageBox.Show("Error in executing delete query " + E.Message);
                }
            }

            return oleReader;
        }

        /// <summary>
        /// Silent-mode loader. Every FullCatalog row flagged for deletion is read, newest first,
        /// turned into a cRestore, and queued into the control with AddItemToRestore. Null columns
        /// become 0 or "". All errors are logged rather than shown. The connection is closed at the
        /// end, so later handlers reopen it through their State checks.
        /// </summary>
        private void AddMarkedFilestoRestore()
        {
            OleDbDataReader oleReader;
            OleDbCommand oleCom = new OleDbCommand();
            cRestore cRestTemp;
            string sFileName = null;
            string sExt, sAttrib, sFile;
            bool bLongPath = false;
            long lngID, lngSetID, lngLongPathID = 0;
            DateTime dtStamp;
            string sPlugIn;
            int iEncryptMethod;
            
            int iStoreMethod;
            string sStoreName;
            double dPrepSize, dOrigSize;
            long iPatchType;

            string pPatchName = null;
            bool bPatchExists = false;
            string sSubFolder = null;
            string sFullPFolder = null;

            try
            {
                // The control receives the TempPath value from Preferences before any items are
                // added.
                RBrestoreUI.setTempPathParams(getRefPath(), "");

                if (oleDB.State != System.Data.ConnectionState.Open)
                {
                    InitiateConnection();
                }

                oleCom.Connection = oleDB;

                if (bSwitchDelete == true)
                {
                    oleCom.CommandText = "SELECT * From FullCatalog Where [Delete]=-1 Order By [DateStamp] DESC";
                }
                else
                {
                    oleCom.CommandText = "SELECT * From FullCatalog Where Restore=-1";
                }

                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog("AddMarkedFilestoRestore() : Query - " + oleCom.CommandText, 3);
                }

                oleReader = oleCom.ExecuteReader();

                if (oleReader != null)
                {
                    if (oleReader.HasRows == true)
                    {
                        while (oleReader.Read())
                        {
                            lngID = oleReader.GetInt32(oleReader.GetOrdinal("ID"));
                            // A null LongPathID means the row has no LongPaths entry. Otherwise
                            // the ID is kept so the cRestore can reference the long path.
                            if (oleReader.GetValue(oleReader.GetOrdinal("LongPathID")) == System.DBNull.Value)
                            {
                                bLongPath = false;
                            }
                            else
                            {
                                bLongPath = true;
                                lngLongPathID = oleReader.GetInt32(oleReader.GetOrdinal("LongPathID"));
                            }

                            sFileName = oleReader.GetString(oleReader.GetOrdinal("OrigName"));
                            // When File is null, the displayed original name stands in for it.
                            if (oleReader.GetValue(oleReader.GetOrdinal("File")) == System.DBNull.Value)
                            {
                                sFile = sFileName;
                            }
                            else
                            {
                                sFile = oleReader.GetString(oleReader.GetOrdinal("File"));
                            }

                            sExt = oleReader.GetString(oleReader.GetOrdinal("Extension"));
                            lngSetID = oleReader.GetInt32(oleReader.GetOrdinal("SetNameID"));
                            dtStamp = oleReader.GetDateTime(oleReader.GetOrdinal("DateStamp"));
                            // The Attributes column is stored in encoded form and is passed
                            // through the control's DecryptString before use.
                            sAttrib = RBrestoreUI.DecryptString(oleReader.GetString(oleReader.GetOrdinal("Attributes")));

                            if (oleReader.GetValue(oleReader.GetOrdinal("StoreMethod")) == System.DBNull.Value)
                            {
                                iStoreMethod = 0;
                            }
                            else
                            {
                                iStoreMethod = oleReader.GetInt32(oleReader.GetOrdinal("StoreMethod"));
                            }

                            // StoreMethod 0 (also used when the column is null) means the stored
                            // object is Filename plus the extension. For example, Filename "a1b2"
                            // with Extension "doc" gives "a1b2.doc". Any other method uses the
                            // StoreName column.
                            if (iStoreMethod == 0)
                            {
                                sStoreName = oleReader.GetString(oleReader.GetOrdinal("Filename")) + "." + sExt;
                            }
                            else
                            {
                                sStoreName = oleReader.GetString(oleReader.GetOrdinal("StoreName"));
                            }

                            if (oleReader.GetValue(oleReader.GetOrdinal("EncryptMethod")) == System.DBNull.Value)
                            {
                                iEncryptMethod = 0;
                            }
                            else
                            {
                                iEncryptMethod = oleReader.GetInt32(oleReader.GetOrdinal("EncryptMethod"));
                            }

                            if (oleReader.GetValue(oleReader.GetOrdinal("SubFolder")) == System.DBNull.Value)
                            {
                                sSubFolder = "";
                            }
                            else
                            {
                                sSubFolder = oleReader.GetString(oleReader.GetOrdinal("SubFolder"));
                            }

                            if (oleReader.GetValue(oleReader.GetOrdinal("OrigSize")) == System.DBNull.Value)
                            {
                                dOrigSize = 0;
                            }
                            else
                            {
                                dOrigSize = oleReader.GetDouble(oleReader.GetOrdinal("OrigSize"));
                            }

                            if (oleReader.GetValue(oleReader.GetOrdinal("PrepSize")) == System.DBNull.Value)
                            {
                                dPrepSize = 0;
                            }
                            else
                            {
                                dPrepSize = oleReader.GetDouble(oleReader.GetOrdinal("PrepSize"));
                            }

                            if (oleReader.GetValue(oleReader.GetOrdinal("Patch")) == System.DBNull.Value)
                            {
                                iPatchType = 0;
                            }
                            else
                            {
                                iPatchType = oleReader.GetInt32(oleReader.GetOrdinal("Patch"));
                            }

                            if (oleReader.GetValue(oleReader.GetOrdinal("Plugin")) == System.DBNull.Value)
                            {
                                sPlugIn = "";
                            }
                            else
                            {
                                sPlugIn = oleReader.GetString(oleReader.GetOrdinal("Plugin"));
                            }

                            if (oleReader.GetValue(oleReader.GetOrdinal("FullPFolder")) == System.DBNull.Value)
                            {
                                sFullPFolder = "";
                            }
                            else
                            {
                                sFullPFolder = oleReader.GetString(oleReader.GetOrdinal("FullPFolder"));
                            }

                            if (oleReader.GetValue(oleReader.GetOrdinal("PatchName")) == System.DBNull.Value)
                            {
                                pPatchName = null;

                            }
                            else
                            {
                                pPatchName = oleReader.GetString(oleReader.GetOrdinal("PatchName"));
                                // A stored patch name is made absolute by prefixing the patch
                                // reference folder from getPatchRefPath. bPatchExists then records
                                // whether that file is on disk.
                                if (pPatchName != null || pPatchName != "" || pPatchName != " ")
                                {
                                    pPatchName = (RBrestoreUI.AppendBS(getPatchRefPath())) + pPatchName;
                                }
                            }
                            bPatchExists = false;
                            if (pPatchName != null && File.Exists(pPatchName))
                            {
                                bPatchExists = true;
                            }

                            cRestTemp = new cRestore(lngID, sFileName, sExt, sSubFolder, lngSetID, dtStamp, sAttrib, sFileName, iStoreMethod, sStoreName, iEncryptMethod, sPlugIn, sFile, dOrigSize, dPrepSize, iPatchType, "", false, "");
                            // The long-path flag and ID, the FullPFolder value and the patch
                            // details are not constructor arguments, so they are set on the new
                            // cRestore before it is queued.
                            cRestTemp.bPathID = bLongPath;
                            cRestTemp.LongPathID = lngLongPathID;
                            cRestTemp.FullPFolder = sFullPFolder;
                            cRestTemp.PatchName = pPatchName;
                            cRestTemp.bPatchExists = bPatchExists;
                             
                            RBrestoreUI.AddItemToRestore(cRestTemp);
                        }
                        oleReader.Close();
                    }
                }
                oleDB.Close();
            }
            catch (Exception e)
            {
                Manager.WriteLog("Error in AddMarkedFilestoRestore, Error: " + e.Message, 0);
            }
        }

        /// <summary>
        /// PathID and LongPath pairs from the LongPaths table. GetLongPaths reloads it before each
        /// search and RBrestoreUI_SearchStarted scans it per row. It is static, so every form
        /// instance shares it.
        /// </summary>
        private static DataTable dsLongPaths = new DataTable();

        /// <summary>
        /// Loads the entire LongPaths table into dsLongPaths on its own connection, which is
        /// disposed in finally. It uses the cached _ConnString when one exists. Otherwise it builds
        /// a Jet string from the registry ClientDB path or the fixed default. Errors are rethrown
        /// to the caller.
        /// </summary>
        private void GetLongPaths()
        {
            string strDBPath = null, strConnString = _ConnString;
            RegistryKey RegKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
            RegistryKey RegQTINC = RegKey.OpenSubKey(@"Software\FennoVik, Inc.\Remote Backup\Settings");

            try
            {
                string strClientDBPath = RegQTINC.GetValue("ClientDB").ToString();
                strDBPath = Path.Combine(strClientDBPath, "backup.mdb");
            }
            catch (Exception E)
            {
            }

            if (strConnString == null)
            {
                if (strDBPath == null)
                {
                    strDBPath = @"C:\Program Files\Remote Backup\backup.mdb";
                }
                strConnString = @"Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + strDBPath;
            }
            OleDbConnection aCn = new OleDbConnection(strConnString);
            System.Data.OleDb.OleDbDataAdapter adap = new System.Data.OleDb.OleDbDataAdapter();
            OleDbCommand oleCom = new OleDbCommand();
            string strQuery = "";

            try
            {
                // The table is replaced before the query, so a failed load leaves an empty table
                // rather than the previous search's rows.
                dsLongPaths = new DataTable();

                aCn.Open();
                strQuery = "Select [PathID], [LongPath] from [LongPaths]";

                oleCom = new OleDbCommand(strQuery, aCn);
                adap.SelectCommand = oleCom;
                adap.Fill(dsLongPaths);
            }
            catch (Exception E)
            {
                throw E;
            }
            finally
            {
                aCn.Dispose();
                aCn = null;
            }
        }

        /// <summary>
        /// Runs a search requested by the control. It shows a loading status, resolves the set name
        /// to an ID (0 for all sets), loads long paths, and calls RestoreQuery. Each row becomes a
        /// cRestore with a group name and display label; it is added to the control and the count
        /// is updated. Finally it posts a summary status, signals completion and closes the
        /// connection.
        /// </summary>
        private void RBrestoreUI_SearchStarted(object sender, Delete.UIControls.SelectInfoEventArgs e)
        {
            OleDbDataReader MyReader;
            bool bAll = false;
            long lngSetID = 0;
            string sPlugIn = "";
            string sSetName = "", sOrigName = "";
            string sVMGroup = "";
            long lngCount = 0;

            DateTime dtDateStamp;
            cRestore cRestTemp;
            string sFileName = null;
            long lngID, lngFileSetID;
            DateTime dtStamp;
            string sExt, sAttrib, sFile = null;
            bool bLongPath = false;
            long lngLongPathID = 0;
            int iEncryptMethod;

            int iStoreMethod;
            string sStoreName;
            double dPrepSize, dOrigSize;
            long iPatchType;

            string pPatchName = null;
            string strTemp = null;
            bool bPatchExists = false;

            string sSubFolder = null;
            string sFullPFolder=null;
            string strDepFolder = null;

            // The culture lookup is repeated so the status texts follow the current language file.
            if (gCulture != null && gCulture != "English US")
            {
                langfile = GetLangFilePath(gCulture);
                if (langfile != null && File.Exists(langfile))
                {
                    bLoadCustom = true;
                }
                else
                {
                    bLoadCustom = false;
                }
            }

            if (bLoadCustom == true)
            {
                sMsg1 = GetIniFileString(langfile, "restore", "MsgLoading", "Loading Please Wait ...");
            }
            else
            {
                sMsg1 = "Loading Please Wait ...";
            }

            RBrestoreUI.AddStatus(sMsg1);

            RBrestoreUI.setTempPathParams(getRefPath(), "");

            // The connection may have been closed by an earlier search or restore, so it is
            // reopened here before the set lookup and the query.
            if (oleDB.State != System.Data.ConnectionState.Open)
            {
                InitiateConnection();
            }

            // An empty set name means all sets. A name with no SetNames row also yields ID 0,
            // which RestoreQuery treats the same way.
            if (e.BackupSet != "")
            {
                lngSetID = getBackupSetID(e.BackupSet);
            }
            else
            {
                bAll = true;
            }

            GetLongPaths();

            string strPrevVMParent = "";
            bool bIsNewVM = true;

            ArrayList vmListVmxNames = new ArrayList();


            MyReader = RestoreQuery(lngSetID, e.Latest, e.SearchString, e.DateFrom, e.DateTo, bAll, e.AllDate, e.SearchDate, e.BackupLocation);

            if (MyReader != null)
            {
                while (MyReader.Read())
                {
                    lngID = MyReader.GetInt32(MyReader.GetOrdinal("ID"));

                        if (MyReader.GetValue(MyReader.GetOrdinal("LongPathID")) == System.DBNull.Value)
                        {
                            bLongPath = false;
                        }
                        else
                        {
                            bLongPath = true;
                            lngLongPathID = MyReader.GetInt32(MyReader.GetOrdinal("LongPathID"));
                        }
                        // For long paths, the full name is taken from dsLongPaths by a linear scan
                        // in which the last matching row wins. With no cached long paths, the
                        // query's OrigName is used instead.
                        if (!bLongPath)
                        {
                            sFileName = MyReader.GetString(MyReader.GetOrdinal("OrigName"));
                        }
                        else
                        {
                            if (dsLongPaths != null && dsLongPaths.Rows.Count > 0)
                            {
                                for (int i = 0; i < dsLongPaths.Rows.Count; i++)
                                {
                                    if (lngLongPathID == Convert.ToInt32(dsLongPaths.Rows[i].ItemArray[0]))
                                    {
                                        sFileName = dsLongPaths.Rows[i].ItemArray[1].ToString();
                                    }
                                }
                            }
                            else
                            {
                                sFileName = MyReader.GetString(MyReader.GetOrdinal("OrigName"));
                            }
                        }

                        // An empty resolved name falls back to OrigName from the query.
                        if (sFileName == string.Empty)
                        {
                            sFileName = MyReader.GetString(MyReader.GetOrdinal("OrigName"));
                        }

                        if (MyReader.GetValue(MyReader.GetOrdinal("File")) == System.DBNull.Value)
                        {
                            sFile = sFileName;
                        }
                        else
                        {
                            sFile = MyReader.GetString(MyReader.GetOrdinal("File"));
                        }

                        sExt = MyReader.GetString(MyReader.GetOrdinal("Extension"));
                        lngFileSetID = MyReader.GetInt32(MyReader.GetOrdinal("SetNameID"));
                        dtStamp = MyReader.GetDateTime(MyReader.GetOrdinal("DateStamp"));
                        sAttrib = RBrestoreUI.DecryptString(MyReader.GetString(MyReader.GetOrdinal("Attributes")));

                        if (MyReader.GetValue(MyReader.GetOrdinal("StoreMethod")) == System.DBNull.Value)
                        {
                            iStoreMethod = 0;
                        }
                        else
                        {
                            iStoreMethod = MyReader.GetInt32(MyReader.GetOrdinal("StoreMethod"));
                        }

                        if (iStoreMethod == 0)
                        {
                            sStoreName = MyReader.GetString(MyReader.GetOrdinal("Filename")) + "." + sExt;
                        }
                        else
                        {
                            sStoreName = MyReader.GetString(MyReader.GetOrdinal("StoreName"));
                        }

                        if (MyReader.GetValue(MyReader.GetOrdinal("EncryptMethod")) == System.DBNull.Value)
                        {
                            iEncryptMethod = 0;
                        }
                        else
                        {
                            iEncryptMethod = MyReader.GetInt32(MyReader.GetOrdinal("EncryptMethod"));
                        }

                        if (MyReader.GetValue(MyReader.GetOrdinal("SubFolder")) == System.DBNull.Value)
                        {
                            sSubFolder = "";
                        }
                        else
                        {
                            sSubFolder = MyReader.GetString(MyReader.GetOrdinal("SubFolder"));
                        }

                        if (MyReader.GetValue(MyReader.GetOrdinal("OrigSize")) == System.DBNull.Value)
                        {
                            dOrigSize = 0;
                        }
                        else
                        {
                            dOrigSize = MyReader.GetDouble(MyReader.GetOrdinal("OrigSize"));
                        }

                        if (MyReader.GetValue(MyReader.GetOrdinal("PrepSize")) == System.DBNull.Value)
                        {
                            dPrepSize = 0;
                        }
                        else
                        {
                            dPrepSize = MyReader.GetDouble(MyReader.GetOrdinal("PrepSize"));
                        }

                        if (MyReader.GetValue(MyReader.GetOrdinal("Patch")) == System.DBNull.Value)
                        {
                            iPatchType = 0;
                        }
                        else
                        {
                            iPatchType = MyReader.GetInt32(MyReader.GetOrdinal("Patch"));
                        }

                        if (MyReader.GetValue(MyReader.GetOrdinal("Plugin")) == System.DBNull.Value)
                        {
                            sPlugIn = "";
                        }
                        else
                        {
                            sPlugIn = MyReader.GetString(MyReader.GetOrdinal("Plugin"));
                        }

                        if (MyReader.GetValue(MyReader.GetOrdinal("DependentFolder")) == System.DBNull.Value)
                        {
                            strDepFolder = "";
                        }
                        else
                        {
                            strDepFolder = MyReader.GetString(MyReader.GetOrdinal("DependentFolder"));
                        }

                        // "Full" in DependentFolder is normalized to "", which
                        // PopulateRestore(cRestore) treats as having no dependent folder.
                        if (strDepFolder == "Full")
                        {
                            strDepFolder = "";
                        }

                        if (MyReader.GetValue(MyReader.GetOrdinal("FullPFolder")) == System.DBNull.Value)
                        {
                            sFullPFolder = "";
                        }
                        else
                        {
                            sFullPFolder = MyReader.GetString(MyReader.GetOrdinal("FullPFolder"));
                        }

                        if (MyReader.GetValue(MyReader.GetOrdinal("PatchName")) == System.DBNull.Value)
                        {
                            pPatchName = null;
                        }
                        else
                        {
                            strTemp = MyReader.GetString(MyReader.GetOrdinal("PatchName"));

                            if (strTemp != null || strTemp != "" || strTemp != " ")
                            {
                                pPatchName = (RBrestoreUI.AppendBS(getPatchRefPath())) + strTemp;
                            }
                        }
                        bPatchExists = false;
                        if (pPatchName != null && File.Exists(pPatchName))
                        {
                            bPatchExists = true;
                        }

                        // Rows of the VMBackup set are grouped per virtual machine. The first row,
                        // or any row whose Plugin is not the current parent, makes this row's File
                        // the new parent. sPlugIn becomes the parent path with its file name
                        // replaced by this row's name. For example, parent "D:\VM\web.vmx" and row
                        // "web.vmdk" give "D:\VM\web.vmdk" and the group "VMBackup - web".
                        if (MyReader.GetString(MyReader.GetOrdinal("SetName")) == "VMBackup")
                        {
                            if (strPrevVMParent == "")
                            {
                                strPrevVMParent = sFile;
                                sPlugIn = strPrevVMParent.Replace(RBrestoreUI.FileNameOnly(strPrevVMParent), RBrestoreUI.FileNameOnly(sFileName));
                            }
                            else if (sPlugIn == strPrevVMParent)
                            {
                                sPlugIn = strPrevVMParent.Replace(RBrestoreUI.FileNameOnly(strPrevVMParent), RBrestoreUI.FileNameOnly(sFileName));
                            }
                            else
                            {
                                strPrevVMParent = sFile;
                                sPlugIn = strPrevVMParent.Replace(RBrestoreUI.FileNameOnly(strPrevVMParent), RBrestoreUI.FileNameOnly(sFileName));
                            }

                            sVMGroup = "VMBackup - " + RBrestoreUI.FileNameOnly(strPrevVMParent).Replace(".vmx", "");
                            if (pPatchName != null)
                            {
                                pPatchName = pPatchName.Replace("BitBackup", "VMBackup");
                            }
                            // VM rows carry the literal patch name "VMBackup".
                            pPatchName = "VMBackup";

                            // vmListVmxNames holds each rewritten VM path already shown. A repeat
                            // sets bIsNewVM false, and the row is then skipped further down.
                            if (vmListVmxNames.Count > 0)
                            {
                                if (!vmListVmxNames.Contains(sPlugIn))
                                {
                                    vmListVmxNames.Add(sPlugIn);
                                    bIsNewVM = true;
                                }
                                else
                                {
                                    bIsNewVM = false;
                                }
                            }
                            else
                            {
                                vmListVmxNames.Add(sPlugIn);
                                bIsNewVM = true;
                            }
                        }
                        else
                        {
                            // A non-VM row clears the parent, so the next VM row starts a new
                            // group.
                            sVMGroup = "";
                            strPrevVMParent = "";
                        }
                    cRestTemp = new cRestore(lngID, sFileName, sExt, sSubFolder, lngFileSetID, dtStamp, sAttrib, sFileName, iStoreMethod, sStoreName, iEncryptMethod, sPlugIn, sFile, dOrigSize, dPrepSize, iPatchType, "", false, "");

                    cRestTemp.bPathID = bLongPath;
                    cRestTemp.LongPathID = lngLongPathID;
                    cRestTemp.FullPFolder = sFullPFolder;
                    cRestTemp.PatchName = pPatchName;
                    cRestTemp.bPatchExists = bPatchExists;
                    cRestTemp.DependentFolder = strDepFolder;

                    // Display text starts from the stored name and timestamp, then sPlugIn is
                    // re-read from the cRestore for the group choice below.
                    sOrigName = cRestTemp.FileName;
                    dtDateStamp = cRestTemp.DateStamp;
                    sPlugIn = cRestTemp.PlugIn;

                    // Rows with a plugin are grouped under a plugin name. Plain files are grouped
                    // by the first three characters of their path. For example, "C:\Data\a.txt"
                    // goes under "C:\".
                    if (sPlugIn != "")
                    {
                        // Whole-component backups are shown under their plugin name. The label is
                        // rewritten below to "<plugin>\<plugin>", for example "System State\System
                        // State".
                        if (sPlugIn == "System State" || sPlugIn == "Active Directory" || sPlugIn == "Exchange Server(VSS)" || sPlugIn == "Exchange Server-Database Level" || sPlugIn == "Active Directory(VSS)")
                        {
                            sSetName = sPlugIn;
                            sOrigName = sPlugIn;
                        }
                        else if (sPlugIn == "SQL Server")
                        {
                            sSetName = sPlugIn;
                        }
                        else if (sPlugIn == "SharePoint")
                        {
                            sSetName = sPlugIn;
                            // SharePoint entries whose directory's parent folder is "Site
                            // Collections" get a label built from the converted site name. Any
                            // other SharePoint entry is labeled "SharePoint\SharePoint (Full)".
                            string sDirName = Path.GetDirectoryName(sOrigName);
                            string sParentFolder = Manager.GetUpOneFolderLevel(sDirName);
                            if (sParentFolder == "Site Collections")
                            {
                                string sSiteName = Path.GetFileNameWithoutExtension(sOrigName);
                                sOrigName = sSetName + "\\" + Manager.ConvertSPWebsite(sSiteName, true);
                            }
                            else
                            {
                                sOrigName = sSetName + "\\" + sPlugIn + " (Full)";
                            }
                        }
                        else if (sPlugIn == "Exchange Server")
                        {
                            sSetName = "Exchange Server";
                            sOrigName = MyReader.GetString(MyReader.GetOrdinal("File"));
                        }
                        else if (sPlugIn == "Full Image Backup")
                        {
                            sSetName = "Full Image Backup";
                            sOrigName = MyReader.GetString(MyReader.GetOrdinal("File"));
                        }
                        else if (sPlugIn.Length > 15)
                        {
                            if (sPlugIn.Substring(0, 15) == "Exchange Server")
                            {
                                sSetName = "Exchange Server";
                                sOrigName = MyReader.GetString(MyReader.GetOrdinal("File"));
                            }
                            else
                            {
                                sSetName = sPlugIn;
                                sOrigName = sPlugIn;
                            }
                        }
                        else
                        {
                            sSetName = sPlugIn;
                            sOrigName = sPlugIn;
                        }

                        // SQL Server entries are labeled "SQL Server\" followed by the name
                        // reduced through the control's file-name helpers.
                        if (sSetName == "SQL Server")
                        {
                            sOrigName = Path.Combine(sSetName, RBrestoreUI.OnlyFileName(RBrestoreUI.FileNameOnly(sOrigName)));
                        }
                        else if (sPlugIn == "System State" || sPlugIn == "Active Directory" || sPlugIn == "Exchange Server(VSS)" || sPlugIn == "Exchange Server-Database Level" || sPlugIn == "Active Directory(VSS)")
                        {
                            sPlugIn = sSetName;
                            sOrigName = sSetName + "\\" + sPlugIn;
                        }
                    }
                    else
                    {
                        sSetName = sOrigName.Substring(0, 3);
                    }

                    // Exchange Server items are added without a timestamp. Every other label gets
                    // " - " and the DateStamp appended, so different versions of the same file
                    // stay distinct.
                    if (sSetName == "Exchange Server")
                    {
                        RBrestoreUI.DelegateAddItem(sSetName, sOrigName, cRestTemp);
                    }
                    else
                    {
                        sOrigName = sOrigName + " - " + dtDateStamp.ToString();
                        
                        if (MyReader.GetString(MyReader.GetOrdinal("SetName")) == "VMBackup")
                        {
                            // A repeated VM path is not added. The decrement cancels the increment
                            // below, so the count only covers items actually shown.
                            if (bIsNewVM)
                                RBrestoreUI.DelegateAddItem(sVMGroup, sOrigName, cRestTemp);
                            else
                                lngCount = lngCount - 1;
                        }
                        else
                        {
                            RBrestoreUI.DelegateAddItem(sSetName, sOrigName, cRestTemp);
                        }
                    }
                    lngCount++;
                    if (bLoadCustom == true)
                    {
                        sMsg1 = GetIniFileString(langfile, "restore", "MsgLoading", "Loading Please Wait ...");
                    }
                    else
                    {
                        sMsg1 = "Loading Please Wait ...";
                    }

                    // The status shows a running total, for example "Loading Please Wait ...
                    // (25)".
                    RBrestoreUI.AddStatus(sMsg1 + " (" + lngCount + ")");
                }
                MyReader.Close();
            }
            if (bLoadCustom == true)
            {
                if (bSwitchDelete == true)
                {
                    sMsg1 = GetIniFileString(langfile, "delete", "MsMsgRestore", "Select files to delete");
                    sMsg2 = " " + GetIniFileString(langfile, "delete", "Msg7", " Files)");
                }
                else
                {
                    sMsg1 = GetIniFileString(langfile, "restore", "MsMsgRestore", "Select files to restore");
                    sMsg2 = " " + GetIniFileString(langfile, "restore", "Msg7", " Files)");
                }
            }
            else if (bSwitchDelete == true)
            {
                sMsg1 = "Select files to delete";
                sMsg2 = " Files)";
            }
            else
            {
                sMsg1 = "Select files to restore";
                sMsg2 = " Files)";
            }

            // The summary reads, for example, "Select files to delete (12 Files)". The closing
            // parenthesis comes from the Msg7 text.
            RBrestoreUI.AddStatus(sMsg1 + " (" + lngCount + sMsg2);
            RBrestoreUI.SearchFinishedDelegate();
            // The reader was already closed, so closing the connection ends the search. The next
            // handler reopens it.
            oleDB.Close();
        }

        /// <summary>
        /// Handles a check-box change in the control. The Delete column is ensured first, because
        /// the UPDATE below needs it. A check sets [Delete]=-1 for that catalog ID, and an uncheck
        /// clears it through ResetMarkedFile. IDs of 0 or less are ignored. Errors are shown in
        /// message boxes.
        /// </summary>
        private void RBrestoreUI_Checked(object sender, Delete.UIControls.FileIDEventArgs e)
        {
            AddColumnToDB();
            
            OleDbCommand oleCom = new OleDbCommand();
            long lngID = 0;
            try
            {
                lngID = e.FileID;
                if (lngID > 0)
                {
                    if (e.Checked == true)
                    {
                        if (oleDB.State != System.Data.ConnectionState.Open)
                        {
                            InitiateConnection();
                        }
                        oleCom.Connection = oleDB;
                        oleCom.CommandText = "UPDATE [Catalog] Set [Delete]=-1 Where ID=" + lngID;
                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("RBrestoreUI_Checked() : Query - " + oleCom.CommandText, 3);
                        }
                        oleCom.ExecuteNonQuery();
                    }
                    else if (ResetMarkedFile(lngID) == false)
                    {
                        MessageBox.Show("Error in unmarking the file for delete");
                    }
                }
            }
            catch (Exception E1)
            {
                MessageBox.Show("Error in marking the file for delete, Error: " + E1.Message);
            }
        }

        /// <summary>
        /// Supplies transfer settings when a run starts. It reads the LocalTransfer registry flag
        /// and path, and the FTP login, password, server and authentication from the first
        /// Preferences row, decrypting each of them. The port is read as plain text. It adds the
        /// temp and patch reference paths and passes everything to the control's FTPParameters.
        /// With no Preferences row, nothing is passed. The connection is closed afterwards.
        /// </summary>
        private void RBrestoreUI_RestoreStarted(object sender, System.EventArgs e)
        {
            string sFtpUser, sFtpPass, sFtpSvr, sPort, sAuth;
            bool bLocalBackup = false;
            string strLocalBackupDrive = "";

            bLocalBackup = GetLocalBackupPath(ref strLocalBackupDrive, "LocalTransfer");

            if (oleDB.State != System.Data.ConnectionState.Open)
            {
                InitiateConnection();
            }

            
            OleDbCommand oleCom = new OleDbCommand();
            oleCom.Connection = oleDB;
            oleCom.CommandText = "SELECT FTPLogin, FTPPassword, ServerURL, FTPPort, Authentication FROM Preferences";
            OleDbDataReader oleReader = oleCom.ExecuteReader();
            if (oleReader.Read())
            {                            
                sFtpUser = RBrestoreUI.DecryptString(oleReader.GetString(0));
                sFtpPass = RBrestoreUI.DecryptString(oleReader.GetString(1));
                sFtpSvr = RBrestoreUI.DecryptString(oleReader.GetString(2));
                sPort = oleReader.GetString(3);
                sAuth = RBrestoreUI.DecryptString(oleReader.GetString(4));
                string sPatchRefPath = getPatchRefPath();
                string sRefPath = getRefPath();

                RBrestoreUI.FTPParameters(sFtpUser, sFtpPass, sFtpSvr, sPort, sAuth, sRefPath, sPatchRefPath, bLocalBackup,strLocalBackupDrive);
 
            }
  
            oleDB.Close();
        }

        /// <summary>
        /// Clears the flag of each file the control reports as finished, so a completed file is not
        /// offered again on the next load. Errors are ignored.
        /// </summary>
        private void RBrestoreUI_FileRestoreFinished(object sender, Delete.UIControls.FileIDEventArgs e)
        {
            long ID = 0;
            try
            {
                ID = e.FileID;
                if (ID > 0)
                {
                    ResetMarkedFile(ID);
                }
            }
            catch (Exception E) { }
        }

        /// <summary>
        /// At the end of a run, silent mode clears every remaining flag. The connection is closed
        /// and bRestoreFinished is set. Exceptions are swallowed.
        /// </summary>
        private void RBrestoreUI_RestoreFinished(object sender, EventArgs e)
        {
            try
            {
                if (bSilentInterface == true)
                {
                    ResetMarkedFiles();
                }
                oleDB.Close();
                bRestoreFinished = true;
            }
            catch (Exception E)
            {
            }
        }

        /// <summary>
        /// Drops a saved query (Access) or view (SQL Server) by name. Every error, including a
        /// missing object, is swallowed. RestoreQuery relies on this to call it before each CREATE.
        /// </summary>
        private void DeleteQuery(string sQuery)
        {
            try
            {
                OleDbCommand oleCom = new OleDbCommand();
                oleCom.Connection = oleDB;

                if (intDBType == 0) //MS-Access
                {
                    oleCom.CommandText = "DROP PROC " + sQuery;
                }
                else if (intDBType == 1) //MS-Sql
                {
                    oleCom.CommandText = "DROP VIEW " + sQuery;
                }

                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog("DeleteQuery() : Query - " + oleCom.CommandText, 3);
                }

                oleCom.ExecuteNonQuery();
                oleCom = null;
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Looks up the ID of a set name. Quotes are doubled for the literal, so "Set's" becomes
        /// 'Set''s'. If several rows share the name, the last ID read wins. It returns 0 when there
        /// is no match or the query fails.
        /// </summary>
        private int getBackupSetID(string strBackupSet)
        {
            int iID = 0;

            OleDbCommand oleCom = new OleDbCommand();
            oleCom.Connection = oleDB;
            oleCom.CommandText = "Select ID FROM SetNames WHERE Name='" + (strBackupSet == null ? null : strBackupSet.Replace("'", "''")) + "'";

            if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
            {
                Manager.WriteLog("getBackupSetID() : Query - " + oleCom.CommandText, 3);
            }

            try
            {
                OleDbDataReader oleReader = oleCom.ExecuteReader();
                while (oleReader.Read())

                {
                    iID = oleReader.GetInt32(0);
                }
                oleReader.Close();
            }
            catch (Exception e)
            {
            }
            return iID;
        }


        /// <summary>
        /// Patch reference folder: the Preferences PatchRefPath value with "BitBackup" appended. It
        /// is computed on the first call and cached in _sPatchRefPath for the life of the form.
        /// </summary>
        private string getPatchRefPath()
        {
            if (_sPatchRefPath == null)
                _sPatchRefPath = Path.Combine(getBRefPath(), "BitBackup");
            return _sPatchRefPath;
        }

        /// <summary>
        /// Reads PatchRefPath from the first Preferences row. It returns null when the table is
        /// empty and the fixed fallback folder when the query throws. It needs oleDB to be open.
        /// </summary>
        private string getBRefPath()
        {
            string sPatchRefPath = null;

            OleDbCommand oleCom = new OleDbCommand();
            try
            {
                oleCom.Connection = oleDB;
                oleCom.CommandText = "Select PatchRefPath FROM Preferences";

                OleDbDataReader oleReader2 = oleCom.ExecuteReader();
                if (oleReader2.Read())
                {
                    sPatchRefPath = oleReader2.GetString(0);
                }
                oleReader2.Close();
            }
            catch (Exception e)
            {
                sPatchRefPath = @"C:\Temp\Rbackup\BitBackup";
            }

            return sPatchRefPath;
        }
        private string getBackupLoc()
        {
            string sBackupLoc = null;

            OleDbCommand oleCom = new OleDbCommand();
            oleCom.Connection = oleDB;
            oleCom.CommandText = "Select BackupLoc FROM Schedules Where SetNameID = ";
            try
            {
                OleDbDataReader oleReader2 = oleCom.ExecuteReader();

                if (oleReader2.Read())
                {
                    sBackupLoc = oleReader2.GetString(0);
                }
            }
            catch (Exception e)
            {
                sBackupLoc = @"C:\RBS\";
            }

            return sBackupLoc;
        }
        /// <summary>
        /// Reads TempPath from the first Preferences row. It returns null when there is no row and
        /// "C:\Temp\Rbackup" when the query fails. It runs on oleDB, which must be open.
        /// </summary>
        private string getRefPath()
        {
            string sRefPath = null;

            OleDbCommand oleCom = new OleDbCommand();
            try
            {
                oleCom.Connection = oleDB;
                oleCom.CommandText = "Select TempPath FROM Preferences";

                OleDbDataReader oleReader2 = oleCom.ExecuteReader();
                if (oleReader2.Read())
                {
                    sRefPath = oleReader2.GetString(0);
                }
                oleReader2.Close();
            }
            catch (Exception e)
            {
                sRefPath = @"C:\Temp\Rbackup";
            }

            return sRefPath;
        }

        /// <summary>
        /// Reads strKey as a flag, where only "true" in any letter case counts as set, and strKey +
        /// "Path" into strPath. For example, "LocalTransfer" reads LocalTransfer and
        /// LocalTransferPath. If either value is missing, the result is false and strPath is "".
        /// </summary>
        private bool GetLocalBackupPath(ref string strPath, string strKey)
        {
            bool returnValue=false;
            string sValue=null;
            try
            {
                RegistryKey RegKey1 = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
                RegistryKey RegQTINC1 = RegKey1.OpenSubKey(@"Software\FennoVik, Inc.\Remote Backup\Settings");
                try
                {
                    sValue = RegQTINC1.GetValue(strKey).ToString();

                    if (sValue.ToLower() == "true")
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                    }
                    strPath = RegQTINC1.GetValue(strKey + "Path").ToString();

                }
                catch (Exception E)
                {
                    returnValue = false;
                    strPath = "";
                }
            }
            catch (Exception ex)
            {
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the registry value for strKey as text, with "0" when it is empty or missing. It
        /// returns null only if opening the settings key itself fails.
        /// </summary>
        private string GetRestoreOverrideStatus(string strKey)
        {
            string sValue = null;            
            try
            {
                RegistryKey RegKey1 = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
                RegistryKey RegQTINC1 = RegKey1.OpenSubKey(@"Software\FennoVik, Inc.\Remote Backup\Settings");
                try
                {
                    sValue = RegQTINC1.GetValue(strKey).ToString();
                    if (sValue=="")
                    {
                        sValue="0";
                    }                    
                }
                catch (Exception E)
                {
                    sValue = "0";
                }
            }
            catch (Exception ex)
            {
            }
            return sValue;
        }

        /// <summary>
        /// Returns the earliest (bLeast true) or latest DateStamp in BackupAudit. On an empty table
        /// the aggregate returns one NULL row; GetDateTime then throws and the result falls back to
        /// the current time.
        /// </summary>
        private DateTime getBackupDate(bool bLeast)
        {
            DateTime dt = new DateTime();

            OleDbCommand oleCom = new OleDbCommand();
            oleCom.Connection = oleDB;

            if (bLeast)
            {
                oleCom.CommandText = "Select Min(DateStamp) FROM BackupAudit";
            }
            else
            {
                oleCom.CommandText = "Select Max(DateStamp) FROM BackupAudit";
            }

            try
            {
                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog("getBackupDate() : Query - " + oleCom.CommandText, 3);
                }

                OleDbDataReader oleReader2 = oleCom.ExecuteReader();
                while (oleReader2.Read())
                {
                    dt = oleReader2.GetDateTime(0);
                }
                oleReader2.Close();

            }
            catch (Exception e)
            {
                dt = System.DateTime.Now;
            }
            return dt;
        }

        /// <summary>
        /// Tests whether any Catalog row is flagged. A failing query gives false, for example when
        /// the Delete column has not yet been added by AddColumnToDB.
        /// </summary>
        private bool MarkedForRestore()
        {
            bool blResult = false;
            OleDbCommand oleCom = new OleDbCommand();
            oleCom.Connection = oleDB;
            try
            {
                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog("DEVEOPMENT-LOG ENABLED(UI).", 3);
                }

                // Only the existence of a row matters here. HasRows is checked and no row is read.
                if (bSwitchDelete == true)
                {
                    oleCom.CommandText = "SELECT Filename From [Catalog] Where [Delete]=-1";
                }
                else
                {
                    oleCom.CommandText = "SELECT Filename From [Catalog] Where Restore=-1";
                }

                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog("MarkedForRestore() : Query - " + oleCom.CommandText, 3);
                }

                OleDbDataReader oleReader2 = oleCom.ExecuteReader();
                if (oleReader2.HasRows == true)
                {
                    blResult = true;
                }
                oleReader2.Close();
            }
            catch (Exception e)
            {
                blResult = false;
            }
            return blResult;
        }

        /// <summary>
        /// Clears the flag on every marked Catalog row in one UPDATE, reopening the connection if
        /// needed. It returns false if the command failed.
        /// </summary>
        private bool ResetMarkedFiles()
        {
            bool blResult = false;
            OleDbCommand oleCom = new OleDbCommand();
            if (oleDB.State != System.Data.ConnectionState.Open)
            {
                InitiateConnection();
            }
            oleCom.Connection = oleDB;

            try
            {
                oleCom.CommandText = "UPDATE [Catalog] Set [Delete]=0 Where [Delete]=-1";

                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog("ResetMarkedFiles() : Query - " + oleCom.CommandText, 3);
                }

                oleCom.ExecuteNonQuery();
                blResult = true;
            }
            catch (Exception e)
            {
                blResult = false;
            }

            return blResult;
        }

        /// <summary>
        /// Clears the flag for one catalog ID, reopening the connection if needed. It returns false
        /// on failure, which RBrestoreUI_Checked reports to the user.
        /// </summary>
        private bool ResetMarkedFile(long lngFileID)
        {
            bool blResult = false;
            OleDbCommand oleCom = new OleDbCommand();
            if (oleDB.State != System.Data.ConnectionState.Open)
            {
                InitiateConnection();
            }
            oleCom.Connection = oleDB;

            try
            {
                oleCom.CommandText = "UPDATE [Catalog] Set [Delete]=0 Where ID=" + lngFileID;

                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog("ResetMarkedFile() : Query - " + oleCom.CommandText, 3);
                }

                oleCom.ExecuteNonQuery();
                blResult = true;
            }
            catch (Exception e)
            {
                blResult = false;
            }

            return blResult;
        }

        /// <summary>
        /// Returns every name in SetNames in the order the provider returns them. On a query error
        /// it returns whatever was read before the failure, possibly an empty list.
        /// </summary>
        private System.Collections.ArrayList getBackupsets()
        {
            System.Collections.ArrayList alBackupSets = new System.Collections.ArrayList();

            OleDbCommand oleCom = new OleDbCommand();
            oleCom.Connection = oleDB;
            oleCom.CommandText = "Select [NAME] FROM SetNames";
            OleDbDataReader oleReader2;

            try
            {
                oleReader2 = oleCom.ExecuteReader();

                while (oleReader2.Read())
                {
                    alBackupSets.Add(oleReader2.GetValue(0));
                }
                oleReader2.Close();
            }
            catch (Exception e)
            {
            }

            oleReader2 = null;
            oleCom = null;
            return alBackupSets;
        }

        /// <summary>
        /// Turns a set ID string into its name. The default is "ALL" when no row matches or the
        /// query fails. Convert.ToInt32 runs outside the try, so a non-numeric SetID throws to the
        /// caller.
        /// </summary>
        private string getBackupSetName(string SetID)
        {
            OleDbCommand oleCom = new OleDbCommand();
            OleDbDataReader oleReader;
            string BkSetName = "ALL";

            oleCom.Connection = oleDB;
            oleCom.CommandText = "SELECT [NAME] FROM SetNames WHERE [ID] = " + Convert.ToInt32(SetID);

            try
            {
                oleReader = oleCom.ExecuteReader();

                while (oleReader.Read())
                {
                    BkSetName = Convert.ToString(oleReader.GetValue(0));
                }
                oleReader.Close();

            }
            catch (Exception E)
            {
                BkSetName = "ALL";
            }

            oleReader = null;
            oleCom = null;

            return BkSetName;


        }

        /// <summary>
        /// Builds a cRestore from the current row of an open reader, then closes that reader. Patch
        /// lookups run on a separate connection from getConnection. Patch type 1 looks up the row's
        /// own Patch entry. Type 2 finds the newest base (Patch = 1) catalog entry and then that
        /// base's Patch entry. An online Active Directory returns null. Errors produce an empty
        /// cRestore.
        /// </summary>
        private Delete.UIControls.cRestore PopulateRestore(System.Data.OleDb.OleDbDataReader oleReader)
        {
            string strFileName = null;
            string sFileName = null;
            long lngID, lngSetID;
            DateTime dtStamp;
            string sExt, sAttrib, sFile = null; 
            int iEncryptMethod;
            int iStoreMethod;
            string sStoreName, sSubFolder, sPlugIn;
            double dPrepSize, dOrigSize;

            string sBaseFileName = null;
            string sBaseExt = null;
            long lngBaseID = 0;
            long lngSetIDRef = 0;
            DateTime dtBaseStamp = new DateTime();
            string sBaseAttrib = null;
            int iBaseStoreMethod = 0;
            string sBaseStoreName = null;
            int iBaseEncryptMethod = 0;
            string sBaseSubFolder = null;
            double dBaseOrigSize = 0;
            double dBasePrepSize = 0;

            string sPatchNames = null;
            string strPatchName = null;
            string sFullPFolder = null;
            string strLongSubFolder = null;
            string strQuery = null;
            string strHostName;
            string strSQLInstance, strSQLUser, strSQLPass;

            long iPatchType;
            bool bPatchExists = false;
            bool bFileExists;
            long lngLongPathID = 0;
            bool bLongPath = false;
            long lngBasePathID = 0;

            cRestore oRest;

            OleDbCommand oleCom = new OleDbCommand();
            // A second connection is used, so these queries do not collide with the caller's
            // reader on oleDB. If it cannot be opened, the first ExecuteReader below throws into
            // the catch.
            oleCom.Connection = getConnection();

            try
            {
                lngID = oleReader.GetInt32(oleReader.GetOrdinal("ID"));

                if (oleReader.GetValue(oleReader.GetOrdinal("LongPathID")) == System.DBNull.Value)
                {
                    bLongPath = false;
                }
                else
                {
                    bLongPath = true;
                    lngLongPathID = oleReader.GetInt32(oleReader.GetOrdinal("LongPathID"));
                }
                sFileName = oleReader.GetString(oleReader.GetOrdinal("OrigName")); 
                sFile = oleReader.GetString(oleReader.GetOrdinal("File"));

                sExt = oleReader.GetString(oleReader.GetOrdinal("Extension"));
                lngSetID = oleReader.GetInt32(oleReader.GetOrdinal("SetNameID"));
                dtStamp = oleReader.GetDateTime(oleReader.GetOrdinal("DateStamp"));
                sAttrib = RBrestoreUI.DecryptString(oleReader.GetString(oleReader.GetOrdinal("Attributes")));

                if (oleReader.GetValue(oleReader.GetOrdinal("StoreMethod")) == System.DBNull.Value)
                {
                    iStoreMethod = 0;
                }
                else
                {
                    iStoreMethod = oleReader.GetInt32(oleReader.GetOrdinal("StoreMethod"));
                }

                if (iStoreMethod == 0)
                {
                    sStoreName = oleReader.GetString(oleReader.GetOrdinal("Filename")) + "." + sExt;
                }
                else
                {
                    sStoreName = oleReader.GetString(oleReader.GetOrdinal("StoreName"));
                }

                if (oleReader.GetValue(oleReader.GetOrdinal("EncryptMethod")) == System.DBNull.Value)
                {
                    iEncryptMethod = 0;
                }
                else
                {
                    iEncryptMethod = oleReader.GetInt32(oleReader.GetOrdinal("EncryptMethod"));
                }

                if (oleReader.GetValue(oleReader.GetOrdinal("SubFolder")) == System.DBNull.Value)
                {
                    sSubFolder = "";
                }
                else
                {
                    sSubFolder = oleReader.GetString(oleReader.GetOrdinal("SubFolder"));
                }

                if (oleReader.GetValue(oleReader.GetOrdinal("OrigSize")) == System.DBNull.Value)
                {
                    dOrigSize = 0;
                }
                else
                {
                    dOrigSize = oleReader.GetDouble(oleReader.GetOrdinal("OrigSize"));
                }

                if (oleReader.GetValue(oleReader.GetOrdinal("PrepSize")) == System.DBNull.Value)
                {
                    dPrepSize = 0;
                }
                else
                {
                    dPrepSize = oleReader.GetDouble(oleReader.GetOrdinal("PrepSize"));
                }

                if (oleReader.GetValue(oleReader.GetOrdinal("Patch")) == System.DBNull.Value)
                {
                    iPatchType = 0;
                }
                else
                {
                    iPatchType = oleReader.GetInt32(oleReader.GetOrdinal("Patch"));
                }

                if (oleReader.GetValue(oleReader.GetOrdinal("Plugin")) == System.DBNull.Value)
                {
                    sPlugIn = "";
                }
                else
                {
                    sPlugIn = oleReader.GetString(oleReader.GetOrdinal("Plugin"));
                }

                if (oleReader.GetValue(oleReader.GetOrdinal("FullPFolder")) == System.DBNull.Value)
                {
                    sFullPFolder = "";
                }
                else
                {
                    sFullPFolder = oleReader.GetString(oleReader.GetOrdinal("FullPFolder"));
                }
                // All columns have been copied, so the caller's reader is closed before the patch
                // queries run.
                oleReader.Close();

                // Names longer than 255 characters are compared by their first 250 characters. For
                // example, a 300-character name matches a Patch.FileName equal to its first 250
                // characters.
                if (iPatchType == 1)
                {
                    if (sFileName.Length > 255)
                    {
                        strFileName = sFileName.Substring(0, 250);
                    }
                    else
                    {
                        strFileName = sFileName;
                    }
                    oleCom.CommandText = "SELECT * FROM Patch WHERE FileName = '" + strFileName.Replace("'", "''") + "' AND SetNameID = " + lngSetID + " AND PatchStatus = 0";
                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("PopulateRestore() : Query - " + oleCom.CommandText, 3);
                    }
                    OleDbDataReader oleReader2 = oleCom.ExecuteReader();
                    if (oleReader2.HasRows == true)
                    {
                        // bPatchExists ends up reflecting the last Patch row read. A row for a
                        // different CatalogID resets it to false.
                        while (oleReader2.Read())
                        {
                            if (lngID == oleReader2.GetInt32(oleReader2.GetOrdinal("CatalogID")))
                            {
                                strPatchName = RBrestoreUI.AppendBS(getPatchRefPath()) + oleReader2.GetString(oleReader2.GetOrdinal("BasePatchName"));
                                if (File.Exists(strPatchName) == true)
                                {
                                    bPatchExists = true;
                                }
                                else
                                {
                                    bPatchExists = false;
                                }
                            }
                            else
                            {
                                bPatchExists = false;
                            }

                        }
                    }
                    else
                    {
                        bPatchExists = false;
                    }
                    oleReader2.Close();
                }

                bFileExists = false;
                sPatchNames = "";
                // A type 2 row needs its base. With a FullPFolder, the search is by that subfolder
                // pattern. Without one, it is by any earlier ID of the same file in the same set.
                // Both keep only Patch = 1 rows, newest first. A long-path file is matched by
                // LongPathID instead of Filename.
                if (iPatchType == 2)
                {
                    if (sFullPFolder != "")
                    {
                        if (bLongPath == true)
                        {
                            strQuery = "SELECT * FROM Catalog WHERE LongPathID = " + lngLongPathID +
                                " AND SetNameID = " + lngSetID + " AND SubFolder LIKE '" + sFullPFolder.Replace("'", "''") + "' AND Patch = 1 ORDER BY DateStamp DESC";

                        }
                        else
                        {
                            strQuery = "SELECT * FROM Catalog WHERE Filename = '" + sFileName.Replace("'", "''") + @"' AND SetNameID = " + lngSetID + " AND SubFolder LIKE '" +
                                    sFullPFolder.Replace("'", "''") + "' AND Patch = 1 ORDER BY DateStamp DESC";
                        }
                    }
                    else
                    {
                        if (bLongPath == true)
                        {
                            strQuery = "SELECT * FROM Catalog WHERE LongPathID = " + lngLongPathID +
                                " AND SetNameID = " + lngSetID + " AND ID < " + lngID + " AND Patch = 1 ORDER BY DateStamp DESC";
                        }
                        else
                        {
                            strQuery = "SELECT * FROM Catalog WHERE Filename = '" + sFileName.Replace("'", "''") + @"' AND SetNameID = " + lngSetID +
                                " AND ID < " + lngID + " AND Patch = 1 ORDER BY DateStamp DESC";
                        }
                    }

                    oleCom.CommandText = strQuery;
                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("PopulateRestore() : Query - " + oleCom.CommandText, 3);
                    }
                    OleDbDataReader oleReader2 = oleCom.ExecuteReader();

                    if (oleReader2.HasRows != true)
                    {
                        // If nothing matched, the search is retried with FirstSlash applied, which
                        // adds or removes a leading "/". The subfolder spelling with and without
                        // the slash are both tried.
                        if (sFullPFolder != "")
                        {
                            strLongSubFolder = FirstSlash(sFullPFolder);
                            if (bLongPath == true)
                            {
                                strQuery = "SELECT * FROM Catalog WHERE LongPathID = " + lngLongPathID +
                                    " AND SetNameID = " + lngSetID + " AND SubFolder = '" + strLongSubFolder.Replace("'", "''") + "' AND Patch = 1 ORDER BY DateStamp DESC";
                            }
                            else
                            {
                                strQuery = "SELECT * FROM Catalog WHERE Filename = '" + sFileName.Replace("'", "''") + @"' AND SetNameID = " + lngSetID + " AND SubFolder = '" +
                                    strLongSubFolder.Replace("'", "''") + "' AND Patch = 1 ORDER BY DateStamp DESC";
                            }
                        }
                        else
                        {
                            if (bLongPath == true)
                            {
                                strQuery = "SELECT * FROM Catalog WHERE LongPathID = " + lngLongPathID +
                                    " AND SetNameID = " + lngSetID + " AND ID < " + lngID + " AND Patch = 1 ORDER BY DateStamp DESC";
                            }
                            else
                            {
                                strQuery = "SELECT * FROM Catalog WHERE Filename = '" + sFileName.Replace("'", "''") + @"' AND SetNameID = " + lngSetID +
                                    " AND ID < " + lngID + " AND Patch = 1 ORDER BY DateStamp DESC";
                            }
                        }
                        oleReader2.Close();
                        oleCom.CommandText = strQuery;
                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("PopulateRestore() : Query - " + oleCom.CommandText, 3);
                        }
                        oleReader2 = oleCom.ExecuteReader();
                    }
                    if (oleReader2.HasRows == true)
                    {
                        // The first row is the newest base, because of the DESC ordering.
                        if (oleReader2.Read())
                        {
                            lngBaseID = oleReader2.GetInt32(oleReader2.GetOrdinal("ID"));

                            // A base with a null Filename is a long-path entry, so its name comes
                            // from LongPaths.
                            if (oleReader2.GetValue(oleReader2.GetOrdinal("Filename")) == System.DBNull.Value)
                            {
                                lngBasePathID = oleReader2.GetInt32(oleReader2.GetOrdinal("LongpathID"));
                                //Get Filename from Longpaths

                                oleCom.CommandText = "SELECT * FROM LongPaths WHERE PathID = " + lngBasePathID;
                                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                                {
                                    Manager.WriteLog("PopulateRestore() : Query - " + oleCom.CommandText, 3);
                                }
                                OleDbDataReader oleReader3 = oleCom.ExecuteReader();

                                if (oleReader3.Read())
                                {
                                    sBaseFileName = oleReader3.GetString(oleReader3.GetOrdinal("LongPath"));
                                }


                                oleReader3.Close();
                            }
                            else
                            {
                                sBaseFileName = oleReader2.GetString(oleReader2.GetOrdinal("Filename"));
                            }
                            sBaseExt = oleReader2.GetString(oleReader2.GetOrdinal("Extension"));
                            lngSetIDRef = oleReader2.GetInt32(oleReader2.GetOrdinal("SetNameID"));
                            dtBaseStamp = oleReader2.GetDateTime(oleReader2.GetOrdinal("DateStamp"));
                            sBaseAttrib = RBrestoreUI.DecryptString(oleReader2.GetString(oleReader2.GetOrdinal("Attributes")));

                            if (oleReader2.GetValue(oleReader2.GetOrdinal("StoreMethod")) == System.DBNull.Value)
                            {
                                iBaseStoreMethod = 0;
                            }
                            else
                            {
                                iBaseStoreMethod = oleReader2.GetInt32(oleReader2.GetOrdinal("StoreMethod"));
                            }

                            if (iBaseStoreMethod == 0)
                            {
                                sBaseStoreName = oleReader2.GetString(oleReader2.GetOrdinal("Filename")) + "." + sBaseExt;
                            }
                            else
                            {
                                sBaseStoreName = oleReader2.GetString(oleReader2.GetOrdinal("StoreName"));
                            }

                            if (oleReader2.GetValue(oleReader2.GetOrdinal("EncryptMethod")) == System.DBNull.Value)
                            {
                                iBaseEncryptMethod = 0;
                            }
                            else
                            {
                                iBaseEncryptMethod = oleReader2.GetInt32(oleReader2.GetOrdinal("EncryptMethod"));
                            }

                            if (oleReader2.GetValue(oleReader2.GetOrdinal("SubFolder")) == System.DBNull.Value)
                            {
                                sBaseSubFolder = "";
                            }
                            else
                            {
                                sBaseSubFolder = oleReader2.GetString(oleReader2.GetOrdinal("SubFolder"));
                            }

                            if (oleReader2.GetValue(oleReader2.GetOrdinal("OrigSize")) == System.DBNull.Value)
                            {
                                dBaseOrigSize = 0;
                            }
                            else
                            {
                                dBaseOrigSize = oleReader2.GetDouble(oleReader2.GetOrdinal("OrigSize"));
                            }

                            if (oleReader2.GetValue(oleReader2.GetOrdinal("PrepSize")) == System.DBNull.Value)
                            {
                                dBasePrepSize = 0;
                            }
                            else
                            {
                                dBasePrepSize = oleReader2.GetDouble(oleReader2.GetOrdinal("PrepSize"));
                            }

                            // The base name is cut to 250 characters with the same rule before its
                            // Patch lookup.
                            if (sBaseFileName.Length > 255)
                            {
                                strFileName = sBaseFileName.Substring(0, 250);
                            }
                            else
                            {
                                strFileName = sBaseFileName;
                            }

                            oleCom.CommandText = "SELECT * FROM Patch WHERE FileName = '" + strFileName.Replace("'", "''") + "' AND SetNameID = " + lngSetID + " AND PatchStatus = 0";
                            if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                            {
                                Manager.WriteLog("PopulateRestore() : Query - " + oleCom.CommandText, 3);
                            }
                            OleDbDataReader oleReader4 = oleCom.ExecuteReader();
                            if (oleReader4.HasRows == true)
                            {
                                while (oleReader4.Read())
                                {
                                    // As above, the flag reflects the last Patch row read for the
                                    // base name.
                                    if (lngBaseID == oleReader4.GetInt32(oleReader4.GetOrdinal("CatalogID")))
                                    {
                                        strPatchName = RBrestoreUI.AppendBS(getPatchRefPath()) + oleReader4.GetString(oleReader4.GetOrdinal("BasePatchName"));
                                        if (File.Exists(strPatchName) == true)
                                        {
                                            bPatchExists = true;
                                        }
                                        else
                                        {
                                            bPatchExists = false;
                                        }
                                    }
                                    else
                                    {
                                        bPatchExists = false;
                                    }
                                }
                            }
                            else
                            {
                                bPatchExists = false;
                            }
                            oleReader4.Close();
                        }
                    }
                    else
                    {
                        //Select filename from Patch!
                        if (sFileName.Length > 255)
                        {
                            strFileName = sFileName.Substring(0, 250);
                        }
                        else
                        {
                            strFileName = sFileName;
                        }

                        oleCom.CommandText = "SELECT * FROM Patch WHERE FileName = '" + strFileName.Replace("'", "''") + "' AND SetNameID = " + lngSetID + " AND PatchStatus = 0";
                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("PopulateRestore() : Query - " + oleCom.CommandText, 3);
                        }
                        OleDbDataReader oleReader4 = oleCom.ExecuteReader();
                        if (oleReader4.HasRows == true)
                        {
                            if (oleReader4.Read())
                            {
                                strPatchName = RBrestoreUI.AppendBS(getPatchRefPath()) + oleReader4.GetString(oleReader4.GetOrdinal("BasePatchName"));
                                if (File.Exists(strPatchName) == true)
                                {
                                    bPatchExists = true;
                                }
                                else
                                {
                                    bPatchExists = false;
                                }
                            }
                            else
                            {
                                bPatchExists = false;
                            }
                        }
                        else
                        {
                            bPatchExists = false;
                        }
                        oleReader4.Close();
                    }

                    oleReader2.Close();
                }

                // For Active Directory items this checks the local machine. If the directory is
                // online, the user is told to use repair mode and the method returns null instead
                // of a cRestore.
                if (sPlugIn == "Active Directory")
                {
                    strHostName = Environment.MachineName;

                    if (RBrestoreUI.hasActDir(strHostName))
                    {
                        MessageBox.Show("Active Directory is Online, please restart the System in Safe Mode: Directory Services Repair Mode to restore Active Directory");
                        return null;
                    }
                }
                else if (sPlugIn == "SQL Server")
                {
                    oleCom.CommandText = "SELECT * FROM SetNames WHERE ID = " + lngSetID;
                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("PopulateRestore() : Query - " + oleCom.CommandText, 3);
                    }
                    OleDbDataReader oleReader5 = oleCom.ExecuteReader();
                    if (oleReader5.HasRows == true)
                    {
                        if (oleReader5.Read())
                        {
                            if (oleReader5.GetValue(oleReader5.GetOrdinal("SQLInstance")) != System.DBNull.Value)
                            {
                                strSQLInstance = oleReader5.GetString(oleReader5.GetOrdinal("SQLInstance"));
                            }
                            if (oleReader5.GetValue(oleReader5.GetOrdinal("SQLUser")) != System.DBNull.Value)
                            {
                                strSQLUser = RBrestoreUI.DecryptString(oleReader5.GetString(oleReader5.GetOrdinal("SQLUser")));
                            }
                            if (oleReader5.GetValue(oleReader5.GetOrdinal("SQLPass")) != System.DBNull.Value)
                            {
                                strSQLPass = RBrestoreUI.DecryptString(oleReader5.GetString(oleReader5.GetOrdinal("SQLPass")));
                            }
                        }
                    }
                    oleReader5.Close();
                }

                // sPatchNames is "" and bFileExists false here, while strPatchName carries the
                // last patch path found.
                oRest = new cRestore(lngID, sFileName, sExt, sSubFolder, lngSetID, dtStamp, sAttrib, sFileName, iStoreMethod, sStoreName, iEncryptMethod, sPlugIn, sFile, dOrigSize, dPrepSize, iPatchType, sPatchNames, bFileExists, strPatchName);

                // A type 2 cRestore gets the base entry's details and whether the base's patch
                // file exists. A type 1 cRestore only gets the existence flag.
                if (iPatchType == 2)
                {
                    oRest.AddBaseInfo(lngBaseID, sBaseFileName, sBaseExt, sBaseSubFolder, lngSetIDRef, dtBaseStamp, sBaseAttrib, sBaseFileName, iBaseStoreMethod, sBaseStoreName, iBaseEncryptMethod, dBaseOrigSize, dBasePrepSize, bPatchExists);
                }
                else if (iPatchType == 1)
                {
                    oRest.bBaseExists = bPatchExists;
                }
            }
            catch (Exception e)
            {
                // On any error the user sees a message and receives an empty cRestore.
                MessageBox.Show("Error in retriving file information from the catalog, Error Information: " + e.Message);
                oRest = new cRestore();
            }

            return oRest;
        }



        /// <summary>
        /// Enriches a cRestore from the control with data from FullCatalog, using the shared oleDB.
        /// The file fields are copied out. Patch type 1 gets its Patch file existence. Type 2 gets
        /// the newest base (Patch = 1) entry. A dependent-folder volume gets the newest entry in
        /// its dependent folder. SQL Server items get their instance and decrypted credentials.
        /// HasFullInformation is 1 on success and 2 on failure.
        /// </summary>
        private Delete.UIControls.cRestore PopulateRestore(Delete.UIControls.cRestore cRestCopy)
        {
            string strFileName = null;
            string sFileName;
            long lngID, lngSetID;
            DateTime dtStamp;
            string sExt, sAttrib, sFile;
            int iEncryptMethod;
            int iStoreMethod;
            string sStoreName, sSubFolder=null, sPlugIn = null;
            double dPrepSize, dOrigSize;

            string sBaseFileName = null;
            string sBaseExt = null;
            long lngBaseID = 0;
            long lngSetIDRef = 0;
            DateTime dtBaseStamp = new DateTime();
            string sBaseAttrib = null;
            int iBaseStoreMethod = 0;
            string sBaseStoreName = null;
            int iBaseEncryptMethod = 0;
            string sBaseSubFolder = null;
            double dBaseOrigSize = 0;
            double dBasePrepSize = 0;

            string sPatchNames = null;
            string strPatchName = null;
            string sFullPFolder = null;
            string strLongSubFolder = null;
            string strQuery = null;
            string strHostName;

            long iPatchType = 0;
            bool bBaseExists = false;
            bool bPatchExists = false;
            long lngLongPathID = 0;
            bool bLongPath = false;
            long lngBasePathID = 0;

            string strDepFolder = null;
            bool bIsDependentVolume = false;
            long iBasePatchType = 0;
            string strBasePatchName = null;

            cRestore oRest;
            try
            {
                string sSQLInstance = "";
                string sSQLUser = "";
                string sSQLPass = "";

                OleDbCommand oleCom = new OleDbCommand();
                // The connection may have been closed by a finished search, so it is reopened
                // before any lookup.
                if (oleDB.State != System.Data.ConnectionState.Open)
                {
                    InitiateConnection();
                }

                oleCom.Connection = oleDB;
                
                lngID = cRestCopy.RcdID;
                bLongPath = cRestCopy.bPathID;
                lngLongPathID = cRestCopy.LongPathID;
                sFileName = cRestCopy.FileName;
                sFile = cRestCopy.File;
                sExt = cRestCopy.Ext;
                lngSetID = cRestCopy.SNID;
                dtStamp = cRestCopy.DateStamp;
                sAttrib = cRestCopy.Attrib;
                iStoreMethod = cRestCopy.StoreMethod;
                sStoreName = cRestCopy.StoreName;
                iEncryptMethod = cRestCopy.EncryptMethod;
                sSubFolder = cRestCopy.SubFolder;
                dOrigSize = cRestCopy.OrigSize;
                dPrepSize = cRestCopy.PrepSize;
                iPatchType = cRestCopy.PatchType;
                sPlugIn = cRestCopy.PlugIn;
                strDepFolder = cRestCopy.DependentFolder;
                sFullPFolder = cRestCopy.FullPFolder;
                bPatchExists = cRestCopy.bPatchExists;

                // Type 1: bBaseExists reflects the last Patch row read for this name and set. It
                // is true only if that row belongs to this catalog ID and its BasePatchName file
                // exists under the patch folder.
                if (iPatchType == 1)
                {
                    if (sFileName.Length > 255)
                    {
                        strFileName = sFileName.Substring(0, 250);
                    }
                    else
                    {
                        strFileName = sFileName;
                    }

                    oleCom.CommandText = "SELECT * FROM Patch WHERE FileName = '" + strFileName.Replace("'", "''") + "' AND SetNameID = " + lngSetID + " AND PatchStatus = 0";
                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("PopulateRestore1() : Query - " + oleCom.CommandText, 3);
                    }

                    OleDbDataReader oleReader = oleCom.ExecuteReader();
                    if (oleReader.HasRows == true)
                    {
                        while (oleReader.Read())
                        {
                            if (lngID == oleReader.GetInt32(oleReader.GetOrdinal("CatalogID")))
                            {
                                strPatchName = RBrestoreUI.AppendBS(getPatchRefPath()) + oleReader.GetString(oleReader.GetOrdinal("BasePatchName"));
                                if (File.Exists(strPatchName) == true)
                                {
                                    bBaseExists = true;
                                }
                                else
                                {
                                    bBaseExists = false;
                                }
                            }
                            else
                            {
                                bBaseExists = false;
                            }

                        }
                    }
                    else
                    {
                        bBaseExists = false;
                    }
                    oleReader.Close();
                }

                // Type 2: the base search is the same as in the reader overload but runs against
                // FullCatalog: first by FullPFolder pattern or earlier ID, then retried with the
                // FirstSlash spelling.
                if (iPatchType == 2)
                {
                    if (sFullPFolder != "")
                    {
                        if (bLongPath == true)
                        {
                            strQuery = "SELECT * FROM FullCatalog WHERE LongPathID = " + lngLongPathID +
                                " AND SetNameID = " + lngSetID + " AND SubFolder LIKE '" + sFullPFolder.Replace("'", "''") + "' AND Patch = 1 ORDER BY DateStamp DESC";

                        }
                        else
                        {
                            strQuery = "SELECT * FROM FullCatalog WHERE Filename = '" + sFileName.Replace("'", "''") + @"' AND SetNameID = " + lngSetID + " AND SubFolder LIKE '" +
                                    sFullPFolder.Replace("'", "''") + "' AND Patch = 1 ORDER BY DateStamp DESC";
                        }
                    }
                    else
                    {
                        if (bLongPath == true)
                        {
                            strQuery = "SELECT * FROM FullCatalog WHERE LongPathID = " + lngLongPathID +
                                " AND SetNameID = " + lngSetID + " AND ID < " + lngID + " AND Patch = 1 ORDER BY DateStamp DESC";
                        }
                        else
                        {
                            strQuery = "SELECT * FROM FullCatalog WHERE Filename = '" + sFileName.Replace("'", "''") + @"' AND SetNameID = " + lngSetID +
                                " AND ID < " + lngID + " AND Patch = 1 ORDER BY DateStamp DESC";
                        }
                    }

                    oleCom.CommandText = strQuery;
                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("PopulateRestore1() : Query - " + oleCom.CommandText, 3);
                    }
                    OleDbDataReader oleReader1 = oleCom.ExecuteReader();

                    if (oleReader1.HasRows != true)
                    {
                        if (sFullPFolder != "")
                        {
                            strLongSubFolder = FirstSlash(sFullPFolder);
                            if (bLongPath == true)
                            {
                                strQuery = "SELECT * FROM FullCatalog WHERE LongPathID = " + lngLongPathID +
                                    " AND SetNameID = " + lngSetID + " AND SubFolder = '" + strLongSubFolder.Replace("'","''") + "' AND Patch = 1 ORDER BY DateStamp DESC";
                            }
                            else
                            {
                                strQuery = "SELECT * FROM FullCatalog WHERE Filename = '" + sFileName.Replace("'", "''") + @"' AND SetNameID = " + lngSetID + " AND SubFolder = '" +
                                    strLongSubFolder.Replace("'", "''") + "' AND Patch = 1 ORDER BY DateStamp DESC";
                            }
                        }
                        else
                        {
                            if (bLongPath == true)
                            {
                                strQuery = "SELECT * FROM FullCatalog WHERE LongPathID = " + lngLongPathID +
                                    " AND SetNameID = " + lngSetID + " AND ID < " + lngID + " AND Patch = 1 ORDER BY DateStamp DESC";
                            }
                            else
                            {
                                strQuery = "SELECT * FROM FullCatalog WHERE Filename = '" + sFileName.Replace("'", "''") + @"' AND SetNameID = " + lngSetID + " AND ID < " + lngID + " AND Patch = 1 ORDER BY DateStamp DESC";
                            }
                        }
                        oleReader1.Close();
                        oleCom.CommandText = strQuery;
                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("PopulateRestore1() : Query - " + oleCom.CommandText, 3);
                        }
                        oleReader1 = oleCom.ExecuteReader();
                    }
                    if (oleReader1.HasRows == true)
                    {
                        if (oleReader1.Read())
                        {
                            // lngBasePathID is reset, so a LongPaths lookup happens only when this
                            // base row has a null Filename.
                            lngBasePathID = 0;
                            lngBaseID = oleReader1.GetInt32(oleReader1.GetOrdinal("ID"));

                            if (oleReader1.GetValue(oleReader1.GetOrdinal("Filename")) == System.DBNull.Value)
                            {
                                lngBasePathID = oleReader1.GetInt32(oleReader1.GetOrdinal("LongpathID"));
                            }
                            else
                            {
                                sBaseFileName = oleReader1.GetString(oleReader1.GetOrdinal("Filename"));
                            }

                            sBaseExt = oleReader1.GetString(oleReader1.GetOrdinal("Extension"));
                            lngSetIDRef = oleReader1.GetInt32(oleReader1.GetOrdinal("SetNameID"));
                            dtBaseStamp = oleReader1.GetDateTime(oleReader1.GetOrdinal("DateStamp"));

                            sBaseAttrib = RBrestoreUI.DecryptString(oleReader1.GetString(oleReader1.GetOrdinal("Attributes")));

                            if (oleReader1.GetValue(oleReader1.GetOrdinal("StoreMethod")) == System.DBNull.Value)
                            {
                                iBaseStoreMethod = 0;
                            }
                            else
                            {
                                iBaseStoreMethod = oleReader1.GetInt32(oleReader1.GetOrdinal("StoreMethod"));
                            }

                            if (iBaseStoreMethod == 0)
                            {
                                sBaseStoreName = oleReader1.GetString(oleReader1.GetOrdinal("Filename")) + "." + sBaseExt;
                            }
                            else
                            {
                                sBaseStoreName = oleReader1.GetString(oleReader1.GetOrdinal("StoreName"));
                            }

                            if (oleReader1.GetValue(oleReader1.GetOrdinal("EncryptMethod")) == System.DBNull.Value)
                            {
                                iBaseEncryptMethod = 0;
                            }
                            else
                            {
                                iBaseEncryptMethod = oleReader1.GetInt32(oleReader1.GetOrdinal("EncryptMethod"));
                            }

                            if (oleReader1.GetValue(oleReader1.GetOrdinal("SubFolder")) == System.DBNull.Value)
                            {
                                sBaseSubFolder = "";
                            }
                            else
                            {
                                sBaseSubFolder = oleReader1.GetString(oleReader1.GetOrdinal("SubFolder"));
                            }

                            if (oleReader1.GetValue(oleReader1.GetOrdinal("OrigSize")) == System.DBNull.Value)
                            {
                                dBaseOrigSize = 0;
                            }
                            else
                            {
                                dBaseOrigSize = oleReader1.GetDouble(oleReader1.GetOrdinal("OrigSize"));
                            }

                            if (oleReader1.GetValue(oleReader1.GetOrdinal("PrepSize")) == System.DBNull.Value)
                            {
                                dBasePrepSize = 0;
                            }
                            else
                            {
                                dBasePrepSize = oleReader1.GetDouble(oleReader1.GetOrdinal("PrepSize"));
                            }

                            // The base reader is closed before oleCom is reused for the LongPaths
                            // and Patch lookups on the same connection.
                            oleReader1.Close();

                            if (lngBasePathID > 0)
                            {
                                oleCom.CommandText = "SELECT * FROM LongPaths WHERE PathID = " + lngBasePathID;
                                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                                {
                                    Manager.WriteLog("PopulateRestore1() : Query - " + oleCom.CommandText, 3);
                                }
                                OleDbDataReader oleReader3 = oleCom.ExecuteReader();
                                if (oleReader3.Read())
                                {
                                    sBaseFileName = oleReader3.GetString(oleReader3.GetOrdinal("LongPath"));
                                }
                                oleReader3.Close();
                            }
                            // The base name, from Filename or LongPaths, is cut to 250 characters
                            // when longer than 255, matching the Patch table comparisons
                            // elsewhere.
                            if (sBaseFileName.Length > 255)
                            {
                                strFileName = sBaseFileName.Substring(0, 250);
                            }
                            else
                            {
                                strFileName = sBaseFileName;
                            }

                            oleCom.CommandText = "SELECT * FROM Patch WHERE FileName = '" + strFileName.Replace("'", "''") + "' AND SetNameID = " + lngSetID + " AND PatchStatus = 0";
                            if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                            {
                                Manager.WriteLog("PopulateRestore1() : Query - " + oleCom.CommandText, 3);
                            }
                            OleDbDataReader oleReader2 = oleCom.ExecuteReader();
                            if (oleReader2.HasRows == true)
                            {
                                while (oleReader2.Read())
                                {
                                    // bBaseExists reflects the last Patch row read. A row for
                                    // another CatalogID resets it to false.
                                    if (lngBaseID == oleReader2.GetInt32(oleReader2.GetOrdinal("CatalogID")))
                                    {
                                        strPatchName = RBrestoreUI.AppendBS(getPatchRefPath()) + oleReader2.GetString(oleReader2.GetOrdinal("BasePatchName"));
                                        if (File.Exists(strPatchName) == true)
                                        {
                                            bBaseExists = true;
                                        }
                                        else
                                        {
                                            bBaseExists = false;
                                        }
                                    }
                                    else
                                    {
                                        bBaseExists = false;
                                    }
                                }
                            }
                            else
                            {
                                bBaseExists = false;
                            }
                            oleReader2.Close();
                        }
                        else
                        {
                            oleReader1.Close();
                        }
                    }
                    else
                    {
                        // With no base row, the reader is closed and the file's own name is
                        // checked in Patch using only its first row.
                        oleReader1.Close();
                        //Select filename from Patch!
                        if (sFileName.Length > 255)
                        {
                            strFileName = sFileName.Substring(0, 250);
                        }
                        else
                        {
                            strFileName = sFileName;
                        }

                        oleCom.CommandText = "SELECT * FROM Patch WHERE FileName = '" + strFileName.Replace("'", "''") + "' AND SetNameID = " + lngSetID + " AND PatchStatus = 0";
                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("PopulateRestore1() : Query - " + oleCom.CommandText, 3);
                        }
                        OleDbDataReader oleReader3 = oleCom.ExecuteReader();
                         if (oleReader3.HasRows == true)
                         {
                             if (oleReader3.Read())
                             {
                                 strPatchName = RBrestoreUI.AppendBS(getPatchRefPath()) + oleReader3.GetString(oleReader3.GetOrdinal("BasePatchName"));
                                 if (File.Exists(strPatchName) == true)
                                 {
                                     bBaseExists = true;
                                 }
                                 else
                                 {
                                     bBaseExists = false;
                                 }
                             }
                             else
                             {
                                 bBaseExists = false;
                             }
                         }
                         else
                         {
                             bBaseExists = false;
                         }
                         oleReader3.Close();
                    }
                }
                else if(strDepFolder !="" && strDepFolder != null && strDepFolder != "Full")
                {
                    bIsDependentVolume = true;
                    if (bLongPath == true)
                    {
                        strQuery = "SELECT * FROM FullCatalog WHERE LongPathID = " + lngLongPathID +
                            " AND SetNameID = " + lngSetID + " AND SubFolder LIKE '" + strDepFolder.Replace("'", "''") + "' ORDER BY DateStamp DESC";

                    }
                    else
                    {
                        strQuery = "SELECT * FROM FullCatalog WHERE Filename = '" + sFileName.Replace("'", "''") + @"' AND SetNameID = " + lngSetID + " AND SubFolder LIKE '" +
                                strDepFolder.Replace("'", "''") + "' ORDER BY DateStamp DESC";
                    }
                    oleCom.CommandText = strQuery;
                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("PopulateRestore1() : Query - " + oleCom.CommandText, 3);
                    }

                    OleDbDataReader oleReader = oleCom.ExecuteReader();

                    // When nothing matches, the retry uses FirstSlash of FullPFolder, not of the
                    // dependent folder, compared for exact equality.
                    if (oleReader.HasRows != true)
                    {
                                strLongSubFolder = FirstSlash(sFullPFolder);
                                if (bLongPath == true)
                                {
                                    strQuery = "SELECT * FROM FullCatalog WHERE LongPathID = " + lngLongPathID +
                                        " AND SetNameID = " + lngSetID + " AND SubFolder = '" + strLongSubFolder.Replace("'", "''") + "' ORDER BY DateStamp DESC";
                                }
                                else
                                {
                                    strQuery = "SELECT * FROM FullCatalog WHERE Filename = '" + sFileName.Replace("'", "''") + @"' AND SetNameID = " + lngSetID + " AND SubFolder = '" +
                                        strLongSubFolder.Replace("'", "''") + "' ORDER BY DateStamp DESC";
                                }
                            oleReader.Close();
                            oleCom.CommandText = strQuery;
                            if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                            {
                                Manager.WriteLog("PopulateRestore1() : Query - " + oleCom.CommandText, 3);
                            }
                            oleReader = oleCom.ExecuteReader();
                    }

                    // Without a row, the base fields keep their initial null and zero values, and
                    // AddBaseInfo below receives those.
                    if (oleReader.Read())
                    {
                        lngBasePathID = 0;
                        lngBaseID = oleReader.GetInt32(oleReader.GetOrdinal("ID"));

                        if (oleReader.GetValue(oleReader.GetOrdinal("Filename")) == System.DBNull.Value)
                        {
                            lngBasePathID = oleReader.GetInt32(oleReader.GetOrdinal("LongpathID"));
                        }
                        else
                        {
                            sBaseFileName = oleReader.GetString(oleReader.GetOrdinal("Filename"));
                        }

                        sBaseExt = oleReader.GetString(oleReader.GetOrdinal("Extension"));
                        lngSetIDRef = oleReader.GetInt32(oleReader.GetOrdinal("SetNameID"));
                        dtBaseStamp = oleReader.GetDateTime(oleReader.GetOrdinal("DateStamp"));

                        sBaseAttrib = RBrestoreUI.DecryptString(oleReader.GetString(oleReader.GetOrdinal("Attributes")));

                        if (oleReader.GetValue(oleReader.GetOrdinal("StoreMethod")) == System.DBNull.Value)
                        {
                            iBaseStoreMethod = 0;
                        }
                        else
                        {
                            iBaseStoreMethod = oleReader.GetInt32(oleReader.GetOrdinal("StoreMethod"));
                        }

                        if (iBaseStoreMethod == 0)
                        {
                            sBaseStoreName = oleReader.GetString(oleReader.GetOrdinal("Filename")) + "." + sBaseExt;
                        }
                        else
                        {
                            sBaseStoreName = oleReader.GetString(oleReader.GetOrdinal("StoreName"));
                        }

                        if (oleReader.GetValue(oleReader.GetOrdinal("EncryptMethod")) == System.DBNull.Value)
                        {
                            iBaseEncryptMethod = 0;
                        }
                        else
                        {
                            iBaseEncryptMethod = oleReader.GetInt32(oleReader.GetOrdinal("EncryptMethod"));
                        }

                        if (oleReader.GetValue(oleReader.GetOrdinal("SubFolder")) == System.DBNull.Value)
                        {
                            sBaseSubFolder = "";
                        }
                        else
                        {
                            sBaseSubFolder = oleReader.GetString(oleReader.GetOrdinal("SubFolder"));
                        }

                        if (oleReader.GetValue(oleReader.GetOrdinal("OrigSize")) == System.DBNull.Value)
                        {
                            dBaseOrigSize = 0;
                        }
                        else
                        {
                            dBaseOrigSize = oleReader.GetDouble(oleReader.GetOrdinal("OrigSize"));
                        }

                        if (oleReader.GetValue(oleReader.GetOrdinal("PrepSize")) == System.DBNull.Value)
                        {
                            dBasePrepSize = 0;
                        }
                        else
                        {
                            dBasePrepSize = oleReader.GetDouble(oleReader.GetOrdinal("PrepSize"));
                        }

                        // The base's own patch type decides whether its Patch entry is looked up
                        // below.
                        if (oleReader.GetValue(oleReader.GetOrdinal("Patch")) == System.DBNull.Value)
                        {
                            iBasePatchType = 0;
                        }
                        else
                        {
                            iBasePatchType = oleReader.GetInt32(oleReader.GetOrdinal("Patch"));
                        }

                        oleReader.Close();

                        if (lngBasePathID > 0)
                        {
                            oleCom.CommandText = "SELECT * FROM LongPaths WHERE PathID = " + lngBasePathID;
                            if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                            {
                                Manager.WriteLog("PopulateRestore1() : Query - " + oleCom.CommandText, 3);
                            }
                            OleDbDataReader oleReader3 = oleCom.ExecuteReader();
                            if (oleReader3.Read())
                            {
                                sBaseFileName = oleReader3.GetString(oleReader3.GetOrdinal("LongPath"));
                            }
                            oleReader3.Close();
                        }
                        if (sBaseFileName.Length > 255)
                        {
                            strFileName = sBaseFileName.Substring(0, 250);
                        }
                        else
                        {
                            strFileName = sBaseFileName;
                        }
                    }

                    // When the base is itself a patch (type 1), the Patch table is searched by the
                    // current file's name. For the row whose CatalogID is the base ID,
                    // strBasePatchName becomes the full path of its BasePatchName.
                    if (iBasePatchType == 1)
                    {
                        if (cRestCopy.FileName.Length > 255)
                        {
                            strFileName = cRestCopy.FileName.Substring(0, 250);
                        }
                        else
                        {
                            strFileName = cRestCopy.FileName;
                        }

                        oleCom.CommandText = "SELECT * FROM Patch WHERE FileName = '" + strFileName.Replace("'", "''") + "' AND SetNameID = " + lngSetID + " AND PatchStatus = 0";
                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("PopulateRestore1() : Query - " + oleCom.CommandText, 3);
                        }
                        oleReader = oleCom.ExecuteReader();
                        if (oleReader.HasRows == true)
                        {
                            while (oleReader.Read())
                            {
                                if (lngBaseID == oleReader.GetInt32(oleReader.GetOrdinal("CatalogID")))
                                {
                                    strBasePatchName = RBrestoreUI.AppendBS(getPatchRefPath()) + oleReader.GetString(oleReader.GetOrdinal("BasePatchName"));
                                    File.Exists(strBasePatchName);
                                }
                            }
                        }
                        oleReader.Close();
                    }
                }

                if (sPlugIn == "Active Directory")
                {
                    strHostName = Environment.MachineName;

                    if (RBrestoreUI.hasActDir(strHostName))
                    {
                    }
                }
                else if (sPlugIn == "SQL Server")
                {
                    // SQL Server items get the instance and the decrypted user and password from
                    // their SetNames row. Null columns become "".
                    oleCom.CommandText = "SELECT * FROM SetNames WHERE ID = " + lngSetID;
                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("PopulateRestore1() : Query - " + oleCom.CommandText, 3);
                    }
                    OleDbDataReader oleReader5 = oleCom.ExecuteReader();
                    if (oleReader5.HasRows == true)
                    {
                        if (oleReader5.Read())
                        {
                            if (oleReader5.GetValue(oleReader5.GetOrdinal("SQLInstance")) == System.DBNull.Value)
                            {
                                sSQLInstance = "";
                            }
                            else
                            {
                                sSQLInstance = oleReader5.GetString(oleReader5.GetOrdinal("SQLInstance"));
                            }

                            if (oleReader5.GetValue(oleReader5.GetOrdinal("SQLUser")) == System.DBNull.Value)
                            {
                                sSQLUser = "";
                            }
                            else
                            {
                                sSQLUser = RBrestoreUI.DecryptString(oleReader5.GetString(oleReader5.GetOrdinal("SQLUser")));
                            }

                            if (oleReader5.GetValue(oleReader5.GetOrdinal("SQLPass")) == System.DBNull.Value)
                            {
                                sSQLPass = "";
                            }
                            else
                            {
                                sSQLPass = RBrestoreUI.DecryptString(oleReader5.GetString(oleReader5.GetOrdinal("SQLPass")));
                            }
                        }
                    }
                    oleReader5.Close();
                }

                // The incoming bPatchExists value is passed as the constructor's existence flag.
                // The base existence is tracked separately in bBaseExists.
                oRest = new cRestore(lngID, sFileName, sExt, sSubFolder, lngSetID, dtStamp, sAttrib, sFileName, iStoreMethod, sStoreName, iEncryptMethod, sPlugIn, sFile, dOrigSize, dPrepSize, iPatchType, sPatchNames, bPatchExists, strPatchName);

                oRest.SQLInstance = sSQLInstance;
                oRest.SQLUser = sSQLUser;
                oRest.SQLPass = sSQLPass;
                // Base details are attached for type 2 patches and for dependent volumes. A type 1
                // patch only gets bBaseExists.
                if (iPatchType == 2 || bIsDependentVolume==true)
                {
                    oRest.AddBaseInfo(lngBaseID, sBaseFileName, sBaseExt, sBaseSubFolder, lngSetIDRef, dtBaseStamp, sBaseAttrib, sBaseFileName, iBaseStoreMethod, sBaseStoreName, iBaseEncryptMethod, dBaseOrigSize, dBasePrepSize, bBaseExists);
                }
                else if (iPatchType == 1)
                {
                    oRest.bBaseExists = bBaseExists;
                }

                if (bIsDependentVolume == true)
                {
                    oRest.HasDependentFile = true;
                    oRest.DependentFolder = strDepFolder;
                }
                // 1 tells the control that the enrichment succeeded. The catch sets 2 on an empty
                // cRestore, so a failure is visible too.
                oRest.HasFullInformation = 1;

            }
            catch (Exception E)
            {
                if (bSilentInterface == true)
                {
                    Manager.WriteLog("Error in retrieving file information from the FullCatalog, Error Information: " + E.Message, 0);
                }
                else
                {
                    MessageBox.Show("Error in retrieving file information from the FullCatalog, Error Information: " + E.Message);
                }
                oRest = new cRestore();
                oRest.HasFullInformation = 2;
            }

            return oRest;
        }

        /// <summary>
        /// Adds or removes a leading "/". "/full1" becomes "full1" and "full1" becomes "/full1". ""
        /// is returned unchanged. A null argument passes the empty-string test and then throws on
        /// StartsWith.
        /// </summary>
        public string FirstSlash(string strA)
        {
            string strResult = null;
            if (strA != "")
            {
                if (strA.StartsWith("/"))
                {   
                    strResult = strA.Substring(1);
                }
                else
                {
                    strResult = "/" + strA;
                }
            }
            else
            {
                strResult = strA;
            }
            return strResult;
        }

        /// <summary>
        /// Reads the code for culture name c from the "Culture Info" section of cinfo.ini in the
        /// ClientDB folder. It returns "" when the key is absent or anything fails.
        /// </summary>
        public string GetCultureCode(string c)
        {
            try
            {
                System.IO.FileInfo pathInfo;
                string sCode;
                RegistryKey RegKey1 = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
                RegistryKey RegQTINC1 = RegKey1.OpenSubKey(@"Software\FennoVik, Inc.\Remote Backup\Settings");
                string strClientDBPath = RegQTINC1.GetValue("ClientDB").ToString();
                string strCInfoFile = RBrestoreUI.AppendBS(strClientDBPath) + "cinfo.ini";
                pathInfo = new System.IO.FileInfo(strCInfoFile);
                sCode = GetIniFileString(pathInfo.FullName, "Culture Info", c, "");

                return sCode;
            }
            catch (Exception E)
            {
                return "";
            }
        }

        /// <summary>
        /// A 1024-character string of spaces serves as the buffer the API writes into. The text
        /// before the first '\0' is the value. For example, a stored "Delete Files" comes back as
        /// "Delete Files\0   ..." and splits to "Delete Files". Longer values are cut to what fits,
        /// the default is returned when the key is missing, and any exception gives "".
        /// </summary>
        private static string GetIniFileString(string iniFile, string category, string key, string defaultValue)
        {
            try
            {
                string temp = new string(' ', 1024);
                
                GetPrivateProfileString(category, key, defaultValue, temp, 1024, iniFile);

                return temp.Split(new char[] { '\0' })[0];

            }
            catch (Exception e)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the path of lang.ini inside the Culture\lang folder under ClientDB, joined with
        /// RBrestoreUI.AppendBS. It returns null when the file does not exist and "" when the
        /// registry read fails. Callers check both null and File.Exists, so "" behaves as not
        /// found.
        /// </summary>
        public string GetLangFilePath(string lang)
        {
            string sLangFileName = null;
            try
            {
                RegistryKey RegKey1 = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
                RegistryKey RegQTINC1 = RegKey1.OpenSubKey(@"Software\FennoVik, Inc.\Remote Backup\Settings");
                string sLangFilePath;
                string strClientDBPath = RegQTINC1.GetValue("ClientDB").ToString();
                sLangFilePath = RBrestoreUI.AppendBS(RBrestoreUI.AppendBS(strClientDBPath) + "Culture\\" + lang) + lang + ".ini";
                if (File.Exists(sLangFilePath))
                {
                    sLangFileName = sLangFilePath;
                }
            }
            catch (Exception E)
            {
                return "";
            }
            return sLangFileName;
        }

        /// <summary>
        /// Reads the culture from the registry again, updates langfile and bLoadCustom, and sets
        /// the form title from the language file's delete section. It returns false on any
        /// exception, such as a missing Culture value, and the title is then left unchanged.
        /// </summary>
        public bool LoadCustomizedText()
        {
            try
            {
                RegistryKey RegKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
                RegistryKey RegQTINC = RegKey.OpenSubKey(@"Software\FennoVik, Inc.\Remote Backup\Settings");
                gCulture = RegQTINC.GetValue("Culture").ToString();
                if (gCulture != null && gCulture != "English US")
                {
                    langfile = GetLangFilePath(gCulture);
                    if (langfile != null && File.Exists(langfile))
                    {
                        bLoadCustom = true;
                    }
                    else
                    {
                        bLoadCustom = false;
                    }
                }
                if (bSwitchDelete == true)
                {
                    this.Text = GetIniFileString(langfile, "delete", "Title", "Select Files To Delete");
                }
                else
                {
                    this.Text = GetIniFileString(langfile, "restore", "Title", "Select Files To Restore");
                }
                return true;
            }
            catch (Exception E)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the registry value for strKey is "true" in any letter case. A
        /// missing key or value gives false.
        /// </summary>
        public bool GetSwitchDeleteStatus(string strKey)
        {
            string sValue;
            try
            {
                RegistryKey RegKey1 = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
                RegistryKey RegQTINC1 = RegKey1.OpenSubKey(@"Software\FennoVik, Inc.\Remote Backup\Settings");                
            

                sValue = RegQTINC1.GetValue(strKey).ToString();
                if (sValue.ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }                
            }
            catch (Exception E)
            {
                return false;
            }
        }
        

        /// <summary>
        /// Makes sure Catalog has a Delete column before flags are written. A schema-only read
        /// lists the table's columns without fetching rows. If no column is named exactly "Delete",
        /// the column is added as BIT. It runs before every check update, so the ALTER happens at
        /// most once per database.
        /// </summary>
        private void AddColumnToDB()
        {
            int delCol = 0;
            OleDbCommand oleCom = new OleDbCommand();
            if (oleDB.State != System.Data.ConnectionState.Open)
            {
                InitiateConnection();
            }
            using (OleDbCommand testCmd = new OleDbCommand("select * from [Catalog]", oleDB))
            {
                using (OleDbDataReader testRdr = testCmd.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    DataTable schemaTable = testRdr.GetSchemaTable();

                    foreach (DataRow schemaRow in schemaTable.Rows)
                    {
                        foreach (DataColumn schemaCol in schemaTable.Columns)
                        {
                            // Of each schema row, only the cell under the "ColumnName" column is
                            // compared. The comparison is case-sensitive, so a column spelled
                            // "DELETE" would not be counted.
                            if ((schemaCol.ColumnName == "ColumnName") && (schemaRow[schemaCol].ToString() == "Delete"))
                            {
                                delCol = delCol + 1;
                            }
                        }
                    }

                    if (delCol == 0)
                    {
                        string strSQLComm;
                        strSQLComm = "ALTER TABLE [Catalog] ADD COLUMN [Delete] BIT";
                        if (oleDB.State != System.Data.ConnectionState.Open)
                        {
                            InitiateConnection();
                        }
                        oleCom.Connection = oleDB;
                        oleCom.CommandText = strSQLComm;
                        oleCom.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Form Load reapplies the language file and title, using whatever bSwitchDelete holds at
        /// that moment.
        /// </summary>
        private void rbDeleteControl_Load(object sender, EventArgs e)
        {
            LoadCustomizedText();
        }
        #region Variables
        /// <summary>
        /// The connection shared by nearly every helper. InitiateConnection opens it. A search, a
        /// restore start, a restore finish and the silent loader close it. Handlers that need it
        /// check State and reopen.
        /// </summary>
        private OleDbConnection oleDB;
        /// <summary>
        /// Access database path. It comes from ClientDB plus "backup.mdb" and is used only to build
        /// a Jet connection string.
        /// </summary>
        public string _DBPath;
        /// <summary>
        /// Cached connection string. It is built on the first connect and reused by
        /// InitiateConnection, getConnection and GetLongPaths.
        /// </summary>
        private string _ConnString;
        /// <summary>
        /// _sPatchRefPath caches getPatchRefPath's result after the first call.
        /// </summary>
        private string _sPatchRefPath, _sRefPath;
        /// <summary>
        /// bResumeRestore holds whether flagged files existed when the control loaded.
        /// bSilentInterface selects logging over message boxes and the silent update path.
        /// </summary>
        private bool bResumeRestore, bSilentInterface;

        private bool bRestoreFinished = false;

        /// <summary>
        /// 0 selects Access syntax and saved queries (PROC), and 1 selects SQL Server syntax and
        /// views throughout the query code.
        /// </summary>
        private int intDBType;
        /// <summary>
        /// SQL Server connection settings from the registry, used only when intDBType is 1. An
        /// empty sDBUser switches to integrated security.
        /// </summary>
        private string sDBDatabase;
        private string sDBServer;
        private string sDBUser;
        private string sDBPass;
        #endregion
    }
}
