/*
 * Carries a page of search results as a typed array with an optional total row count and start
 * row. The non-generic interface exposes the same array as IEnumerable.
 */
namespace MisaZo.Types;
using System;
using System.Collections;
using Interfaces;

[Serializable]
public class EntitySearchResponse<T> : IEntitySearchResponse<T>
{
  public EntitySearchResponse() { }

  public EntitySearchResponse(T[] items, int? totalNumRows = null, int? actualStartRow = null)
  {
    Items = items;
    TotalNumRows = totalNumRows;
    ActualStartRow = actualStartRow;
  }

  public T[] Items { get; set; }
  public int? TotalNumRows { get; set; }
  public int? ActualStartRow { get; set; }

  IEnumerable IEntitySearchResponse.Items => Items;
}
