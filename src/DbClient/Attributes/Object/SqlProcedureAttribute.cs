/*
 * Marks a procedure class with a schema and name, and always runs it as a StoredProcedure command.
 */
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Attributes.Command.Base;
using GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Command;
using GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Object;

namespace GALRIVAN.Data.SQL.DbClient.Attributes.Object
{
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
    public sealed class SqlProcedureAttribute : SqlCommandAttribute, ISqlProcedureAttribute
    {
        public string Schema { get; private set; } = string.Empty;

        public string Name { get; private set; } = string.Empty;

        /// <summary>
        /// CommandText joins both parts with a dot, so schema "dbo" and name "GetUsers" give
        /// "dbo.GetUsers", and an empty schema gives ".GetUsers".
        /// </summary>
        public SqlProcedureAttribute(string schema, string name) : base(CommandType.StoredProcedure, schema + "." + name)
        {
            Schema = schema;
            Name = name;
        }
    }
}
