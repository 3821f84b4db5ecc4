/*
 * Settings for writing a type name with its generic arguments: delimiters for namespaces and
 * nested types, bracket strings, whether to add the assembly and whether to drop the arity suffix.
 */
namespace MisaZo.Types;

public class NameWithGenericsOptions
{
  public NameWithGenericsOptions()
  {
    NamespaceDelimiter = ".";
    NestedTypesDelimiter = "+";
    GenericsBracket = "<";
    // Empty by default, so argument names get no bracket of their own.
    GenericsArgumentBracket = "";
    IncludeAssembly = false;
    OmitGenericsBackTick = true;
  }

  public string NamespaceDelimiter { get; set; }
  public string NestedTypesDelimiter { get; set; }
  public string GenericsBracket { get; set; }
  public string GenericsArgumentBracket { get; set; }
  public bool IncludeAssembly { get; set; }
  public bool OmitGenericsBackTick { get; set; } // omits the "`1" part
}
