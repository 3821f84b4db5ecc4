/*
 * Turns database object metadata into T-SQL text fragments and reads object kind and name back out
 * of module definition text. Type, MaxLengthForUI and the IsType helpers share the two type-name
 * sets, which decide whether a type gets a length or precision suffix. GetProgObjectName applies a
 * regex built from Rgx patterns to a CREATE statement and reads its named groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Objects;
using MisaZo.Helpers;
using static MisaZo.Helpers.RegexHelper;

namespace TELLAVEL.GoodSql.Data.Sql
{
    public class Sql
    {
        private static readonly HashSet<string> _variableLengthTypes = new HashSet<string>
        {
            "char",
            "varchar",
            "binary",
            "varbinary",
            "nchar",
            "nvarchar"
        };
        private static readonly HashSet<string> _precisionTypes = new HashSet<string>
        {
            "decimal",
            "numeric"
        };
        /// <summary>
        /// Like Rgx.IdentifierMaybeSchemaQualified but preceded by the CREATE keyword and without
        /// the trailing check for a third dotted part; with IgnoreCase, "create proc" matches as
        /// well.
        /// </summary>
        private static readonly Regex _rgxFixSqlModuleNameInDefinition = new Regex(
            Rgx.CreateProgObjectKeyword + OneOrMore(@"\s")
            + ZeroOrOne(RegexHelper.Group(RegexHelper.Group(TELLAVEL.GoodSql.Data.Sql.Rgx.Identifier, "Schema") + ZeroOrMore(@"\s") + Text(".") + ZeroOrMore(@"\s")))
            + RegexHelper.Group(TELLAVEL.GoodSql.Data.Sql.Rgx.Identifier, "Name"),
            RegexOptions.IgnoreCase
        );

        public static string Type(TypeDefinition typeWithLength)
        {
            // A suffix is added for types in either set, so decimal and numeric use MaxLength as
            // their first number; e.g. nvarchar with MaxLength 50 gives "NVARCHAR(50)", decimal
            // with 18 and Precision 2 gives "DECIMAL(18, 2)", and MaxLength -1 gives "(MAX)".
            StringBuilder sb = new StringBuilder(typeWithLength.Type.Name.ToUpper());
            if (IsTypeVariableLength(typeWithLength.Type))
            {
                if (typeWithLength.MaxLength != null)
                {
                    sb.Append("(");
                    if (typeWithLength.MaxLength == -1)
                        sb.Append("MAX");
                    else
                    {
                        sb.Append(typeWithLength.MaxLength);
                        if (typeWithLength.Precision != null)
                        {
                            sb.Append(", ");
                            sb.Append(typeWithLength.Precision);
                        }
                    }
                    sb.Append(")");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Names are looked up as given, without lower-casing, and the default HashSet comparer is
        /// case-sensitive, so only lower-case names hit the sets; e.g. nvarchar with 100 returns
        /// 50, varchar with 100 returns 100, decimal returns precision, and int returns 0.
        /// </summary>
        public static int MaxLengthForUI(int maxLength, int precision, SystemType type)
        {
            // if type is nvarchar, then max length is twice as big
            if (_variableLengthTypes.Contains(type.Name))
            {
                if (maxLength == -1)
                    // reports max length is MAX
                    return -1;
                else if (type.Name.StartsWith("n", StringComparison.InvariantCultureIgnoreCase))
                    return maxLength / 2;
                else
                    return maxLength;
            }
            else if (_precisionTypes.Contains(type.Name))
            {
                return precision;
            }
            else
                return 0;
        }

        public static object Nullable(bool p)
        {
            return p ? "NULL" : "NOT NULL";
        }

        /// <summary>
        /// Parts are joined with "." and not bracket-quoted: database "db", schema "dbo", name "T"
        /// gives "db.dbo.T", or "dbo.T" when database is false, and just "T" when Schema is null.
        /// </summary>
        public static string SchemaQualifiedName(SecureObjectBase obj, bool database = true)
        {
            StringBuilder sb = new StringBuilder();
            if (obj.Schema != null)
            {
                if (obj.Schema.Database != null)
                {
                    if (database)
                    {
                        sb.Append(obj.Schema.Database.Name);
                        sb.Append(".");
                    }
                }
                sb.Append(obj.Schema.Name);
                sb.Append(".");
            }
            sb.Append(obj.Name);
            return sb.ToString();
        }

        public static bool IsTypeVariableLength(SystemType type)
        {
            // Names are lower-cased here, so "NVARCHAR" and "Decimal" are recognized.
            return _variableLengthTypes.Contains(type.Name.ToLower()) || _precisionTypes.Contains(type.Name.ToLower());
        }

        public static bool IsTypeVariablePrecision(SystemType type)
        {
            return _precisionTypes.Contains(type.Name.ToLower());
        }

        public static ProgObjectBase GetProgObjectName(string text)
        {
            // Match finds the first CREATE statement anywhere in the text; on no match every group
            // value is empty, so the default branch throws NotImplementedException.
            Match m = _rgxFixSqlModuleNameInDefinition.Match(text);
            ProgObjectBase obj;
            switch (m.Groups["ProgObjectType"].Value.ToLower())
            {
                case "procedure":
                case "proc":
                    obj = new StoredProc();
                    break;
                case "view":
                    obj = new View();
                    break;
                case "function":
                    obj = new Function();
                    break;
                case "trigger":
                    obj = new Trigger();
                    break;
                default:
                    throw new NotImplementedException();
            }
            // TrimStart and TrimEnd drop every leading "[" and trailing "]", turning "[My Proc]"
            // into "My Proc".
            obj.Name = m.Groups["Name"].Value.TrimStart('[').TrimEnd(']');
            // A Schema is created even when the text has no schema part; its Name is then the
            // empty Value of the unmatched group.
            obj.Schema = new Schema { Name = m.Groups["Schema"].Value.TrimStart('[').TrimEnd(']') };
            return obj;
        }
    }
}
