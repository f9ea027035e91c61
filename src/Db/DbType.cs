/*
 * Enumerates three database kinds with fixed numeric values starting at zero.
 */
namespace ZalneNex.Db
{
    public enum DbType
    {
        Sql = 0,
        OleSql = 1,
        OleAccess = 2,
    }
}
