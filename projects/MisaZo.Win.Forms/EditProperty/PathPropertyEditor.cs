/*
 * Edits string path properties with a pooled PathUC. The caller's load action configures the
 * control after the current path is set and before the change handler is attached. Each
 * ValueChanged writes the sender's Value back to the property.
 */
using System;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.EditProperty
{
  public class PathPropertyEditor
  {
    public void EditProperty( EditPropertyEventArgs e, Action<Controls.PathUC> load )
    {
      Controls.PathUC pathUC = null;
      EventHandler pathUC_ValueChanged = ( object s_, EventArgs e_ ) => this.pathUC_ValueChanged( s_, e_, e );
      EditPropertyHelper.TryEditProperty_Control( e, ControlPool<Controls.PathUC>.Default, null,
        p =>
        {
          pathUC = p;
          // The stored value must be a string or null for this cast.
          pathUC.Value = (string)e.Value;
          load( pathUC );
          pathUC.ValueChanged += pathUC_ValueChanged;

        }, () =>
        {
          pathUC.ValueChanged -= pathUC_ValueChanged;
        } );
    }
    private void pathUC_ValueChanged( object sender, EventArgs e, EditPropertyEventArgs editPropertyEventArgs )
    {
      editPropertyEventArgs.Value = ( (Controls.PathUC)sender ).Value;
    }
  }
}
