/*
 * Marks an entity class, or a property that holds a nested entity, with a schema, name and
 * primary-key column. The parameterless form leaves all three empty.
 */
using GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Command;
using GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Object;
using GALRIVAN.Data.SQL.DbClient.Attributes.Object.Base;

namespace GALRIVAN.Data.SQL.DbClient.Attributes.Object
{
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Property, AllowMultiple = false)]
    public sealed class SqlEntityAttribute : SqlAttribute, ISqlEntityAttribute
    {
        public string Schema { get; private set; } = string.Empty;

        public string Name { get; private set; } = string.Empty;

        /// <summary>
        /// On a nested-entity property, MapEntityFromDataRow builds the child only when the column
        /// "&lt;prefix&gt;&lt;Property&gt;.&lt;PrimaryKey&gt;" exists and is not DBNull. Empty or
        /// whitespace means the child is always built.
        /// </summary>
        public string PrimaryKey { get; private set; } = string.Empty;

        public SqlEntityAttribute() : this(string.Empty, string.Empty, string.Empty)
        {

        }

        public SqlEntityAttribute(string schema, string name, string primaryKey)
        {
            Schema = schema;
            Name = name;
            PrimaryKey = primaryKey;
        }
    }
}
