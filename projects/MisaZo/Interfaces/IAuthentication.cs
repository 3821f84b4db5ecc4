/*
 * WCF service contract with three login operations, each returning a Guid, plus Logout; the
 * contract is tagged with ServiceFaultContract naming SessionFault.
 */
using System;
using System.ServiceModel;

using MisaZo.Attributes;
using MisaZo.Faults;


namespace MisaZo.Interfaces;

[ServiceContract]
[ServiceFaultContract(typeof(SessionFault))]
public interface IAuthentication
{
    [OperationContract]
    Guid LoginWindows();

    [OperationContract]
    Guid LoginClaims(String token);

    [OperationContract]
    Guid LoginFake(String username);

    [OperationContract]
    void Logout();
}
