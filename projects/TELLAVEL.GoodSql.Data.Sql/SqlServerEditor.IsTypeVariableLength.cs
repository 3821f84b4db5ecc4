/*
 * Exposes the shared SQL Server check for whether a system type takes a length, as an editor
 * member.
 */
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Data.Interfaces;

namespace TELLAVEL.GoodSql.Data.Sql;

public partial class SqlServerEditor : Base, IDatabaseEditor
{
    #region IDatabaseEditor Members

    public bool IsTypeVariableLength(SystemType systemType)
    {
        return Sql.IsTypeVariableLength(systemType);
    }

    #endregion
}
