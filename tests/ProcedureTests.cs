/*
 * Checks that a procedure class drives every kind of execution. The SqlProcedure attribute gives
 * the schema and procedure name, and each SqlParameter property becomes a command parameter. The
 * same classes run through ExecuteNonQuery, ExecuteScalar, ExecuteReader and ExecuteTable against
 * real MySQL procedures, and a class without the attribute must throw MissingMemberException. The
 * SQL Server case only builds a command without touching a database. It checks that the command
 * text joins schema and name with a dot, that a DbType cast from SqlDbType.Structured arrives as
 * the driver parameter's SqlDbType, and that a null property value becomes DBNull.
 */
using System;
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Attributes.Command;
using GALRIVAN.Data.SQL.DbClient.Attributes.Object;
using GALRIVAN.Data.SQL.DbClient.Entity;
using GALRIVAN.Data.SQL.DbClient.Handlers;
using GALRIVAN.Data.SQL.DbClient.Handlers.Interfaces;
using Microsoft.Data.SqlClient;
using MySqlConnector;
using Xunit;

namespace GALRIVAN.Data.SQL.DbClient.Tests
{
    public class ProcedureTests
    {
        [SqlProcedure("dbclient", "proc_item_add")]
        private class AddItem : ISqlProcedure<MySqlParameter>
        {
            [SqlParameter("p_name", DbType.String)]
            public string Name { get; set; }

            [SqlParameter("p_size", DbType.Int32)]
            public int? Size { get; set; }
        }

        [SqlProcedure("dbclient", "proc_item_find")]
        private class FindItems : ISqlProcedure<MySqlParameter>
        {
            [SqlParameter("p_name", DbType.String)]
            public string Name { get; set; }
        }

        private class Undecorated : ISqlProcedure<MySqlParameter>
        {
        }

        /// <summary>
        /// It uses the SQL Server parameter type so that the driver-specific SqlDbType can be
        /// checked.
        /// </summary>
        [SqlProcedure("dbo", "proc_rows_add")]
        private class AddRows : ISqlProcedure<Microsoft.Data.SqlClient.SqlParameter>
        {
            /// <summary>
            /// SqlDbType.Structured is cast to DbType here, and the test below expects it to arrive
            /// unchanged as SqlDbType on the SqlParameter.
            /// </summary>
            [SqlParameter("@rows", (DbType)SqlDbType.Structured)]
            public DataTable Rows { get; set; }
        }

        [Fact]
        public void RunsProcedureClassesWithTheirParameters()
        {
            using (SqlDataHandler handler = Db.Open(
                "CREATE OR REPLACE TABLE proc_item (name VARCHAR(20), size INT)",
                "CREATE OR REPLACE PROCEDURE proc_item_add(p_name VARCHAR(20), p_size INT) INSERT INTO proc_item VALUES (p_name, p_size)",
                "CREATE OR REPLACE PROCEDURE proc_item_find(p_name VARCHAR(20)) SELECT name, size FROM proc_item WHERE name LIKE p_name ORDER BY name"))
            {
                Assert.Equal(1, handler.ExecuteNonQuery(new AddItem { Name = "bolt", Size = 8 }));
                // Size is left null and reaches the procedure as NULL, and one row is still
                // inserted.
                Assert.Equal(1, handler.ExecuteNonQuery(new AddItem { Name = "nut" }));

                // The pattern % matches both rows, and ExecuteScalar returns the first column of
                // the first row, which ORDER BY name makes 'bolt'.
                Assert.Equal("bolt", handler.ExecuteScalar(new FindItems { Name = "%" }));

                using (IDataReader reader = handler.ExecuteReader(new FindItems { Name = "n%" }))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("nut", reader.GetString(0));
                    // The nut row's size was inserted as NULL.
                    Assert.True(reader.IsDBNull(1));
                    Assert.False(reader.Read());
                }

                DataTable table = handler.ExecuteTable(new FindItems { Name = "b%" });
                Assert.Equal(1, table.Rows.Count);
                // The cell keeps its database type, so size equals the boxed int 8.
                Assert.Equal(8, table.Rows[0]["size"]);

                Assert.Throws<MissingMemberException>(() => handler.ExecuteNonQuery(new Undecorated()));
            }
        }

        [Fact]
        public void DbTypeOnlySqlDbTypeDefinesSetsTheDriversSqlDbType()
        {
            // The SqlConnection has no connection string and is never opened, because building a
            // command needs no server.
            using (SqlDataHandler handler = new SqlDataHandler(new SqlConnection()))
            {
                IDbCommand command = ((ISqlDataHandler)handler).CreateCommand(new AddRows());

                Assert.Equal(CommandType.StoredProcedure, command.CommandType);
                Assert.Equal("dbo.proc_rows_add", command.CommandText);
                Microsoft.Data.SqlClient.SqlParameter parameter = (Microsoft.Data.SqlClient.SqlParameter)command.Parameters["@rows"];
                Assert.Equal(SqlDbType.Structured, parameter.SqlDbType);
                Assert.Equal(DBNull.Value, parameter.Value);
            }
        }
    }
}
