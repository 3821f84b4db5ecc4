/*
 * Wraps another event's arguments under a name, so several inner events can share one outer event.
 */
using System;

namespace MisaZo.Win.Forms.Events;
public class NestedEventArgs : EventArgs {
    public NestedEventArgs(string name, EventArgs e) {
        this.Name = name;
        this.Args = e;
    }

    public string Name { get; private set; }
    public EventArgs Args { get; private set; }
}
