/*
 * Mouse event arguments that also carry the index of the tab under the pointer.
 */
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Events;
public class TabControlMouseEventArgs : MouseEventArgs {
  public TabControlMouseEventArgs(MouseButtons mouseButtons, int clicks, int x, int y, int delta, int tabIndex) 
    : base(mouseButtons, clicks, x, y, delta) {
    TabIndex = tabIndex;
  }

  public int TabIndex { get; private set; }
}
