/*
 * Wraps a population task so callers can await its completion through Wait.
 */
using System;
using System.Threading.Tasks;

namespace MisaZo.Win.Forms.Types
{
  public class NodePopulation
  {
    private readonly Task _task;

    public NodePopulation(Task task)
    {
      _task = task;
    }

    public async Task Wait()
    {
      await _task;
    }
  }
}
