/*
 * Base for class-level attributes that fix how a command runs. Subclasses pass a CommandType and
 * CommandText through the protected constructor, and both stay read-only after construction.
 */
using System;
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Command;

namespace GALRIVAN.Data.SQL.DbClient.Attributes.Command.Base
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public abstract class SqlCommandAttribute : Attribute, ISqlCommandAttribute
    {
        public CommandType CommandType { get; private set; } = CommandType.StoredProcedure;

        public string CommandText { get; private set; } = string.Empty;

        protected SqlCommandAttribute(CommandType commandType, string commandText)
        {
            CommandType = commandType;
            CommandText = commandText;
        }
    }
}
