/*
 * Runs SQL text against the database and provider that the StockData connection string in the
 * program's configuration names. Query fills a DataSet through a data adapter from the provider,
 * and GetSingle returns only the first cell of the first row. Each call gets a freshly opened
 * connection from OpenConnection and disposes of it when the call ends.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace StockParser
{
    /// <summary>
    /// 数据库访问类,数据库及其提供程序由程序配置中名为 StockData 的连接字符串指定
    /// </summary>
    public static class DbHelperSQL
    {
        // 连接字符串及其数据提供程序
        private static ConnectionStringSettings m_connSettings = ConfigurationManager.ConnectionStrings["StockData"];
        /// <summary>
        /// This is resolved once, when the type initializes. If the StockData entry is missing, the
        /// first use of the class fails with a TypeInitializationException.
        /// </summary>
        private static DbProviderFactory m_factory = DbProviderFactories.GetFactory(m_connSettings.ProviderName);

        /// <summary>
        /// 执行查询语句,返回DataSet
        /// </summary>
        /// <param name="SQLString">查询语句</param>
        /// <returns>DataSet</returns>
        public static DataSet Query(string SQLString)
        {
            using (DbConnection connection = OpenConnection())
            using (DbDataAdapter adapter = m_factory.CreateDataAdapter())
            {
                adapter.SelectCommand = connection.CreateCommand();
                adapter.SelectCommand.CommandText = SQLString;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// 执行查询语句,返回第一行第一列
        /// </summary>
        /// <param name="SQLString">查询语句</param>
        /// <returns>查询结果,没有结果时为null</returns>
        public static object GetSingle(string SQLString)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = SQLString;
                object obj = cmd.ExecuteScalar();
                // A database null becomes null here, so a caller tests one value whether there was
                // no row or a null cell.
                return obj == DBNull.Value ? null : obj;
            }
        }

        /// <summary>
        /// 打开配置中的数据库连接
        /// </summary>
        /// <returns>已打开的连接</returns>
        private static DbConnection OpenConnection()
        {
            DbConnection connection = m_factory.CreateConnection();
            connection.ConnectionString = m_connSettings.ConnectionString;
            // The connection is opened here, and the caller owns it and must dispose of it.
            connection.Open();
            return connection;
        }
    }
}
