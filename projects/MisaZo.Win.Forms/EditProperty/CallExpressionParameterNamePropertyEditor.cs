/*
 * Edits the Name of a CallExpression.Parameter with a pooled combo box whose typed text is written
 * straight back to the edited value. Its drop-down lists the parameters of the enclosing call's
 * expression. The TextChanged handler is attached in the load callback and detached in the unload
 * callback, so a pooled combo box carries no handler into its next use.
 */
using System;
using System.Linq;
using MisaZo.Types.Expression;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.EditProperty
{
  public class CallExpressionParameterNamePropertyEditor : IPropertyEditor
  {
    public void TryEditProperty( EditPropertyEventArgs e )
    {
      if( !( e.Container is CallExpression.Parameter ) || e.PropertyName != nameof( CallExpression.Parameter.Name ) )
        return;

      ComboBoxEx comboBox = null;
      EventHandler comboBox_TextChanged = ( s_, e_ ) => { e.Value = comboBox.Text; };

      EditPropertyHelper.TryEditProperty_Control( e, ControlPool<ComboBoxEx>.Default,
        c =>
        {
          c.Location = new System.Drawing.Point( 0, 0 );
          c.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        },
        c =>
        {
          comboBox = c;
          comboBox.Size = comboBox.Parent.Size;

          // Text is filled before the handler is attached below, so loading the current value does
          // not write it back; a null value shows as empty text.
          comboBox.Text = ( e.Value ?? "" ).ToString();

          comboBox.Items.Clear();
          // The CallExpression is found two OwnerNestedControl levels above the owner. If any link
          // is null, is not an IEditControl, or its CurrentObject is not a CallExpression, the
          // list stays empty and only free text is offered.
          var ce = ( e.Owner?.OwnerNestedControl?.OwnerNestedControl as IEditControl )?.CurrentObject as CallExpression;
          if( ce is not null )
          {
            if( ce.Expression != null )
              comboBox.Items.AddRange( ce.Expression.Parameters.ToArray() );
          }

          comboBox.TextChanged += comboBox_TextChanged;
        },
        () =>
        {
          comboBox.TextChanged -= comboBox_TextChanged;
        } );
    }
  }
}
