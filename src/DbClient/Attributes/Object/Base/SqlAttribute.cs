/*
 * Common base for the mapping attributes. It holds no data, and SqlDataHandler matches the exact
 * derived attribute types rather than this base.
 */
using System;
using GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Object.Base;

namespace GALRIVAN.Data.SQL.DbClient.Attributes.Object.Base
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class SqlAttribute : Attribute, ISqlAttribute
    {
        public SqlAttribute()
        {
        }
    }
}
