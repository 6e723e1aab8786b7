/*
 * Chooses the driver DataManager.Connect uses: MySqlConnection or SqlConnection.
 */
namespace DorveDex
{
    public enum DBType
    {
        MySQL,
        MSSQL,
    }
}
