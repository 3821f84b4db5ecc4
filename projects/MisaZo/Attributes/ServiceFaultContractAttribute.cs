namespace MisaZo.Attributes;

using System;

/// <summary> Names the fault type that every operation of a service contract can return. </summary>
[AttributeUsage(AttributeTargets.Interface)]
public class ServiceFaultContractAttribute : Attribute
{
    /// <summary>
    /// detailType is the fault type every operation of the marked contract may return.
    /// </summary>
    public ServiceFaultContractAttribute(Type detailType)
    {
        DetailType = detailType;
    }

    public Type DetailType { get; }
}
