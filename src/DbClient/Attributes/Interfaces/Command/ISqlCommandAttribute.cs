/*
 * Read-only contract for the command type and text that command attributes expose.
 */
using System.Data;

namespace GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Command
{
    internal interface ISqlCommandAttribute
    {
        CommandType CommandType { get; }

        string CommandText { get; }
    }
}
