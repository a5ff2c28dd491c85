/*
 * Runs each text-command entry point of the handler against one scratch table, using
 * MySqlConnector parameters. ExecuteNonQuery returns the affected row count, ExecuteScalar the
 * first value, ExecuteReader a reader the caller must dispose, ExecuteTable a DataTable, and
 * ExecuteDataSet a DataSet.
 */
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Handlers;
using MySqlConnector;
using Xunit;

namespace GALRIVAN.Data.SQL.DbClient.Tests
{
    public class TextCommandTests
    {
        [Fact]
        public void RunsTextCommandsWithParameters()
        {
            using (SqlDataHandler handler = Db.Open("CREATE OR REPLACE TABLE text_item (id INT, name VARCHAR(20))"))
            {
                // One statement inserts two rows and reuses @id in an expression, so the count is
                // 2.
                Assert.Equal(2, handler.ExecuteNonQuery(CommandType.Text, "INSERT INTO text_item VALUES (@id, @name), (@id + 1, 'b')",
                    new[] { new MySqlParameter("@id", 1), new MySqlParameter("@name", "a") }));
                Assert.Equal("a", handler.ExecuteScalar(CommandType.Text, "SELECT name FROM text_item WHERE id = @id",
                    new[] { new MySqlParameter("@id", 1) }));

                using (IDataReader reader = handler.ExecuteReader(CommandType.Text, "SELECT name FROM text_item WHERE id >= @id ORDER BY id",
                    new[] { new MySqlParameter("@id", 1) }))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("a", reader.GetString(0));
                    Assert.True(reader.Read());
                    Assert.Equal("b", reader.GetString(0));
                    Assert.False(reader.Read());
                }

                DataTable table = handler.ExecuteTable(CommandType.Text, "SELECT id, name FROM text_item WHERE id = @id",
                    new[] { new MySqlParameter("@id", 2) });
                Assert.Equal(1, table.Rows.Count);
                Assert.Equal("b", table.Rows[0]["name"]);

                DataSet dataSet = handler.ExecuteDataSet(CommandType.Text, "SELECT id, name FROM text_item WHERE name = @name",
                    new[] { new MySqlParameter("@name", "a") });
                // The DataSet's result table is named after SqlDataHandler, not the default Table
                // name used by DataAdapter.Fill.
                Assert.Equal(1, dataSet.Tables[nameof(SqlDataHandler)].Rows.Count);
                Assert.Equal(1, dataSet.Tables[nameof(SqlDataHandler)].Rows[0]["id"]);
            }
        }
    }
}
