/*
 * Search request holding an optional row range, marked for serialization.
 */
namespace MisaZo.Types;

using System;

[Serializable]
public class EntitySearchRequest
{
  public Range<int>? RowsRange { get; set; }
}
