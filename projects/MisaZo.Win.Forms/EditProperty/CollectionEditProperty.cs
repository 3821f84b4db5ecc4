/*
 * Handles properties whose type is a generic type implementing ICollection<>. Each one is shown as
 * a button labelled with an item count and a summary, and the button opens a CollectionForm for
 * the element type. Forms are kept in a stack pool: one is popped or created per edit, detached
 * from its owner and pushed back afterwards. EditCollection opens the same dialog directly from
 * the declared property type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MisaZo.Helpers;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Forms.Helpers;

namespace MisaZo.Win.Forms.EditProperty
{
  public class CollectionEditProperty
  {
    private readonly Stack<CollectionForm> _formPool = new Stack<CollectionForm>();

    public void TryEditProperty( EditPropertyEventArgs e )
    {

      EditPropertyHelper.TryEditProperty_Common( e,
        type => type.IsGenericType && type.GetGenericTypeDefinition().IsImplementationOf( typeof( ICollection<> ) ),
        type =>
        {
          EditPropertyHelper.TryEditProperty_ByButton( e,
            TryEditProperty_ByButton_ValueToString,
            () => TryEditProperty_ByButton_EditValue( e, type ) );
        } );
    }

    public void EditCollection( EditPropertyEventArgs e )
    {
      TryEditProperty_ByButton_EditValue( e, e.PropertyType );
    }

    protected virtual string TryEditProperty_ByButton_ValueToString( object value )
    {
      var v = (IEnumerable)value;
      var sb = new StringBuilder();
      sb.Append( v.Cast<Object>().Count() );
      sb.Append( " items - " );
      sb.AppendDelimited( v.Cast<Object>(), ", ", x =>
      {
        var s = x.ToString();
        // When ToString returns just the full type name, as object.ToString does by default, the
        // short type name is split at capital letters, joined with spaces and passed through
        // Capitalize.
        if( s == x.GetType().ToString() )
          s = x.GetType().Name.SplitByCaps().ToDelimitedString( " " ).Capitalize();
        sb.Append( s );
      } );
      return sb.ToString();
    }

    protected virtual void TryEditProperty_ByButton_EditValue( EditPropertyEventArgs e, Type type )
    {
      var form = _formPool.PopOrCreate();
      form.OwnerNestedControl = e.Owner;

      if( e.PropertyName != null )
      {
        form.Text = e.PropertyName;
      }
      else
        form.Text = e.PropertyType.Name;


      form.ReadOnly = e.ReadOnly;
      // The element type is the first generic argument of the property type, so EditCollection's
      // e.PropertyType must itself be a generic collection type. The form edits the collection in
      // place, so only a true result leads to the re-assignment.
      if( form.Edit( (IEnumerable)e.Value, type.GetGenericArguments()[0] ) )
      {
        e.Value = e.Value; // invoke property changed
      }

      // The owner link is cleared before the form goes back to the pool, so an idle pooled form
      // keeps no reference to the last editor.
      form.OwnerNestedControl = null;
      _formPool.Push( form );

    }

  }
}
