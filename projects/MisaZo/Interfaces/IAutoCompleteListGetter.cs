/*
 * WCF service contract that takes a prefix and an optional entry count and returns T items, where
 * T must implement INamedObject.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace MisaZo.Interfaces;

[ServiceContract]
public interface IAutoCompleteListGetter<T> where T : INamedObject
{
    [OperationContract]
    IEnumerable<T> GetAutoCompleteList(string prefix, int? numEntries);
}
