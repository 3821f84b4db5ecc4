/*
 * Four modes backed by int, valued implicitly from 0 for Off to 3 for On.
 */
namespace MisaZo.Enums {
  public enum XmlObjectIdsMode : int
  {
    Off,
    AutoRealTime,
    AutoUsingReflection,
    On
  }
}
