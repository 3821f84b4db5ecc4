/*
 * Handles properties whose type is a constructed IDictionary<,>, Dictionary<,>, IDictionaryTree<,>
 * or DictionaryTree<,>. The button is labelled with an entry count and the entries, and it opens a
 * DictionaryForm taken from a stack pool and pushed back after the edit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Interfaces;
using MisaZo.Types;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Forms.Helpers;

namespace MisaZo.Win.Forms.EditProperty
{
  public class DictionaryEditProperty
  {
    private readonly Stack<DictionaryForm> _formPool = new Stack<DictionaryForm>();

    public void TryEditProperty( EditPropertyEventArgs e )
    {

      EditPropertyHelper.TryEditProperty_Common( e,
        type => typeof( IDictionary<,> ).IsGenericDefinitionOf( type )
             || typeof( Dictionary<,> ).IsGenericDefinitionOf( type )
             || typeof( IDictionaryTree<,> ).IsGenericDefinitionOf( type )
             || typeof( DictionaryTree<,> ).IsGenericDefinitionOf( type ),
        type =>
        {
          EditPropertyHelper.TryEditProperty_ByButton( e,
            value => (((IEnumerable)value).Cast<Object>().Count() + " items - " + ((IEnumerable)value).Cast<Object>().ToDelimitedString( ", ", ( sb, o ) => sb.Append( o ) )),
            () =>
            {
              var form_ = _formPool.PopOrCreate();
              form_.OwnerNestedControl = e.Owner;
              if( e.PropertyName != null )
              {
                form_.Text = e.PropertyName;
              }
              else
                form_.Text = e.PropertyType.Name;


              // Key and value types are the first and second generic arguments. The dictionary is
              // edited in place, so a true result is signalled by assigning the same value again.
              if( form_.Edit( (IDictionary)e.Value, type.GetGenericArguments()[0], type.GetGenericArguments()[1] ) )
              {
                e.Value = e.Value; // invoke property changed
              }
              _formPool.Push( form_ );
            } );
        } );
    }
  }
}
