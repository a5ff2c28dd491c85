/*
 * Checks transaction handling on one handler. A committed insert survives, a rolled-back insert is
 * dropped, and an insert still in an open transaction when the handler is disposed is dropped too.
 * A fresh connection confirms this by finding only id 1. Misuse must throw
 * InvalidOperationException: commit or rollback with no transaction, or a second begin.
 */
using System;
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Handlers;
using Xunit;

namespace GALRIVAN.Data.SQL.DbClient.Tests
{
    public class TransactionTests
    {
        [Fact]
        public void CommitKeepsWhatCommandsWroteAndRollbackOrDisposeDropsIt()
        {
            using (SqlDataHandler handler = Db.Open("CREATE OR REPLACE TABLE tx_item (id INT)"))
            {
                handler.BeginTransaction(IsolationLevel.ReadCommitted);
                Assert.True(handler.IsTransactionActive);
                handler.ExecuteNonQuery(CommandType.Text, "INSERT INTO tx_item VALUES (1)", Db.None);
                handler.CommitTransaction();
                Assert.False(handler.IsTransactionActive);

                handler.BeginTransaction(IsolationLevel.ReadCommitted);
                handler.ExecuteNonQuery(CommandType.Text, "INSERT INTO tx_item VALUES (2)", Db.None);
                handler.RollbackTransaction();
                Assert.False(handler.IsTransactionActive);

                // This transaction is never committed, so disposing the handler at the end of the
                // using block must discard insert 3.
                handler.BeginTransaction(IsolationLevel.ReadCommitted);
                handler.ExecuteNonQuery(CommandType.Text, "INSERT INTO tx_item VALUES (3)", Db.None);
            }

            using (SqlDataHandler handler = Db.Open())
            {
                // GROUP_CONCAT returns text, so the expected value is the string "1", not the
                // number.
                Assert.Equal("1", handler.ExecuteScalar(CommandType.Text, "SELECT GROUP_CONCAT(id) FROM tx_item", Db.None));
            }
        }

        [Fact]
        public void MisusedTransactionsThrow()
        {
            using (SqlDataHandler handler = Db.Open())
            {
                Assert.Throws<InvalidOperationException>(() => handler.CommitTransaction());
                Assert.Throws<InvalidOperationException>(() => handler.RollbackTransaction());

                handler.BeginTransaction(IsolationLevel.ReadCommitted);
                Assert.Throws<InvalidOperationException>(() => handler.BeginTransaction(IsolationLevel.ReadCommitted));
            }
        }
    }
}
