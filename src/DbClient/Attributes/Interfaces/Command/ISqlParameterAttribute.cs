/*
 * Read-only contract for a parameter's name, DbType and direction, implemented by
 * SqlParameterAttribute.
 */
using System.Data;

namespace GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Command
{
    public interface ISqlParameterAttribute
    {
        string ParameterName { get; }

        DbType DbType { get; }

        ParameterDirection Direction { get; }
    }
}
