// Stand-in for the Jet OLE DB provider (Microsoft.Jet.OLEDB.4.0), which Mono does not have. The
// build compiles it into CallaTia.exe off Windows only. It holds just the members CallaTia calls
// and hands each query to mdb-sql from Debian's mdbtools, on the file that Data Source names.
// The database password in the connection string is not checked: mdbtools takes none.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private string m_DataSource = "";
        internal string DataSource
        {
            get { return m_DataSource; }
        }

        public OleDbConnection(string ConnectionString)
        {
            foreach (string Part in ConnectionString.Split(';'))
            {
                string[] KeyValue = Part.Split(new char[] { '=' }, 2);
                // The program joins its paths with backslashes.
                if (KeyValue.Length == 2 && KeyValue[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    m_DataSource = KeyValue[1].Trim().Replace('\\', '/');
            }
        }

        /// <summary>
        /// Fails when the file is missing or no Jet database, as the real provider does.
        /// </summary>
        public void Open()
        {
            string Output;
            if (!File.Exists(m_DataSource) || OleDbCommand.RunMdbTool("mdb-ver", m_DataSource, null, out Output) != 0)
                throw new InvalidOperationException("Could not open " + m_DataSource + " as a Jet database");
        }

        /// <summary>
        /// Holds nothing open: each query is a run of mdb-sql of its own.
        /// </summary>
        public void Close()
        {
        }
    }

    public class OleDbCommand
    {
        // Separates the columns of mdb-sql's output; no text field holds it.
        private const char DELIMITER = '\x1f';

        private string m_Sql;
        private OleDbConnection m_Connection;

        public OleDbCommand(string Sql, OleDbConnection Connection)
        {
            m_Sql = Sql;
            m_Connection = Connection;
        }

        public OleDbDataReader ExecuteReader()
        {
            // mdbtools' parser refuses a table name that begins with '_' unless it is in brackets.
            string Sql = Regex.Replace(m_Sql, @"\b(FROM|JOIN)\s+(_\w+)", "$1 [$2]", RegexOptions.IgnoreCase);
            string Output;
            RunMdbTool("mdb-sql", "-P -F -d " + DELIMITER + " \"" + m_Connection.DataSource + "\"", Sql + "\n", out Output);

            // A blank line comes before the header. mdb-sql exits with 0 even when the query
            // fails; then no header follows.
            List<string> Lines = new List<string>(Output.Split('\n'));
            if (Lines.Count > 0 && Lines[Lines.Count - 1].Length == 0) Lines.RemoveAt(Lines.Count - 1);
            while (Lines.Count > 0 && Lines[0].Length == 0) Lines.RemoveAt(0);
            if (Lines.Count == 0) throw new InvalidOperationException("Query failed: " + m_Sql);

            List<string[]> Rows = new List<string[]>();
            for (int i = 1; i < Lines.Count; i++) Rows.Add(Lines[i].Split(DELIMITER));
            return new OleDbDataReader(Lines[0].Split(DELIMITER), Rows);
        }

        /// <summary>
        /// Runs one of mdbtools' programs, feeding it Input when given, and returns its exit code.
        /// Its error messages go on to the console.
        /// </summary>
        internal static int RunMdbTool(string Tool, string Arguments, string Input, out string Output)
        {
            ProcessStartInfo StartInfo = new ProcessStartInfo(Tool, Arguments);
            StartInfo.UseShellExecute = false;
            StartInfo.RedirectStandardInput = true;
            StartInfo.RedirectStandardOutput = true;
            StartInfo.StandardOutputEncoding = Encoding.UTF8;
            using (Process MdbTool = Process.Start(StartInfo))
            {
                if (Input != null) MdbTool.StandardInput.Write(Input);
                MdbTool.StandardInput.Close();
                Output = MdbTool.StandardOutput.ReadToEnd();
                MdbTool.WaitForExit();
                return MdbTool.ExitCode;
            }
        }
    }

    public class OleDbDataReader
    {
        private string[] m_Columns;
        private List<string[]> m_Rows;
        private int m_Row = -1;

        internal OleDbDataReader(string[] Columns, List<string[]> Rows)
        {
            m_Columns = Columns;
            m_Rows = Rows;
        }

        public bool HasRows
        {
            get { return m_Rows.Count > 0; }
        }

        public bool Read()
        {
            if (m_Row < m_Rows.Count) m_Row++;
            return m_Row < m_Rows.Count;
        }

        /// <summary>
        /// The column is found whatever its case. NULL reads as an empty value.
        /// </summary>
        public object this[string Name]
        {
            get
            {
                int Column = Array.FindIndex(m_Columns, c => c.Equals(Name, StringComparison.OrdinalIgnoreCase));
                if (Column < 0) throw new IndexOutOfRangeException(Name);
                return m_Rows[m_Row][Column];
            }
        }

        public void Close()
        {
        }
    }
}
