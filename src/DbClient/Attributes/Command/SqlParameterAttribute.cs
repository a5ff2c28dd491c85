/*
 * Marks a property as a command parameter. It carries the name, DbType and direction that
 * SqlDataHandler's procedure-based CreateCommand copies onto each parameter it builds from that
 * property.
 */
using System;
using System.Data;
using GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Command;

namespace GALRIVAN.Data.SQL.DbClient.Attributes.Command
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class SqlParameterAttribute : Attribute, ISqlParameterAttribute
    {
        public string ParameterName { get; private set; } = string.Empty;

        public DbType DbType { get; private set; } = DbType.String;

        public ParameterDirection Direction { get; private set; } = ParameterDirection.Input;

        /// <summary>
        /// The two-argument form sets Direction to Input, so only output or return parameters need
        /// the third argument.
        /// </summary>
        public SqlParameterAttribute(string parameterName, DbType dbType) : this(parameterName, dbType, ParameterDirection.Input)
        {
        }

        public SqlParameterAttribute(string parameterName, DbType dbType, ParameterDirection direction)
        {
            ParameterName = parameterName;
            DbType = dbType;
            Direction = direction;
        }
    }
}
