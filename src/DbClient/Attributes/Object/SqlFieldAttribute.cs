/*
 * Marks a property as mapped to a column. An empty or whitespace FieldName makes SqlDataHandler
 * fall back to the property's own name.
 */
using GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Command;
using GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Object;
using GALRIVAN.Data.SQL.DbClient.Attributes.Object.Base;

namespace GALRIVAN.Data.SQL.DbClient.Attributes.Object
{
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
    public sealed class SqlFieldAttribute : SqlAttribute, ISqlFieldAttribute
    {
        /// <summary>
        /// Inside nested entities the handler prefixes this name with the path of property names,
        /// giving for example "Customer.Name".
        /// </summary>
        public string FieldName { get; private set; } = string.Empty;

        public SqlFieldAttribute() : this(string.Empty)
        {

        }

        public SqlFieldAttribute(string fieldName)
        {
            FieldName = fieldName;
        }
    }
}
