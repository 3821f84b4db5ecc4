namespace MisaZo.Attributes;

using System;

/// <summary> Marks a static class that holds the logic of members shared by several implementers. </summary>
[AttributeUsage(AttributeTargets.Class)]
public class LoMIAttribute : Attribute
{
}
