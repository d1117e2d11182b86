// Stand-in for System.Data.OleDb (Mono has none: "OleDb is not implemented") with the Jet
// (Microsoft.Jet.OLEDB.4.0) and SQL Server (SQLOLEDB) providers, on SQLite through Mono.Data.Sqlite.
// Jet's "Data Source" is the SQLite file; for SQLOLEDB the file is "Initial Catalog" (no server is
// asked). Each command's Jet or T-SQL text is turned into SQLite, and a reader holds its rows in
// memory, so that DDL runs with readers still open, as on Jet. Only the members the dialog calls.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal class OleDbConnection : IDisposable
    {
        internal SqliteConnection sqlConn;

        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(JetIsNull));
            SqliteFunction.RegisterFunction(typeof(JetMid));
            SqliteFunction.RegisterFunction(typeof(JetFirst));
        }

        public OleDbConnection(string sConnString)
        {
            string sProvider = "";
            string sDataSource = "";
            string sCatalog = "";
            foreach (string sPart in sConnString.Split(';'))
            {
                int iPos = sPart.IndexOf('=');
                if (iPos < 0)
                {
                    continue;
                }
                string sKey = sPart.Substring(0, iPos).Trim().ToLower();
                string sValue = sPart.Substring(iPos + 1).Trim();
                if (sKey == "provider")
                {
                    sProvider = sValue.ToUpper();
                }
                else if (sKey == "data source")
                {
                    sDataSource = sValue;
                }
                else if (sKey == "initial catalog")
                {
                    sCatalog = sValue;
                }
            }
            if (sProvider.StartsWith("SQLOLEDB"))
            {
                sDataSource = sCatalog;
            }
            sqlConn = new SqliteConnection("Data Source=" + sDataSource + ";Version=3;FailIfMissing=True");
        }

        public ConnectionState State
        {
            get { return sqlConn.State; }
        }

        public void Open()
        {
            sqlConn.Open();
        }

        public void Close()
        {
            sqlConn.Close();
        }

        public void Dispose()
        {
            sqlConn.Dispose();
        }
    }

    internal class OleDbCommand : IDisposable
    {
        public OleDbConnection Connection;
        public string CommandText;

        public OleDbCommand()
        {
        }

        public OleDbCommand(string sCommandText, OleDbConnection oleConn)
        {
            CommandText = sCommandText;
            Connection = oleConn;
        }

        internal SqliteCommand CreateSqliteCommand()
        {
            return new SqliteCommand(ToSqlite(CommandText), Connection.sqlConn);
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand sqlCom = CreateSqliteCommand())
            {
                return sqlCom.ExecuteNonQuery();
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        /// <summary>
        /// Only SchemaOnly is honoured here and every other behaviour is ignored, so
        /// CloseConnection leaves the connection open, where System.Data.OleDb closes it with the
        /// reader.
        /// </summary>
        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            using (SqliteCommand sqlCom = CreateSqliteCommand())
            {
                using (SqliteDataReader sqlReader = sqlCom.ExecuteReader())
                {
                    return new OleDbDataReader(sqlReader, behavior == CommandBehavior.SchemaOnly);
                }
            }
        }

        public void Dispose()
        {
        }

        // Jet / T-SQL to SQLite, outside quoted strings: #dates# and quoted en-US dates become
        // 'yyyy-MM-dd HH:mm:ss', PROC becomes VIEW, IsNull() goes to JetIsNull(), a name after a dot
        // is bracketed (a column even when it is a keyword, as [Catalog].Delete)
        internal static string ToSqlite(string sQuery)
        {
            StringBuilder sbResult = new StringBuilder();
            string[] sParts = sQuery.Split('\'');
            for (int i = 0; i < sParts.Length; i++)
            {
                if (i > 0)
                {
                    sbResult.Append('\'');
                }
                if (i % 2 == 1)
                {
                    sbResult.Append(ToSqliteDate(sParts[i]));
                    continue;
                }
                string sPart = Regex.Replace(sParts[i], @"#([^#]+)#", delegate(Match m) { return "'" + ToSqliteDate(m.Groups[1].Value) + "'"; });
                sPart = Regex.Replace(sPart, @"\b(CREATE|DROP)(\s+)PROC\b", "$1$2VIEW", RegexOptions.IgnoreCase);
                sPart = Regex.Replace(sPart, @"\bIsNull\s*\(", "JetIsNull(", RegexOptions.IgnoreCase);
                sPart = Regex.Replace(sPart, @"\.([A-Za-z_]\w*)", ".[$1]");
                sbResult.Append(sPart);
            }
            return sbResult.ToString();
        }

        private static string ToSqliteDate(string sText)
        {
            DateTime dt;
            if (Regex.IsMatch(sText, @"^\d{1,2}/\d{1,2}/\d{4}( \d{1,2}:\d{2}(:\d{2})?( [AP]M)?)?$") &&
                DateTime.TryParse(sText, new CultureInfo("en-US"), DateTimeStyles.None, out dt))
            {
                return dt.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return sText;
        }
    }

    internal class OleDbDataReader : IDisposable
    {
        private string[] sNames;
        private ArrayList alRows = new ArrayList();
        private int iRow = -1;

        internal OleDbDataReader(SqliteDataReader sqlReader, bool bSchemaOnly)
        {
            sNames = new string[sqlReader.FieldCount];
            for (int i = 0; i < sNames.Length; i++)
            {
                sNames[i] = sqlReader.GetName(i);
            }
            while (bSchemaOnly == false && sqlReader.Read())
            {
                object[] oValues = new object[sNames.Length];
                sqlReader.GetValues(oValues);
                alRows.Add(oValues);
            }
        }

        public bool HasRows
        {
            get { return alRows.Count > 0; }
        }

        public bool Read()
        {
            iRow++;
            return iRow < alRows.Count;
        }

        public int GetOrdinal(string sName)
        {
            for (int i = 0; i < sNames.Length; i++)
            {
                if (String.Compare(sNames[i], sName, true) == 0)
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(sName);
        }

        /// <summary>
        /// Called before Read or after the last row, this throws ArgumentOutOfRangeException from
        /// the list, where System.Data.OleDb throws InvalidOperationException.
        /// </summary>
        public object GetValue(int i)
        {
            return ((object[])alRows[iRow])[i];
        }

        /// <summary>
        /// Converts whatever SQLite returned, such as an Int64 or the text "5", where
        /// System.Data.OleDb throws InvalidCastException unless the column already has that type;
        /// GetDouble does the same.
        /// </summary>
        public int GetInt32(int i)
        {
            return Convert.ToInt32(GetValue(i));
        }

        public string GetString(int i)
        {
            return (string)GetValue(i);
        }

        /// <summary>
        /// Parses stored text with the invariant culture, where System.Data.OleDb requires a date
        /// column and throws InvalidCastException otherwise.
        /// </summary>
        public DateTime GetDateTime(int i)
        {
            return Convert.ToDateTime(GetValue(i), CultureInfo.InvariantCulture);
        }

        public double GetDouble(int i)
        {
            return Convert.ToDouble(GetValue(i));
        }

        /// <summary>
        /// Holds only a ColumnName column with one row per result column, whereas System.Data.OleDb
        /// also fills ordinal, data type, size and other columns.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            DataTable dtSchema = new DataTable("SchemaTable");
            dtSchema.Columns.Add("ColumnName", typeof(string));
            foreach (string sName in sNames)
            {
                dtSchema.Rows.Add(new object[] { sName });
            }
            return dtSchema;
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    internal class OleDbDataAdapter
    {
        public OleDbCommand SelectCommand;

        public OleDbDataAdapter()
        {
        }

        public OleDbDataAdapter(OleDbCommand oleCom)
        {
            SelectCommand = oleCom;
        }

        public int Fill(DataSet ds, string sTable)
        {
            using (SqliteDataAdapter sqlAdapter = new SqliteDataAdapter(SelectCommand.CreateSqliteCommand()))
            {
                return sqlAdapter.Fill(ds, sTable);
            }
        }

        public int Fill(DataTable dt)
        {
            using (SqliteDataAdapter sqlAdapter = new SqliteDataAdapter(SelectCommand.CreateSqliteCommand()))
            {
                return sqlAdapter.Fill(dt);
            }
        }
    }

    // Jet IsNull(x): true (-1) when x is null; T-SQL IsNull(a, b): a, or b when a is null
    [SqliteFunction(Name = "JetIsNull", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal class JetIsNull : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            bool bNull = (args[0] == null || args[0] == DBNull.Value);
            if (args.Length == 1)
            {
                return bNull ? -1 : 0;
            }
            return bNull ? args[1] : args[0];
        }
    }

    [SqliteFunction(Name = "Mid", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal class JetMid : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || args[0] == DBNull.Value)
            {
                return DBNull.Value;
            }
            string sText = Convert.ToString(args[0]);
            int iStart = Convert.ToInt32(args[1]) - 1;
            if (iStart >= sText.Length)
            {
                return "";
            }
            if (args.Length < 3)
            {
                return sText.Substring(iStart);
            }
            return sText.Substring(iStart, Math.Min(Convert.ToInt32(args[2]), sText.Length - iStart));
        }
    }

    [SqliteFunction(Name = "First", Arguments = 1, FuncType = FunctionType.Aggregate)]
    internal class JetFirst : SqliteFunction
    {
        public override void Step(object[] args, int stepNumber, ref object contextData)
        {
            if (contextData == null)
            {
                contextData = new object[] { args[0] };
            }
        }

        public override object Final(object contextData)
        {
            if (contextData == null)
            {
                return DBNull.Value;
            }
            return ((object[])contextData)[0];
        }
    }
}
