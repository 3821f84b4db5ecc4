/*
 * Event arguments that carry the original and edited documents to a ModificationStatusNeeded
 * handler, which can supply the Boolean answer through the base value-request arguments. There is
 * one version for ICloneable and one typed to T.
 */
using System;
using MisaZo.Events;

namespace MisaZo.Win.Forms.Types
{
  public class ModificationStatusNeededEventArgs : NeedValueEventArgs<Boolean>
  {
    public ModificationStatusNeededEventArgs(ICloneable original, ICloneable edited)
    {
      Original = original;
      Edited = edited;
    }

    public ICloneable Original { get; private set; }

    public ICloneable Edited { get; private set; }
  }

  public class ModificationStatusNeededEventArgs<T> : NeedValueEventArgs<Boolean>
  {
    public ModificationStatusNeededEventArgs(T original, T edited)
    {
      Original = original;
      Edited = edited;
    }

    public T Original { get; private set; }

    public T Edited { get; private set; }
  }
}
