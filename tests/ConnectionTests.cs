/*
 * Checks the handler's connection lifecycle. Opening twice is allowed, closing sets the state to
 * Closed, and disposing twice does not throw. Dispose also disposes the wrapped connection, after
 * which that connection and each handler operation tried here throw ObjectDisposedException. A
 * second handler has its server thread killed during an open transaction, and the test checks that
 * even when its Dispose throws, the handler still counts as disposed and its connection is
 * disposed.
 */
using System;
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Handlers;
using MySqlConnector;
using Xunit;

namespace GALRIVAN.Data.SQL.DbClient.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void OpensClosesAndDisposesTheConnection()
        {
            MySqlConnection connection = new MySqlConnection(Db.ConnectionString);
            SqlDataHandler handler = new SqlDataHandler(connection);

            handler.OpenConnection();
            // A second open on an already open handler must not throw.
            handler.OpenConnection();
            Assert.Equal(ConnectionState.Open, handler.State);
            handler.CloseConnection();
            Assert.Equal(ConnectionState.Closed, handler.State);

            handler.OpenConnection();
            handler.Dispose();
            // The second Dispose must be a no-op.
            handler.Dispose();

            Assert.Equal(ConnectionState.Closed, connection.State);
            Assert.Throws<ObjectDisposedException>(() => connection.Open());
            Assert.Throws<ObjectDisposedException>(() => handler.State);
            Assert.Throws<ObjectDisposedException>(() => handler.OpenConnection());
            Assert.Throws<ObjectDisposedException>(() => handler.BeginTransaction(IsolationLevel.ReadCommitted));
            Assert.Throws<ObjectDisposedException>(() => handler.ExecuteScalar(CommandType.Text, "SELECT 1", Db.None));

            MySqlConnection broken = new MySqlConnection(Db.ConnectionString);
            SqlDataHandler brokenHandler = new SqlDataHandler(broken);
            brokenHandler.OpenConnection();
            brokenHandler.BeginTransaction(IsolationLevel.ReadCommitted);

            // Kills this connection's server thread from a separate connection, so the Dispose
            // below meets a dead connection with an open transaction.
            Db.Open($"KILL {broken.ServerThread}").Dispose();

            // Dispose may throw here, but it must still mark the handler disposed and dispose the
            // connection.
            Assert.ThrowsAny<Exception>(() => brokenHandler.Dispose());
            Assert.True(brokenHandler.IsDisposed);
            Assert.Throws<ObjectDisposedException>(() => broken.Open());
        }
    }
}
