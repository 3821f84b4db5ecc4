/*
 * Lets handlers offer preset string choices. By default, the string stays editable even when
 * options are given.
 */
using System;

namespace MisaZo.Win.Forms.Events;
public class NeedLiteralStringOptionsEventArgs : EventArgs {
    public NeedLiteralStringOptionsEventArgs() {
        StringEditableWithOptions = true;
    }
    public string[] StringOptions { get; set; }
    public bool StringEditableWithOptions { get; set; }
}
