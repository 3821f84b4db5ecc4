/*
 * Edits DateTime and DateTime? properties with a pooled DateTimePicker that writes every value
 * change back to the property. The static constructor runs once per type and puts Text in the
 * ExcludeResetProperties list of the shared DateTimePicker pool. The display format comes from the
 * property name's suffix.
 */
using System;
using System.Windows.Forms;
using MisaZo.Helpers;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.EditProperty
{
  public class DateTimeEditProperty
  {
    static DateTimeEditProperty()
    {
      ControlPool<DateTimePicker>.Default.ExcludeResetProperties = new string[] { nameof( DateTimePicker.Text ) };
    }


    public void TryEditProperty( EditPropertyEventArgs e )
    {
      EditPropertyHelper.TryEditProperty_Common( e, type => type.GetTypeOrNullableType() == typeof( DateTime ),
        type =>
        {
          DateTimePicker dateTimePicker = null;
          EventHandler dateTimePicker_ValueChanged = ( s_, e_ ) => { e.Value = dateTimePicker.Value; };

          EditPropertyHelper.TryEditProperty_Control( e, ControlPool<DateTimePicker>.Default,
            dtp =>
            {
            },
            dtp =>
            {
              dateTimePicker = dtp;
              dateTimePicker.Location = new System.Drawing.Point( 0, 0 );
              // Names ending in "Date" show the date only and names ending in "DT" add the time.
              // Any other name keeps the picker's current Format. PropertyName must not be null
              // here.
              if( e.PropertyName.EndsWith( "Date" ) )
              {
                dateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
                dateTimePicker.CustomFormat = "yyyy-MMM-dd";
              }
              else if( e.PropertyName.EndsWith( "DT" ) )
              {
                dateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
                dateTimePicker.CustomFormat = "yyyy-MMM-dd HH:mm:ss";
              }



              // The value is clamped into [MinDate, MaxDate], because DateTimePicker throws
              // ArgumentOutOfRangeException for a Value outside that range.
              if( !Object.Equals( e.Value, null ) )
                dateTimePicker.Value = FlowHelper.Min( dateTimePicker.MaxDate, FlowHelper.Max( dateTimePicker.MinDate, (DateTime)e.Value ) );

              dateTimePicker.ValueChanged += dateTimePicker_ValueChanged;

              // For a null value the handler is called once by hand, so the property takes the
              // date the picker is showing instead of staying null.
              if( Object.Equals( e.Value, null ) )
              {
                dateTimePicker_ValueChanged.Invoke( null, null );
              }


            },
            () =>
            {
              dateTimePicker.ValueChanged -= dateTimePicker_ValueChanged;
            } );
        } );
    }
  }
}
