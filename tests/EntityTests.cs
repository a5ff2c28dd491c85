/*
 * Checks how query rows become entity objects and how entities convert to a DataTable and back.
 * The first test runs a procedure whose columns aliased `City.Id` and `City.Name` fill a nested
 * City entity. It also checks a renamed field, a nullable int, an INT read into an enum, ENUM text
 * read into a nullable enum, VARCHAR text read into a Guid, and a LEFT JOIN miss that leaves City
 * null. The round-trip test checks that column names come from SqlField, that a nullable int keeps
 * int as its column type, and that nulls become DBNull and come back as null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Attributes.Object;
using GALRIVAN.Data.SQL.DbClient.Entity;
using GALRIVAN.Data.SQL.DbClient.Handlers;
using MySqlConnector;
using Xunit;

namespace GALRIVAN.Data.SQL.DbClient.Tests
{
    public class EntityTests
    {
        [SqlEntity("dbclient", "entity_city", "Id")]
        public class City : ISqlEntity
        {
            /// <summary>
            /// SqlField without a name maps by property name, so this reads the column Id.
            /// </summary>
            [SqlField]
            public int Id { get; set; }

            [SqlField]
            public string Name { get; set; }
        }

        [SqlEntity("dbclient", "entity_person", "Id")]
        public class Person : ISqlEntity
        {
            /// <summary>
            /// This maps Id to the column person_id, and the DataTable test also uses that as the
            /// column name.
            /// </summary>
            [SqlField("person_id")]
            public int Id { get; set; }

            [SqlField]
            public string Name { get; set; }

            [SqlField]
            public int? Age { get; set; }

            /// <summary>
            /// Born is an INT column, and 3 maps to DayOfWeek.Wednesday because Sunday is 0.
            /// </summary>
            [SqlField]
            public DayOfWeek Born { get; set; }

            /// <summary>
            /// Rest is a text ENUM, so 'Sunday' must map to the member with that name, and NULL
            /// gives null.
            /// </summary>
            [SqlField]
            public DayOfWeek? Rest { get; set; }

            /// <summary>
            /// Code is stored as VARCHAR text and has to be converted into a Guid.
            /// </summary>
            [SqlField]
            public Guid Code { get; set; }

            /// <summary>
            /// This nested entity uses SqlEntity rather than SqlField and takes its values from the
            /// columns aliased with the City. prefix.
            /// </summary>
            [SqlEntity("dbclient", "entity_city", "Id")]
            public City City { get; set; }
        }

        /// <summary>
        /// It has no SqlEntity attribute, so mapping rows onto it throws MissingMemberException.
        /// </summary>
        public class Unmapped : ISqlEntity
        {
            [SqlField]
            public int Id { get; set; }
        }

        /// <summary>
        /// It is internal rather than private because TimeoutTests also builds this procedure
        /// class.
        /// </summary>
        [SqlProcedure("dbclient", "entity_person_list")]
        internal class ListPeople : ISqlProcedure<MySqlParameter>
        {
        }

        [Fact]
        public void MapsRowsOntoEntitiesAndNestedEntities()
        {
            using (SqlDataHandler handler = Db.Open(
                "CREATE OR REPLACE TABLE entity_city (Id INT, Name VARCHAR(20))",
                "CREATE OR REPLACE TABLE entity_person (person_id INT, Name VARCHAR(20), Age INT, city_id INT, Born INT, Rest ENUM('Sunday', 'Monday'), Code VARCHAR(40))",
                "INSERT INTO entity_city VALUES (7, 'Lyon')",
                "INSERT INTO entity_person VALUES (1, 'Ada', 36, 7, 3, 'Sunday', '0f8fad5b-d9cb-469f-a165-70867728950e'), (2, 'Bob', NULL, NULL, 0, NULL, '7c9e6679-7425-40de-944b-e07fc1f90ae7')",
                "CREATE OR REPLACE PROCEDURE entity_person_list() SELECT p.person_id, p.Name, p.Age, p.Born, p.Rest, p.Code, c.Id AS `City.Id`, c.Name AS `City.Name` "
                    + "FROM entity_person p LEFT JOIN entity_city c ON c.Id = p.city_id ORDER BY p.person_id"))
            {
                IList<Person> people = handler.ExecuteEntity<Person, MySqlParameter>(new ListPeople());

                Assert.Equal(2, people.Count);
                Assert.Equal((1, "Ada", (int?)36), (people[0].Id, people[0].Name, people[0].Age));
                Assert.Equal((DayOfWeek.Wednesday, (DayOfWeek?)DayOfWeek.Sunday), (people[0].Born, people[0].Rest));
                Assert.Equal(Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e"), people[0].Code);
                Assert.Equal((7, "Lyon"), (people[0].City.Id, people[0].City.Name));
                Assert.Equal((2, "Bob", (int?)null), (people[1].Id, people[1].Name, people[1].Age));
                // Bob's city_id is NULL, so the LEFT JOIN gives NULL City columns and City stays
                // null instead of holding an empty object.
                Assert.Null(people[1].City);

                // The same procedure fails for a type without SqlEntity, so the error comes from
                // the type and not from the query.
                Assert.Throws<MissingMemberException>(() => handler.ExecuteEntity<Unmapped, MySqlParameter>(new ListPeople()));
            }
        }

        [Fact]
        public void ConvertsEntitiesToADataTableAndBack()
        {
            DataTable table = SqlDataHandler.ConvertEntityToDataTable(new List<Person>
            {
                new Person { Id = 1, Name = "Ada", Age = 36 },
                new Person { Id = 2 }
            });

            // Column names follow SqlField: person_id for the renamed Id, and property names for
            // the rest.
            Assert.Equal(new[] { "person_id", "Name", "Age" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
            // A DataColumn cannot use Nullable<int>, so int? Age becomes an int column and null
            // values are stored as DBNull.
            Assert.Equal(typeof(int), table.Columns["Age"].DataType);
            Assert.Equal(DBNull.Value, table.Rows[1]["Name"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["Age"]);

            IList<Person> people = SqlDataHandler.ConvertDataTableToEntity<Person>(table);

            Assert.Equal(2, people.Count);
            Assert.Equal((1, "Ada", (int?)36), (people[0].Id, people[0].Name, people[0].Age));
            // DBNull cells come back as null for both the string and the int? property.
            Assert.Equal((2, (string)null, (int?)null), (people[1].Id, people[1].Name, people[1].Age));
        }
    }
}
