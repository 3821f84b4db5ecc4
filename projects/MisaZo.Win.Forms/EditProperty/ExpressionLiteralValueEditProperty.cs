/*
 * Claims every property declared as Object and edits it with a pooled AnyPrimitiveUC, writing each
 * change back to the property.
 */
using System;
using System.Collections.Generic;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.EditProperty
{
  public class ExpressionLiteralValueEditProperty
  {
    readonly Stack<AnyPrimitiveUC> _pool = new Stack<AnyPrimitiveUC>();

    public void TryEditProperty( EditPropertyEventArgs e )
    {
      if( e.PropertyType == typeof( Object ) )
      {
        // Handled is set before any container check, so every Object-typed property is taken by
        // this editor.
        e.Handled = true;
        AnyPrimitiveUC anyPrimitiveValueUC = null;
        EventHandler anyPrimitiveValueUC_ValueChanged = ( s_, e_ ) => { e.Value = anyPrimitiveValueUC.Value; };

        EditPropertyHelper.TryEditProperty_Control( e, ControlPool<AnyPrimitiveUC>.Default,
          c =>
          {
          },
          c =>
          {
            anyPrimitiveValueUC = c;
            anyPrimitiveValueUC.Value = e.Value;
            // The handler is attached after the initial Value is set, so that assignment is not
            // handled as a user edit.
            anyPrimitiveValueUC.ValueChanged += anyPrimitiveValueUC_ValueChanged;

          }, () =>
          {
            anyPrimitiveValueUC.ValueChanged -= anyPrimitiveValueUC_ValueChanged;
          } );
      }
    }
  }
}
