using TELLAVEL.Databases.Objects;
using MisaZo.Enums;

namespace TELLAVEL.GoodSql.Data.Sql
{
    /// <summary> Reads a T-SQL type: its name, then a length ("max" for -1) and a scale in brackets where given. </summary>
    public class TypeParser : Parser
    {
        public TypeDefinition Parse(string query, ref int position)
        {
            // The name is lower-cased. For example, "NVARCHAR(max)" gives nvarchar with MaxLength
            // -1, and "decimal(18,2)" gives MaxLength 18 and Precision 2.
            var name = Read(query, Direction.Forward, ref position) ?? throw ThrowNoToken();
            var result = new TypeDefinition(new SystemType(name.Text.ToLower()));
            if (Expect(query, "(", ref position))
            {
                var length = Read(query, Direction.Forward, ref position) ?? throw ThrowNoToken();
                result.MaxLength = length.Text == "max" ? -1 : int.Parse(length.Text);
                if (Expect(query, ",", ref position))
                    result.Precision = int.Parse((Read(query, Direction.Forward, ref position) ?? throw ThrowNoToken()).Text);
                ExpectOrThrow(query, ")", ref position);
            }
            return result;
        }
    }

    /// <summary> Where in a statement an expression stands, which decides how it is read. </summary>
    public enum ContextType
    {
        Select,
        SelectTop,
        From,
        Where,
        InsertInto,
        In,
    }
}
