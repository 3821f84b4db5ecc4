/*
 * Exercises DateTime plus DaySpan, which resolves to DaySpan's operator and yields DateTime.
 */
using System;

namespace MisaZo.Types
{
  internal class __SyntaxTester
  {
    void foo()
    {
      var now = DateTime.Now;
      var span = new DaySpan(1);

      var res = now + span;
    }
  }
}
