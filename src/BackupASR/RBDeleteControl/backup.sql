CREATE TABLE SetNames (ID COUNTER PRIMARY KEY, Name TEXT(255), SQLInstance TEXT(255), SQLUser TEXT(255), SQLPass TEXT(255));
CREATE TABLE LongPaths (PathID COUNTER PRIMARY KEY, LongPath MEMO);
CREATE TABLE [Catalog] (ID COUNTER PRIMARY KEY, DateStamp DATETIME, SetNameID LONG, Extension TEXT(50), [File] MEMO, [Restore] BIT, Status LONG, Attributes TEXT(255), Filename TEXT(255), StoreMethod LONG, StoreName TEXT(255), LongPathID LONG, OrigSize DOUBLE, PrepSize DOUBLE, TrfResult LONG, PrepResult LONG, Patch LONG, FullPFolder TEXT(255), SubFolder TEXT(255), EncryptMethod LONG, Plugin TEXT(255), ModifiedDate DATETIME, PatchName TEXT(255), DependentFolder TEXT(255), BackupLocation TEXT(3), [Delete] BIT);
CREATE VIEW FullCatalog AS SELECT [Catalog].*, LongPaths.LongPath, IIf(LongPaths.LongPath Is Null, [Catalog].Filename, LongPaths.LongPath) AS OrigName, SetNames.Name AS SetName FROM SetNames INNER JOIN (LongPaths RIGHT JOIN [Catalog] ON LongPaths.PathID = [Catalog].LongPathID) ON SetNames.ID = [Catalog].SetNameID;
CREATE TABLE Preferences (FTPLogin TEXT(255), FTPPassword TEXT(255), ServerURL TEXT(255), FTPPort TEXT(10), Authentication TEXT(255), PatchRefPath TEXT(255), TempPath TEXT(255));
CREATE TABLE BackupAudit (DateStamp DATETIME);
CREATE TABLE Patch (CatalogID LONG, FileName TEXT(255), SetNameID LONG, PatchStatus LONG, BasePatchName TEXT(255));
CREATE TABLE Schedules (SetNameID LONG, BackupLoc TEXT(255));
