/*
 * Contract for attributes that name a database object by schema and name.
 */
using System;

namespace GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Object.Base
{
    public interface ISqlObjectAttribute : ISqlAttribute
    {
        string Schema { get; }

        string Name { get; }
    }
}
