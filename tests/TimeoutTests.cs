/*
 * Sets Timeout on a handler whose connection is never opened. It checks that commands built from
 * text and from a procedure class both carry the value as CommandTimeout, and that 0 is rejected
 * with ArgumentException.
 */
using System;
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Handlers;
using GALRIVAN.Data.SQL.DbClient.Handlers.Interfaces;
using MySqlConnector;
using Xunit;

namespace GALRIVAN.Data.SQL.DbClient.Tests
{
    public class TimeoutTests
    {
        [Fact]
        public void TimeoutReachesEachCommandAndMustBePositive()
        {
            using (SqlDataHandler handler = new SqlDataHandler(new MySqlConnection(Db.ConnectionString)))
            {
                handler.Timeout = 7;

                Assert.Equal(7, ((ISqlDataHandler)handler).CreateCommand(CommandType.Text, "SELECT 1", Db.None).CommandTimeout);
                Assert.Equal(7, ((ISqlDataHandler)handler).CreateCommand(new EntityTests.ListPeople()).CommandTimeout);
                Assert.Throws<ArgumentException>(() => handler.Timeout = 0);
            }
        }
    }
}
