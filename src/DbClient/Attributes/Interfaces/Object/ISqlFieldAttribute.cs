/*
 * Attribute contract exposing the field name that a property maps to.
 */
using GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Object.Base;

namespace GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Object
{
    public interface ISqlFieldAttribute : ISqlAttribute
    {
        string FieldName { get; }
    }
}
