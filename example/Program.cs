/*
 * Runs a small end-to-end demo against a MySQL-compatible server. It opens one handler, uses plain
 * text commands to recreate a table and two stored procedures, and inserts three books through the
 * AddBook procedure class. It then reads them back through ListBooks as Book entities and prints
 * one line for each. The nested classes carry schema, procedure, parameter and column names in
 * their attributes, so the DDL strings below must name the same procedures, parameters and
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Attributes.Command;
using GALRIVAN.Data.SQL.DbClient.Attributes.Object;
using GALRIVAN.Data.SQL.DbClient.Entity;
using GALRIVAN.Data.SQL.DbClient.Handlers;
using MySqlConnector;

namespace GALRIVAN.Data.SQL.DbClient.Example
{
    public static class Program
    {
        [SqlEntity("dbclient", "example_book", "id")]
        public class Book : ISqlEntity
        {
            [SqlField("id")]
            public int Id { get; set; }

            /// <summary>
            /// The SqlField names match the columns that example_book_list selects, and the rows
            /// are mapped onto these properties by those names.
            /// </summary>
            [SqlField("title")]
            public string Title { get; set; }

            /// <summary>
            /// This is nullable because the year column allows NULL and the third insert leaves it
            /// unset.
            /// </summary>
            [SqlField("year")]
            public int? Year { get; set; }
        }

        [SqlProcedure("dbclient", "example_book_add")]
        public class AddBook : ISqlProcedure<MySqlParameter>
        {
            [SqlParameter("p_title", DbType.String)]
            public string Title { get; set; }

            /// <summary>
            /// When left null this is passed as NULL, which the third AddBook call relies on.
            /// </summary>
            [SqlParameter("p_year", DbType.Int32)]
            public int? Year { get; set; }
        }

        /// <summary>
        /// It has no parameter properties, matching example_book_list(), which takes none.
        /// </summary>
        [SqlProcedure("dbclient", "example_book_list")]
        public class ListBooks : ISqlProcedure<MySqlParameter>
        {
        }

        public static void Main(string[] args)
        {
            // The connection string comes from the first argument, then the DBCLIENT_CONNECTION
            // environment variable, then a local default, because ?? binds tighter than ?:.
            string connectionString = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("DBCLIENT_CONNECTION")
                ?? "Server=127.0.0.1;Port=3306;Database=dbclient;User ID=dbclient;Password=dbclient";

            using (SqlDataHandler handler = new SqlDataHandler(new MySqlConnection(connectionString)))
            {
                handler.OpenConnection();

                // CREATE OR REPLACE lets the demo run again: each run recreates the table, so old
                // rows are dropped and ids restart at 1.
                foreach (string statement in new[]
                {
                    "CREATE OR REPLACE TABLE example_book (id INT AUTO_INCREMENT PRIMARY KEY, title VARCHAR(100) NOT NULL, year INT NULL)",
                    "CREATE OR REPLACE PROCEDURE example_book_add(p_title VARCHAR(100), p_year INT) INSERT INTO example_book (title, year) VALUES (p_title, p_year)",
                    "CREATE OR REPLACE PROCEDURE example_book_list() SELECT id, title, year FROM example_book ORDER BY id"
                })
                {
                    // These are text commands with an empty parameter array, and they must run
                    // before the AddBook calls because those call the procedures they create.
                    handler.ExecuteNonQuery(CommandType.Text, statement, new IDataParameter[0]);
                }

                handler.ExecuteNonQuery(new AddBook { Title = "Dune", Year = 1965 });
                handler.ExecuteNonQuery(new AddBook { Title = "Solaris", Year = 1961 });
                // Year stays null here, so this row prints "year unknown".
                handler.ExecuteNonQuery(new AddBook { Title = "Untitled draft" });

                // The procedure orders by the auto-increment id, so books come back in insert
                // order.
                IList<Book> books = handler.ExecuteEntity<Book, MySqlParameter>(new ListBooks());

                foreach (Book book in books)
                {
                    Console.WriteLine($"{book.Id}  {book.Title} ({(book.Year.HasValue ? book.Year.ToString() : "year unknown")})");
                }
            }
        }
    }
}
