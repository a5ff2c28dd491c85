/*
 * Shared test helpers: an empty parameter array, a connection string taken from
 * DBCLIENT_CONNECTION or a local default, and Open. Open builds a handler on a new
 * MySqlConnection, opens it and runs the given text statements in order.
 */
using System;
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Handlers;
using MySqlConnector;

namespace GALRIVAN.Data.SQL.DbClient.Tests
{
    internal static class Db
    {
        public static readonly IDataParameter[] None = new IDataParameter[0];

        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("DBCLIENT_CONNECTION")
            ?? "Server=127.0.0.1;Port=3306;Database=dbclient;User ID=dbclient;Password=dbclient";

        /// <summary>
        /// The caller owns the returned open handler and must dispose it; with no statements, Open
        /// just returns it.
        /// </summary>
        public static SqlDataHandler Open(params string[] statements)
        {
            SqlDataHandler handler = new SqlDataHandler(new MySqlConnection(ConnectionString));
            handler.OpenConnection();

            foreach (string statement in statements)
            {
                handler.ExecuteNonQuery(CommandType.Text, statement, None);
            }

            return handler;
        }
    }
}
