/*
 * Empty marker for procedure classes, tied to an IDataParameter type with a parameterless
 * constructor.
 */
using System.Data;

namespace GALRIVAN.Data.SQL.DbClient.Entity
{
    public interface ISqlProcedure<TDataParameterDriver> where TDataParameterDriver : IDataParameter, new()
    {
    }
}
