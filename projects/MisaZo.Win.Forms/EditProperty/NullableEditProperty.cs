/*
 * Edits Nullable<T> properties with a "Null" check box on the left and a pooled PanelEx filling
 * the rest of the host. The underlying T is edited inside the panel by a nested
 * EditPropertyEventArgs passed to EditPropertyHelper.TryEditProperty. While the box is checked the
 * property is null and the panel is disabled. Unchecking it restores the nested editor's last
 * value.
 */
using System;
using System.Windows.Forms;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.EditProperty
{
  public class NullableEditProperty
  {
    public void TryEditProperty( EditPropertyEventArgs e )
    {
      EditPropertyHelper.TryEditProperty_Common( e, type => type.IsNullable(), type =>
      {

        CheckBox checkBox = null;
        Controls.PanelEx panel = null;
        EditPropertyEventArgs nestedEA = null;
        EventHandler checkBox_CheckStateChanged = ( s_, e_ ) =>
        {
          // nestedEA.Value holds the last value the inner editor produced, so switching Null off
          // brings that value back.
          e.Value = checkBox.Checked ? null : nestedEA.Value;
          panel.Enabled = !checkBox.Checked;
        };

        EditPropertyHelper.TryEditProperty_Control( e, ControlPool<CheckBox>.Default, cb =>
        {
        },
        cb =>
        {
          checkBox = cb;
          checkBox.Location = new System.Drawing.Point( 0, 0 );
          checkBox.ThreeState = false;
          checkBox.AutoSize = true;
          checkBox.Text = "Null";
          checkBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

          panel = ControlPool<Controls.PanelEx>.Default.PopOrCreate();
          // The panel goes into FieldControl when there is one, and otherwise into
          // ContainerControl.
          var control = e.FieldControl ?? e.ContainerControl;
          control.Controls.Add( panel ); // add the control 
          
          panel.Location = new System.Drawing.Point( checkBox.Width, 0 ); // size it to take up the remaining space
          // With a host 200 wide and a check box 50 wide, the panel starts at x = 50 and is 150
          // wide.
          panel.Size = new System.Drawing.Size( control.Width - checkBox.Width, control.Height );
          panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

          // Checked is set before the handler is attached, so loading does not fire a write-back.
          checkBox.Checked = Object.Equals( e.Value, null );
          panel.Enabled = !checkBox.Checked;

          checkBox.CheckStateChanged += checkBox_CheckStateChanged;

          // The nested arguments use the panel as host, T as the type and the same starting value.
          // Their setter forwards a value to the outer property only while Null is unchecked.
          nestedEA = new EditPropertyEventArgs( e.Owner, panel, null, e.Container, e.PropertyName, e.PropertyType.GetGenericArguments()[0], e.Value, v => { if( !checkBox.Checked ) e.Value = v; } );
          EditPropertyHelper.TryEditProperty( nestedEA );


        },
        () =>
        {
          checkBox.CheckStateChanged -= checkBox_CheckStateChanged;
          // The panel is returned to its pool after the handler is detached.
          ControlPool<Controls.PanelEx>.Default.Push( panel );
        } );
      } );
    }

  }

}
