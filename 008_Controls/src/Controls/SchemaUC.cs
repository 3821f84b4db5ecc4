using MisaZo.Types;
using MisaZo.Win.Forms;
using MisaZo.Win.Settings;

using TELLAVEL.Databases.Objects;

using TELLAVEL.GoodSql.Business;
using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Util.Types;
using TELLAVEL.GoodSql.Win.Forms.Sql;
using TELLAVEL.GoodSql.Data.Objects;
using TELLAVEL.GoodSql.Win.Properties;

namespace TELLAVEL.GoodSql.Controls;

public partial class SchemaUC: DBObjectUserControlBase
{

}
