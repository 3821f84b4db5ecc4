/*
 * Search result shape holding items plus an optional total row count and start row; the generic
 * form hides the untyped Items with a typed array.
 */
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;

namespace MisaZo.Interfaces;

public interface IEntitySearchResponse
{
    IEnumerable Items { get; }
    int? TotalNumRows { get; }
    int? ActualStartRow { get; }
}

public interface IEntitySearchResponse<out T> : IEntitySearchResponse
{
    new T[] Items { get; }
}
