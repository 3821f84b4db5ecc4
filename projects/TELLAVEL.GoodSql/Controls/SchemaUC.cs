using MisaZo.Types;
using MisaZo.Win.Forms;
using MisaZo.Win.Settings;

using TELLAVEL.Databases.Objects;

using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Win.Forms.Sql;

namespace TELLAVEL.GoodSql.Controls;

public partial class SchemaUC: DBObjectUserControlBase
{

}
