using System.Data;
using System.Data.SqlClient;

namespace SimpleSql
{
    /// <summary>
    /// 独占一个连接的事务，提交、回滚或释放时关闭该连接
    /// </summary>
    public class SqlServerTransaction : IDbTransaction
    {
        public SqlServerTransaction(IDbConnection connection)
        {
            Connection = connection;
            // The connection must already be open and be a SqlConnection; otherwise
            // BeginTransaction or the cast throws.
            Transaction = (SqlTransaction)connection.BeginTransaction();
        }
        public SqlTransaction Transaction { get; }
        public IDbConnection Connection { get; }
        public IsolationLevel IsolationLevel
        {
            get
            {
                return Transaction.IsolationLevel;
            }
        }
        public void Commit()
        {
            Transaction.Commit();
            Connection.Close();
        }
        public void Rollback()
        {
            Transaction.Rollback();
            Connection.Close();
        }
        public void Dispose()
        {
            Transaction.Dispose();
            Connection.Close();
        }
        /// <summary>
        /// 命令所用的 SqlTransaction
        /// </summary>
        public static SqlTransaction GetSqlTransaction(IDbTransaction transaction)
        {
            // Accepts this wrapper or a bare SqlTransaction; null or any other transaction type
            // gives null.
            return (transaction as SqlServerTransaction)?.Transaction ?? transaction as SqlTransaction;
        }
    }
}
