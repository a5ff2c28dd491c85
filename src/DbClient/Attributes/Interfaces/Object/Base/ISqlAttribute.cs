/*
 * Base attribute contract, with no members, shared by the attribute interfaces.
 */
namespace GALRIVAN.Data.SQL.DbClient.Attributes.Interfaces.Object.Base
{
    public interface ISqlAttribute
    {
    }
}
