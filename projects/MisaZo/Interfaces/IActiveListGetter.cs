/*
 * WCF service contract with one operation that returns a sequence of T.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace MisaZo.Interfaces;

[ServiceContract]
public interface IActiveListGetter<T>
{
    [OperationContract]
    IEnumerable<T> GetActiveList();
}
