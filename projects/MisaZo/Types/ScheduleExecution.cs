/*
 * Pairs a Schedule with the time it last ran, and can copy both values from another instance.
 */
using System;

namespace MisaZo.Types
{
  public class ScheduleExecution
  {
    public ScheduleExecution() { }

    /// <summary>
    /// A null source throws NullReferenceException on the first property read.
    /// </summary>
    public ScheduleExecution(ScheduleExecution source)
    {
      Schedule = source.Schedule;
      LastRunDT = source.LastRunDT;
    }

    public Schedule Schedule { get; set; }
    public DateTime LastRunDT { get; set; }
  }
}
