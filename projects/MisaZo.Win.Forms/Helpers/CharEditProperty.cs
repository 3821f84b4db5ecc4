/*
 * Edits char-typed properties: the editor is created only when the property type is char. A
 * CharacterUC is taken from a pool or created, placed at the container's origin, sized to the
 * container and loaded with the current char. The final callback writes the edited char back
 * through e.Value.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;

namespace MisaZo.Win.Forms.Helpers;
public class CharEditProperty {
  private readonly Stack<CharacterUC> _ucPool = new();

  public void TryEditProperty(EditPropertyEventArgs e) {
    e.TryEditProperty_Common(e => e == typeof(char), 
      type => {
        CharacterUC charUC = null;
        e.TryEditProperty_InContainerOrInFormByButton(form => {
        }, control => {
          charUC = _ucPool.PopOrCreate();
          control.Controls.Add(charUC);
          charUC.Location = new System.Drawing.Point(0, 0);
          charUC.Size = control.Size;
          // Unboxing requires e.Value to hold a boxed char; any other type throws
          // InvalidCastException.
          charUC.Value = (char)e.Value;
        }, () => {
          // Goes through the EditPropertyEventArgs setter, which throws if the property is
          // read-only.
          e.Value = charUC.Value;
        });
      });
  }
}
