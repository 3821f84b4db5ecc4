/*
 * Sort specification: one field name and the direction to sort it.
 */
namespace MisaZo.Types;

using System;

[Serializable]
public class Order
{
  public Order()
  {
  }

  public string Field { get; set; }
  public Enums.Direction Direction { get; set; }
}
