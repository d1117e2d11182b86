/*
 * A plain data record for one catalog entry, passed to RestoreUI through node tags, the silent
 * queue and FileInfoRequested replies. The first block describes the stored file and is filled by
 * the long constructor. The Base block describes the version a patch or dependent volume was built
 * on and is filled separately by AddBaseInfo. All members are public fields with no checks, so
 * callers may fill or overwrite them in any order.
 */
using System;

namespace Delete.UIControls
{
    /// <summary>
    /// Of these fields, RestoreUI reads only RcdID, FileName, SubFolder, StoreName and
    /// HasFullInformation.
    /// </summary>
    public class cRestore
    {
        public long RcdID;
        public string FileName;
        public string Ext;
        public string SubFolder;
        public long SNID;
        public DateTime DateStamp;
        public string Attrib;
        public string OrigName;
        public int StoreMethod;
        public string StoreName;
        public int EncryptMethod;
        public string PlugIn;
        public string File;
        public double OrigSize;
        public double PrepSize;
        public long PatchType;
        public string PatchNames;
        public bool bPatchExists;
        public string PatchName;

        /// <summary>
        /// The long-path, dependency, SQL and completeness fields are set by neither constructor
        /// nor AddBaseInfo. They keep their defaults (false, 0, null) until assigned directly.
        /// </summary>
        public bool bPathID;
        public long LongPathID;
        public string FullPFolder;
        public string DependentFolder;
        public bool HasDependentFile;
        public bool bBaseExists;
        public string SQLInstance;
        public string SQLUser;
        public string SQLPass;
        // 1 complete, 2 failed
        public int HasFullInformation;

        // the base version of a patch or dependent volume
        public long BaseRcdID;
        public string BaseFileName;
        public string BaseExt;
        public string BaseSubFolder;
        public long BaseSNID;
        public DateTime BaseDateStamp;
        public string BaseAttrib;
        public string BaseOrigName;
        public int BaseStoreMethod;
        public string BaseStoreName;
        public int BaseEncryptMethod;
        public double BaseOrigSize;
        public double BasePrepSize;

        /// <summary>
        /// Leaves every field at its default, so HasFullInformation starts at 0 and strings start
        /// as null.
        /// </summary>
        public cRestore()
        {
        }

        /// <summary>
        /// Copies each argument into the matching field in order; bExists goes to bPatchExists.
        /// </summary>
        public cRestore(long lngRcdID, string sFileName, string sExt, string sSubFolder, long lngSNID, DateTime dtStamp, string sAttrib, string sOrigName, int iStoreMethod, string sStoreName, int iEncryptMethod, string sPlugIn, string sFile, double dOrigSize, double dPrepSize, long lngPatchType, string sPatchNames, bool bExists, string sPatchName)
        {
            RcdID = lngRcdID;
            FileName = sFileName;
            Ext = sExt;
            SubFolder = sSubFolder;
            SNID = lngSNID;
            DateStamp = dtStamp;
            Attrib = sAttrib;
            OrigName = sOrigName;
            StoreMethod = iStoreMethod;
            StoreName = sStoreName;
            EncryptMethod = iEncryptMethod;
            PlugIn = sPlugIn;
            File = sFile;
            OrigSize = dOrigSize;
            PrepSize = dPrepSize;
            PatchType = lngPatchType;
            PatchNames = sPatchNames;
            bPatchExists = bExists;
            PatchName = sPatchName;
        }

        /// <summary>
        /// Fills the Base fields. Its bExists goes to bBaseExists, which sits with the other flags
        /// rather than in the Base block.
        /// </summary>
        public void AddBaseInfo(long lngRcdID, string sFileName, string sExt, string sSubFolder, long lngSNID, DateTime dtStamp, string sAttrib, string sOrigName, int iStoreMethod, string sStoreName, int iEncryptMethod, double dOrigSize, double dPrepSize, bool bExists)
        {
            BaseRcdID = lngRcdID;
            BaseFileName = sFileName;
            BaseExt = sExt;
            BaseSubFolder = sSubFolder;
            BaseSNID = lngSNID;
            BaseDateStamp = dtStamp;
            BaseAttrib = sAttrib;
            BaseOrigName = sOrigName;
            BaseStoreMethod = iStoreMethod;
            BaseStoreName = sStoreName;
            BaseEncryptMethod = iEncryptMethod;
            BaseOrigSize = dOrigSize;
            BasePrepSize = dPrepSize;
            bBaseExists = bExists;
        }
    }
}
