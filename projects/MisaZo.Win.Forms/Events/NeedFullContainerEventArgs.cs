/*
 * Holds a container control with optional load and save callbacks. NeedFullContainerEventArgs
 * requests such a holder as its value.
 */
using System;
using System.Windows.Forms;
using MisaZo.Events;

namespace MisaZo.Win.Forms.Events;


public class ExpressionFullContainer {
    /// <summary>
    /// Both callbacks default to null, so callers must check them before invoking.
    /// </summary>
    public ExpressionFullContainer(Control container, Action load=null, Action save=null) {
        Container = container;
        this.Load = load;
        this.Save = save;
    }
    public Control Container { get; private set; }
    public Action Load { get; private set; }
    public Action Save { get; private set; }

}

public class NeedFullContainerEventArgs : NeedValueEventArgs< ExpressionFullContainer> {
}
