/*
 * Begins a database transaction on the given connection at construction and ties it to the base
 * Transaction. Commit and Rollback run the base behaviour first and the database operation second.
 */
using System.Data;

namespace MisaZo.Types
{
    public class DatabaseTransaction : Transaction
    {
        public DatabaseTransaction(IDbConnection connection)
        {
            this.Connection = connection;
            this.Transaction = connection.BeginTransaction();
        }

        public IDbConnection Connection { get; private set; }

        public IDbTransaction Transaction { get; private set; }

        public override void Commit()
        {
            base.Commit();
            Transaction.Commit();
        }

        public override void Rollback()
        {
            base.Rollback();
            Transaction.Rollback();
        }
    }
}
