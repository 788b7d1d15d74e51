// Stand-in for SQL Server, which can't be had here: a small ADO.NET provider that runs the
// SELECTs StockChart sends over CSV files, one table a file (<table>.csv in the folder that
// "Data Source" names, relative to the program's folder). It understands only
// "select top N <* or column> from <table> [where <conditions>] order by <column> asc|desc";
// the conditions and the order go to DataTable.Select as they are.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// The provider factory that App.config registers.
    /// </summary>
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
    }

    /// <summary>
    /// DbDataAdapter does the filling through StandInCommand's data reader.
    /// </summary>
    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }

    /// <summary>
    /// A connection to the folder of CSV tables.
    /// </summary>
    public sealed class StandInConnection : DbConnection
    {
        private ConnectionState m_state = ConnectionState.Closed;

        public override string ConnectionString { get; set; }
        public override ConnectionState State { get { return m_state; } }
        public override void Open() { m_state = ConnectionState.Open; }
        public override void Close() { m_state = ConnectionState.Closed; }
        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }

        public override string Database { get { throw new NotSupportedException(); } }
        public override string DataSource { get { throw new NotSupportedException(); } }
        public override string ServerVersion { get { throw new NotSupportedException(); } }
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new NotSupportedException(); }

        /// <summary>
        /// Reads table <paramref name="name"/> from its CSV file: a header line of column names,
        /// then one row a line; a column is double, DateTime or string as its first value reads.
        /// </summary>
        internal DataTable LoadTable(string name)
        {
            string folder = new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"].ToString();
            string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, name + ".csv"));
            string[] header = lines[0].Split(','), first = lines[1].Split(',');
            DataTable table = new DataTable(name);
            for (int i = 0; i < header.Length; i++)
                table.Columns.Add(header[i], ColumnType(first[i]));
            foreach (string line in lines.Skip(1))
                table.Rows.Add(line.Split(',').Select((v, i) => Convert.ChangeType(v, table.Columns[i].DataType, CultureInfo.InvariantCulture)).ToArray());
            return table;
        }

        private static Type ColumnType(string value)
        {
            double d;
            DateTime t;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return typeof(double);
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
                return typeof(DateTime);
            return typeof(string);
        }
    }

    /// <summary>
    /// Runs one SELECT against the connection's tables.
    /// </summary>
    public sealed class StandInCommand : DbCommand
    {
        private static readonly Regex s_select = new Regex(
            @"^\s*select\s+top\s+(?<top>\d+)\s+(?<column>\*|\w+)\s+from\s+(?<table>\w+)(\s+where\s+(?<where>.*?))?\s+order\s+by\s+(?<order>\w+\s+(asc|desc))\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public override string CommandText { get; set; }
        protected override DbConnection DbConnection { get; set; }

        public override object ExecuteScalar()
        {
            DataTable result = Run();
            return result.Rows.Count > 0 ? result.Rows[0][0] : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Run().CreateDataReader();
        }

        /// <summary>
        /// Filters and sorts the table, then keeps the first N rows and the asked columns.
        /// </summary>
        private DataTable Run()
        {
            Match m = s_select.Match(CommandText);
            if (!m.Success)
                throw new NotSupportedException("The SQL Server stand-in cannot run: " + CommandText);
            DataTable table = ((StandInConnection)Connection).LoadTable(m.Groups["table"].Value);
            DataTable result = table.Clone();
            foreach (DataRow row in table.Select(m.Groups["where"].Value, m.Groups["order"].Value).Take(int.Parse(m.Groups["top"].Value)))
                result.ImportRow(row);
            return m.Groups["column"].Value == "*" ? result : result.DefaultView.ToTable(false, m.Groups["column"].Value);
        }

        public override int CommandTimeout { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override CommandType CommandType { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override bool DesignTimeVisible { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override UpdateRowSource UpdatedRowSource { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        protected override DbParameterCollection DbParameterCollection { get { throw new NotSupportedException(); } }
        protected override DbTransaction DbTransaction { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Cancel() { throw new NotSupportedException(); }
        public override int ExecuteNonQuery() { throw new NotSupportedException(); }
        public override void Prepare() { throw new NotSupportedException(); }
        protected override DbParameter CreateDbParameter() { throw new NotSupportedException(); }
    }
}
