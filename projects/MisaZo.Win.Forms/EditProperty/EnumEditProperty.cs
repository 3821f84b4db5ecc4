/*
 * Edits enum and nullable-enum properties. An enum without [Flags] gets a pooled drop-down list of
 * its values. A [Flags] enum gets a pooled FlowLayoutPanel with one pooled CheckBox per value of
 * Enum.GetValues. For flags, each box starts checked when all of its bits are set in the current
 * value. Any toggle rebuilds the whole value by OR-ing the bits of every checked box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.EditProperty
{
  public class EnumEditProperty
  {
    public void TryEditProperty( EditPropertyEventArgs e )
    {
      EditPropertyHelper.TryEditProperty_Common( e, type => type.GetTypeOrNullableType().IsEnum, type =>
      {
        EditProperty( e, type );
      } );
    }

    private void EditProperty( EditPropertyEventArgs e, Type type )
    {
      if( type.GetCustomAttributesCached( typeof( FlagsAttribute ), true ).Length > 0 )
      {
        EditProperty_Multiple( e, type );
      }
      else
      {
        EditProperty_Single( e, type );
      }
    }

    private void EditProperty_Single( EditPropertyEventArgs e, Type type )
    {
      ComboBoxEx comboBox = null;

      // Only the item list is filled here; no selection or change handler is set in these
      // callbacks, so both are left to TryEditProperty_Control_ComboBox.
      EditPropertyHelper.TryEditProperty_Control_ComboBox( e, ControlPool<ComboBoxEx>.Default,
        cb =>
        {
        },
        cb =>
        {
          comboBox = cb;
          comboBox.Location = new System.Drawing.Point( 0, 0 );
          // DropDownList lets the user pick only listed enum values and not type free text.
          comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
          comboBox.Size = comboBox.Parent.Size;
          comboBox.Items.Clear();
          comboBox.Items.AddRange( Enum.GetValues( type.GetTypeOrNullableType() ).Cast<Object>().ToArray() );
        },
        () =>
        {
        } );


    }

    private void EditProperty_Multiple( EditPropertyEventArgs e, Type type )
    {
      FlowLayoutPanel panel = null;
      // Shared by the closures of one edit session: every toggle reads all boxes in this list to
      // recompute the value.
      List<CheckBox> checkBoxes = new List<CheckBox>();

      EditPropertyHelper.TryEditProperty_Control( e, ControlPool<FlowLayoutPanel>.Default, null,
        p =>
        {
          panel = p;
          EditProperty_Multiple_Load( e, type, panel, checkBoxes );
        }, () =>
        {
          // Clearing the panel on unload removes the option check boxes that were added to it.
          panel.Controls.Clear();
        } );
    }

    private void EditProperty_Multiple_Load( EditPropertyEventArgs e, Type type, FlowLayoutPanel panel, List<CheckBox> checkBoxes )
    {
      panel.FlowDirection = FlowDirection.LeftToRight;
      panel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      panel.Width = panel.Parent.Width;
      // The current value is read as an int, so each option can be tested bitwise against it.
      var intValue = (int)Convert.ChangeType( e.Value, typeof( int ) );
      var options = Enum.GetValues( type.GetTypeOrNullableType() ).Cast<Object>().ToArray();

      panel.Controls.Clear();

      foreach( var option in options )
      {
        EditProperty_Multiple_Load_OneOption( e, type, panel, checkBoxes, intValue, option );
      }
    }

    private void EditProperty_Multiple_Load_OneOption( EditPropertyEventArgs e, Type type, FlowLayoutPanel panel, List<CheckBox> checkBoxes, int intValue, object option )
    {
      var optionValue = (int)Convert.ChangeType( option, typeof( int ) );

      var checkBox = ControlPool<CheckBox>.Default.PopOrCreate();

      checkBox.Tag = option;
      checkBox.Text = option.ToString();


      panel.Controls.Add( checkBox );
      // With values 1 and 2 and a current value of 3, both boxes are checked, since 3 & 1 == 1 and
      // 3 & 2 == 2. A zero-valued member is always checked, because x & 0 == 0.
      checkBox.Checked = ( intValue & optionValue ) == optionValue;


      // The handler is attached after Checked is set, so the initial state does not write the
      // value back.
      EventHandler checkBox_CheckedChanged = ( s_, e_ ) => { EditProperty_Multiple_Load_OneOption_checkBox_CheckedChanged( e, type, checkBoxes ); };
      checkBox.CheckedChanged += checkBox_CheckedChanged;
      checkBoxes.Add( checkBox );

      // The callback given to AttachRemoveHandler detaches this box's handler and returns the box
      // to the shared CheckBox pool.
      checkBox.AttachRemoveHandler( () =>
      {
        checkBox.CheckedChanged -= checkBox_CheckedChanged;
        ControlPool<CheckBox>.Default.Push( checkBox );
      } );

    }

    private void EditProperty_Multiple_Load_OneOption_checkBox_CheckedChanged( EditPropertyEventArgs e, Type type, List<CheckBox> checkBoxes )
    {
      // Starting from 0, checked boxes with 1 and 4 give 5. A checked zero member adds nothing.
      int value = 0;
      foreach( var checkBox in checkBoxes )
      {
        if( checkBox.Checked )
          value |= (int)Convert.ChangeType( checkBox.Tag, typeof( int ) );
      }
      e.Value = Enum.ToObject( type, value );
    }

  }

}
