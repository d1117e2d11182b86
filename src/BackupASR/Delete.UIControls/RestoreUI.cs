/*
 * A user control that lists catalog entries from a search in a checkable tree and deletes the
 * stored copies of the checked ones, either from a local backup folder or from an FTP server. The
 * control does no catalog work itself. SearchStarted hands the filter to a handler, which feeds
 * results back through DelegateAddItem, AddStatus and SearchFinishedDelegate. During a delete,
 * FileInfoRequested asks a handler to supply full details through UpdateFileInformation or
 * UpdateFileDelegate. FTPParameters must have been called before a delete, since DeleteStoredFile
 * reads what it stores. In silent mode the list filled by AddItemToRestore is used instead of the
 * tree.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Delete.UIControls
{
    public class RestoreUI : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Its UTF-8 bytes are hashed with MD5 to form the Triple DES key in DecryptString, so
        /// changing this text leaves every value encrypted earlier unreadable.
        /// </summary>
        private const string sPassPhrase = "FennoVik Remote Backup";

        public event EventHandler Cancelled;
        public event EventHandler RestoreStarted;
        public event EventHandler RestoreFinished;
        /// <summary>
        /// Raised once per file during a delete. A handler must answer synchronously by calling
        /// UpdateFileInformation or UpdateFileDelegate; if it does not, the file is skipped.
        /// </summary>
        public event EventHandler<FileEventArgs> FileInfoRequested;
        /// <summary>
        /// Carries the filter built by SearchFiles. Results come back only through the handler's
        /// calls to DelegateAddItem.
        /// </summary>
        public event EventHandler<SelectInfoEventArgs> SearchStarted;
        /// <summary>
        /// Raised for each file node whose check state changes, with its RcdID and the new state.
        /// </summary>
        public event EventHandler<FileIDEventArgs> Checked;
        /// <summary>
        /// Raised after a stored copy is deleted, with the file's RcdID and false.
        /// </summary>
        public event EventHandler<FileIDEventArgs> FileRestoreFinished;

        /// <summary>
        /// Signatures used with Invoke to move calls from a worker thread onto the UI thread.
        /// </summary>
        private delegate void AddItemHandler(string sGroup, string sDisplay, object oItem);
        private delegate void UpdateFileHandler(cRestore cRest);

        private System.Windows.Forms.Label lblBackupSet;
        private System.Windows.Forms.ComboBox cboBackupSet;
        private System.Windows.Forms.Label lblMask;
        private System.Windows.Forms.TextBox txtMask;
        private System.Windows.Forms.CheckBox chkLatest;
        private System.Windows.Forms.CheckBox chkAllDates;
        private System.Windows.Forms.ComboBox cboDateMode;
        private System.Windows.Forms.DateTimePicker dtpFrom;
        private System.Windows.Forms.DateTimePicker dtpTo;
        private System.Windows.Forms.Label lblLocation;
        private System.Windows.Forms.ComboBox cboLocation;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.TreeView tvFiles;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Set at construction. When true, Restore_Start works on alRestoreItems and ignores the
        /// tree.
        /// </summary>
        private bool bSilent;
        private string sRedirectPath;
        private string sTempPath;
        /// <summary>
        /// Entries queued by AddItemToRestore for a silent delete; nothing in this control removes
        /// them.
        /// </summary>
        private ArrayList alRestoreItems = new ArrayList();
        /// <summary>
        /// Reply slot for FileInfoRequested. DeleteStoredFile clears it, raises the event, then
        /// reads whatever the handler stored here.
        /// </summary>
        private cRestore cFileInfo;

        private string sFtpUser, sFtpPass, sFtpServer, sFtpPort, sAuthentication;
        private string sRefPath, sPatchRefPath;
        /// <summary>
        /// When true, the stored copy is deleted under sLocalBackupPath; otherwise it is deleted
        /// over FTP using the sFtp fields.
        /// </summary>
        private bool bLocalBackup;
        private string sLocalBackupPath;

        public RestoreUI()
        {
            InitializeComponent();
        }

        public RestoreUI(bool bSilent, string strRedirectPath)
        {
            InitializeComponent();
            this.bSilent = bSilent;
            this.sRedirectPath = strRedirectPath;
        }

        private void InitializeComponent()
        {
            this.lblBackupSet = new System.Windows.Forms.Label();
            this.cboBackupSet = new System.Windows.Forms.ComboBox();
            this.lblMask = new System.Windows.Forms.Label();
            this.txtMask = new System.Windows.Forms.TextBox();
            this.chkLatest = new System.Windows.Forms.CheckBox();
            this.chkAllDates = new System.Windows.Forms.CheckBox();
            this.cboDateMode = new System.Windows.Forms.ComboBox();
            this.dtpFrom = new System.Windows.Forms.DateTimePicker();
            this.dtpTo = new System.Windows.Forms.DateTimePicker();
            this.lblLocation = new System.Windows.Forms.Label();
            this.cboLocation = new System.Windows.Forms.ComboBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.tvFiles = new System.Windows.Forms.TreeView();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblBackupSet
            // 
            this.lblBackupSet.Location = new System.Drawing.Point(8, 11);
            this.lblBackupSet.Name = "lblBackupSet";
            this.lblBackupSet.Size = new System.Drawing.Size(75, 16);
            this.lblBackupSet.Text = "Backup Set:";
            // 
            // cboBackupSet
            // 
            this.cboBackupSet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBackupSet.Location = new System.Drawing.Point(85, 8);
            this.cboBackupSet.Name = "cboBackupSet";
            this.cboBackupSet.Size = new System.Drawing.Size(190, 21);
            // 
            // lblMask
            // 
            this.lblMask.Location = new System.Drawing.Point(285, 11);
            this.lblMask.Name = "lblMask";
            this.lblMask.Size = new System.Drawing.Size(40, 16);
            this.lblMask.Text = "Files:";
            // 
            // txtMask
            // 
            this.txtMask.Location = new System.Drawing.Point(325, 8);
            this.txtMask.Name = "txtMask";
            this.txtMask.Size = new System.Drawing.Size(170, 20);
            this.txtMask.Text = "*.*";
            // 
            // chkLatest
            // 
            this.chkLatest.Location = new System.Drawing.Point(505, 8);
            this.chkLatest.Name = "chkLatest";
            this.chkLatest.Size = new System.Drawing.Size(150, 21);
            this.chkLatest.Text = "Latest version only";
            // 
            // chkAllDates
            // 
            this.chkAllDates.Checked = true;
            this.chkAllDates.Location = new System.Drawing.Point(8, 40);
            this.chkAllDates.Name = "chkAllDates";
            this.chkAllDates.Size = new System.Drawing.Size(75, 21);
            this.chkAllDates.Text = "All dates";
            // 
            // cboDateMode
            // 
            this.cboDateMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDateMode.Items.AddRange(new object[] { "After Date", "Before Date", "On Date", "Between Dates" });
            this.cboDateMode.Location = new System.Drawing.Point(85, 40);
            this.cboDateMode.Name = "cboDateMode";
            this.cboDateMode.SelectedIndex = 0;
            this.cboDateMode.Size = new System.Drawing.Size(110, 21);
            // 
            // dtpFrom
            // 
            this.dtpFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpFrom.Location = new System.Drawing.Point(205, 40);
            this.dtpFrom.Name = "dtpFrom";
            this.dtpFrom.Size = new System.Drawing.Size(110, 20);
            // 
            // dtpTo
            // 
            this.dtpTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpTo.Location = new System.Drawing.Point(325, 40);
            this.dtpTo.Name = "dtpTo";
            this.dtpTo.Size = new System.Drawing.Size(110, 20);
            // 
            // lblLocation
            // 
            this.lblLocation.Location = new System.Drawing.Point(445, 43);
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.Size = new System.Drawing.Size(55, 16);
            this.lblLocation.Text = "Location:";
            // 
            // cboLocation
            // 
            this.cboLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLocation.Items.AddRange(new object[] { "All", "Local", "Cloud", "Server" });
            this.cboLocation.Location = new System.Drawing.Point(505, 40);
            this.cboLocation.Name = "cboLocation";
            this.cboLocation.SelectedIndex = 0;
            this.cboLocation.Size = new System.Drawing.Size(80, 21);
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSearch.Location = new System.Drawing.Point(590, 39);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(70, 23);
            this.btnSearch.Text = "Search";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // tvFiles
            // 
            this.tvFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tvFiles.CheckBoxes = true;
            this.tvFiles.Location = new System.Drawing.Point(8, 72);
            this.tvFiles.Name = "tvFiles";
            this.tvFiles.Size = new System.Drawing.Size(652, 360);
            this.tvFiles.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvFiles_AfterCheck);
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblStatus.Location = new System.Drawing.Point(8, 445);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(470, 16);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.Location = new System.Drawing.Point(510, 440);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(70, 23);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(590, 440);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(70, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // RestoreUI
            // 
            this.Controls.Add(this.lblBackupSet);
            this.Controls.Add(this.cboBackupSet);
            this.Controls.Add(this.lblMask);
            this.Controls.Add(this.txtMask);
            this.Controls.Add(this.chkLatest);
            this.Controls.Add(this.chkAllDates);
            this.Controls.Add(this.cboDateMode);
            this.Controls.Add(this.dtpFrom);
            this.Controls.Add(this.dtpTo);
            this.Controls.Add(this.lblLocation);
            this.Controls.Add(this.cboLocation);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.tvFiles);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnCancel);
            this.Name = "RestoreUI";
            this.Size = new System.Drawing.Size(671, 478);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The first set added becomes the selection, because SelectedIndex is -1 until something
        /// is chosen; later additions keep the current choice.
        /// </summary>
        public void AddBackupset(string sName)
        {
            cboBackupSet.Items.Add(sName);
            if (cboBackupSet.SelectedIndex < 0)
            {
                cboBackupSet.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// A name not in the list leaves the selection unchanged.
        /// </summary>
        public void setDefaultBackupSet(string sName)
        {
            int iIndex = cboBackupSet.Items.IndexOf(sName);
            if (iIndex >= 0)
            {
                cboBackupSet.SelectedIndex = iIndex;
            }
        }

        /// <summary>
        /// With bMin true, the lower bound is set and the picker is moved onto it; with false, only
        /// the upper bound changes.
        /// </summary>
        public void FromDate(DateTime dt, bool bMin)
        {
            if (bMin == true)
            {
                dtpFrom.MinDate = dt;
                dtpFrom.Value = dt;
            }
            else
            {
                dtpFrom.MaxDate = dt;
            }
        }

        /// <summary>
        /// Mirror of FromDate, except that the To picker moves onto the upper bound. A fresh range
        /// therefore runs from its earliest to its latest date.
        /// </summary>
        public void ToDate(DateTime dt, bool bMin)
        {
            if (bMin == true)
            {
                dtpTo.MinDate = dt;
            }
            else
            {
                dtpTo.MaxDate = dt;
                dtpTo.Value = dt;
            }
        }

        /// <summary>
        /// Only builds the filter and raises SearchStarted. It clears the tree and disables Search;
        /// the handler is expected to call SearchFinishedDelegate to enable it again.
        /// </summary>
        public void SearchFiles(string sMask, int iBackupSet)
        {
            SelectInfoEventArgs eSelect = new SelectInfoEventArgs();

            cboBackupSet.SelectedIndex = iBackupSet;
            tvFiles.Nodes.Clear();
            btnSearch.Enabled = false;

            // Index 0 of the backup-set list is sent as an empty set name; any other index is sent
            // as the shown name.
            if (iBackupSet == 0)
            {
                eSelect.BackupSet = "";
            }
            else
            {
                eSelect.BackupSet = cboBackupSet.Text;
            }
            eSelect.Latest = chkLatest.Checked;
            eSelect.SearchString = sMask;
            eSelect.DateFrom = dtpFrom.Value;
            eSelect.DateTo = dtpTo.Value;
            eSelect.AllDate = chkAllDates.Checked;
            eSelect.SearchDate = cboDateMode.Text;
            // Index 0 is "All", which leaves BackupLocation unset.
            if (cboLocation.SelectedIndex > 0)
            {
                eSelect.BackupLocation = cboLocation.Text;
            }

            if (SearchStarted != null)
            {
                SearchStarted(this, eSelect);
            }
        }

        /// <summary>
        /// May be called from another thread: off the UI thread it re-enters itself through Invoke
        /// and returns. Files are grouped under a top-level node keyed by the group text, created
        /// on first use. Each file node carries its catalog object in Tag for the delete.
        /// </summary>
        public void DelegateAddItem(string sGroup, string sDisplay, object oItem)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new AddItemHandler(DelegateAddItem), new object[] { sGroup, sDisplay, oItem });
                return;
            }

            TreeNode tnGroup = tvFiles.Nodes[sGroup];
            if (tnGroup == null)
            {
                tnGroup = tvFiles.Nodes.Add(sGroup, sGroup);
            }
            TreeNode tnFile = new TreeNode(sDisplay);
            tnFile.Tag = oItem;
            // New nodes take the shared colRestore.SChecked flag, so a listing can arrive already
            // checked.
            tnFile.Checked = colRestore.SChecked;
            tnGroup.Nodes.Add(tnFile);
        }

        public void AddStatus(string sText)
        {
            lblStatus.Text = sText;
        }

        /// <summary>
        /// Must be called on the UI thread, since it touches the tree and button directly.
        /// </summary>
        public void SearchFinishedDelegate()
        {
            tvFiles.ExpandAll();
            btnSearch.Enabled = true;
        }

        /// <summary>
        /// Stores the connection and location settings that DeleteStoredFile reads; call it before
        /// any delete.
        /// </summary>
        public void FTPParameters(string sUser, string sPass, string sServer, string sPort, string sAuth, string sRefPath, string sPatchRefPath, bool bLocalBackup, string sLocalBackupPath)
        {
            this.sFtpUser = sUser;
            this.sFtpPass = sPass;
            this.sFtpServer = sServer;
            this.sFtpPort = sPort;
            this.sAuthentication = sAuth;
            this.sRefPath = sRefPath;
            this.sPatchRefPath = sPatchRefPath;
            this.bLocalBackup = bLocalBackup;
            this.sLocalBackupPath = sLocalBackupPath;
        }

        public void setTempPathParams(string sTempPath, string sRedirectPath)
        {
            this.sTempPath = sTempPath;
            this.sRedirectPath = sRedirectPath;
        }

        public void AddItemToRestore(cRestore cRest)
        {
            alRestoreItems.Add(cRest);
        }

        public void UpdateFileInformation(cRestore cRest)
        {
            cFileInfo = cRest;
        }

        /// <summary>
        /// Invoke blocks until UpdateFileInformation has run on the UI thread. So cFileInfo is set
        /// before this returns, and before DeleteStoredFile reads it.
        /// </summary>
        public void UpdateFileDelegate(cRestore cRest)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateFileHandler(UpdateFileInformation), new object[] { cRest });
            }
            else
            {
                UpdateFileInformation(cRest);
            }
        }

        /// <summary>
        /// Raises RestoreStarted, deletes each selected file through DeleteStoredFile, then raises
        /// RestoreFinished. A failure on one file leaves it out of the count but does not stop the
        /// rest.
        /// </summary>
        public void Restore_Start()
        {
            ArrayList alNodes = new ArrayList();
            int iDeleted = 0;

            if (RestoreStarted != null)
            {
                RestoreStarted(this, EventArgs.Empty);
            }

            if (bSilent == true)
            {
                // Silent mode deletes the queued entries and sets no status text.
                foreach (cRestore cRest in alRestoreItems)
                {
                    if (DeleteStoredFile(cRest) == true)
                    {
                        iDeleted++;
                    }
                }
            }
            else
            {
                // Checked file nodes are gathered first and removed in a second pass, because
                // removing nodes while enumerating a Nodes collection would change it mid-loop.
                // Only second-level nodes tagged with a cRestore are considered.
                foreach (TreeNode tnGroup in tvFiles.Nodes)
                {
                    foreach (TreeNode tnFile in tnGroup.Nodes)
                    {
                        if (tnFile.Checked == true && tnFile.Tag is cRestore)
                        {
                            alNodes.Add(tnFile);
                        }
                    }
                }
                foreach (TreeNode tnFile in alNodes)
                {
                    if (DeleteStoredFile((cRestore)tnFile.Tag) == true)
                    {
                        // Only files deleted successfully leave the tree; failed ones stay listed
                        // and checked, and emptied group nodes remain. Example: five checked with
                        // one failure gives "4 files deleted".
                        tnFile.Remove();
                        iDeleted++;
                    }
                }
                AddStatus(iDeleted + " files deleted");
            }

            if (RestoreFinished != null)
            {
                RestoreFinished(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns true only when the stored copy was removed. Every failure, including missing
        /// details, is logged and returns false rather than throwing.
        /// </summary>
        private bool DeleteStoredFile(cRestore cRest)
        {
            string sStoredFile;

            cFileInfo = null;
            if (FileInfoRequested != null)
            {
                FileInfoRequested(this, new FileEventArgs(cRest));
            }
            // The file is skipped if there is no handler, if the handler did not reply, or if the
            // reply is flagged as failed.
            if (cFileInfo == null || cFileInfo.HasFullInformation == 2)
            {
                Manager.WriteLog("Restore_Start(): no file information for " + cRest.FileName + ", file skipped", 0);
                return false;
            }

            try
            {
                if (bLocalBackup == true)
                {
                    // Example: sLocalBackupPath "D:\Backup", SubFolder "set1" and StoreName
                    // "file1.rb" give "D:\Backup\set1\file1.rb" on Windows. AppendBS keeps an
                    // existing trailing separator from being doubled.
                    sStoredFile = AppendBS(AppendBS(sLocalBackupPath) + cFileInfo.SubFolder) + cFileInfo.StoreName;
                    if (!File.Exists(sStoredFile))
                    {
                        // A missing file is turned into an exception, so it takes the same
                        // log-and-return-false path as other errors.
                        throw new FileNotFoundException("File not found: " + sStoredFile);
                    }
                    File.Delete(sStoredFile);
                }
                else
                {
                    sStoredFile = "ftp://" + sFtpServer + ":" + sFtpPort + "/";
                    if (cFileInfo.SubFolder != null && cFileInfo.SubFolder != "")
                    {
                        sStoredFile += cFileInfo.SubFolder.Replace('\\', '/').Trim('/') + "/";
                    }
                    sStoredFile += cFileInfo.StoreName;

                    FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(sStoredFile);
                    ftpRequest.Method = WebRequestMethods.Ftp.DeleteFile;
                    ftpRequest.Credentials = new NetworkCredential(sFtpUser, sFtpPass);
                    // TLS is turned on when the authentication text contains SSL or TLS in any
                    // letter case; null means plain FTP.
                    ftpRequest.EnableSsl = (sAuthentication != null && (sAuthentication.ToUpper().Contains("SSL") || sAuthentication.ToUpper().Contains("TLS")));
                    // GetResponse throws a WebException when the server refuses the delete, which
                    // lands in the catch below.
                    FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                    ftpResponse.Close();
                }

                Manager.WriteLog("Restore_Start(): deleted " + sStoredFile, 3);
                if (FileRestoreFinished != null)
                {
                    // The ID comes from the reply in cFileInfo, not from the entry passed in.
                    FileRestoreFinished(this, new FileIDEventArgs(cFileInfo.RcdID, false));
                }
                return true;
            }
            catch (Exception e)
            {
                // Names the file from the reply's FileName and StoreName, e.g. "Error in deleting
                // C:\Docs\image.png (file3.rb)".
                Manager.WriteLog("Error in deleting " + cFileInfo.FileName + " (" + cFileInfo.StoreName + "), Error: " + e.Message, 0);
                return false;
            }
        }

        /// <summary>
        /// Decodes Base64, then decrypts with Triple DES in ECB mode with PKCS7 padding, keyed by
        /// the 16-byte MD5 hash of sPassPhrase, which Triple DES accepts as a two-key key. Null or
        /// empty input gives an empty string; undecodable input also gives one and is logged.
        /// </summary>
        public string DecryptString(string sEncrypted)
        {
            if (sEncrypted == null || sEncrypted == "")
            {
                return "";
            }
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(sPassPhrase));
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                byte[] bEncrypted = Convert.FromBase64String(sEncrypted);
                byte[] bPlain = tdes.CreateDecryptor().TransformFinalBlock(bEncrypted, 0, bEncrypted.Length);
                return Encoding.UTF8.GetString(bPlain);
            }
            catch (Exception e)
            {
                Manager.WriteLog("Error in DecryptString(), Error: " + e.Message, 0);
                return "";
            }
        }

        /// <summary>
        /// Adds the platform separator only if it is missing: on Windows "C:\Backup" gives
        /// "C:\Backup\", and "C:\Backup\" is returned unchanged.
        /// </summary>
        public string AppendBS(string sPath)
        {
            if (sPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                return sPath;
            }
            return sPath + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Cuts after the last backslash or slash, so both separator styles work. With neither
        /// present, LastIndexOfAny gives -1 and the whole string is returned; "C:\Docs\notes.txt"
        /// gives "notes.txt".
        /// </summary>
        public string FileNameOnly(string sPath)
        {
            return sPath.Substring(sPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// Drops only the last extension: "archive.tar.gz" gives "archive.tar"; a name without a
        /// dot is returned unchanged.
        /// </summary>
        public string OnlyFileName(string sName)
        {
            int iPos = sName.LastIndexOf('.');
            if (iPos < 0)
            {
                return sName;
            }
            return sName.Substring(0, iPos);
        }

        /// <summary>
        /// Reports whether the NTDS service on the given host is running; any failure to reach or
        /// query it reads as false.
        /// </summary>
        public bool hasActDir(string sHost)
        {
            try
            {
                using (ServiceController scNTDS = new ServiceController("NTDS", sHost))
                {
                    return scNTDS.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// A file node reports its own change through Checked. A group node copies its state to
        /// every child, and each assignment raises AfterCheck again, so every file in the group
        /// reports separately.
        /// </summary>
        private void tvFiles_AfterCheck(object sender, TreeViewEventArgs e)
        {
            cRestore cRest = e.Node.Tag as cRestore;
            if (cRest != null)
            {
                if (Checked != null)
                {
                    Checked(this, new FileIDEventArgs(cRest.RcdID, e.Node.Checked));
                }
            }
            else
            {
                foreach (TreeNode tnFile in e.Node.Nodes)
                {
                    tnFile.Checked = e.Node.Checked;
                }
            }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            SearchFiles(txtMask.Text, cboBackupSet.SelectedIndex);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            Restore_Start();
        }

        /// <summary>
        /// Only raises Cancelled; closing is left to the handler.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (Cancelled != null)
            {
                Cancelled(this, EventArgs.Empty);
            }
        }
    }
}
