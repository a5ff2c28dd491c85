/*
 * Empty marker interface implemented by the entity classes mapped from query rows.
 */
namespace GALRIVAN.Data.SQL.DbClient.Entity
{
    public interface ISqlEntity
    {
    }
}
