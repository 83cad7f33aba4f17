/*
 * Result codes for SQL calls, ending with mysql_size, their count.
 */
namespace CommonNamespace
{
	public enum tCode
	{
		sql_ok,
		sql_fail,
		sql_notfound,
		mysql_size
        
    }
}
