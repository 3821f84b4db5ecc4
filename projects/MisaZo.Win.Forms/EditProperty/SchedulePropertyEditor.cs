/*
 * Edits properties of type Schedule or a derived type with a pooled ScheduleUC. The control is
 * placed in a container or in a form opened by a button, as
 * TryEditProperty_InContainerOrInFormByButton selects; the form callback does nothing. Each
 * SelectedObjectModified writes the control's SelectedObject back to the property.
 */
using System;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.EditProperty
{
  public class SchedulePropertyEditor : IPropertyEditor
  {
    public void TryEditProperty( EditPropertyEventArgs e )
    {
      EditPropertyHelper.TryEditProperty_Common( e, type => typeof( Schedule ).IsAssignableFrom( type ), type =>
      {
        ScheduleUC scheduleUC = null;
        EventHandler scheduleUC_SelectedObjectModified = delegate ( object s_, EventArgs e_ )
        {
          e.Value = scheduleUC.SelectedObject;
        };
        EditPropertyHelper.TryEditProperty_InContainerOrInFormByButton( e, delegate ( System.Windows.Forms.Form form )
        {

        }, delegate ( System.Windows.Forms.Control container )
        {
          scheduleUC = ControlPool<ScheduleUC>.Default.PopOrCreate();
          // The schedule is assigned before the handler is attached, so the initial load is not
          // handled as a modification.
          scheduleUC.SelectedObject = (Schedule)e.Value;
          scheduleUC.SelectedObjectModified += scheduleUC_SelectedObjectModified;
          container.Controls.Add( scheduleUC );

        }, delegate ()
        {
          // On unload the handler is detached before the control goes back to the pool, so a
          // reused control does not update this property.
          scheduleUC.SelectedObjectModified -= scheduleUC_SelectedObjectModified;
          ControlPool<ScheduleUC>.Default.Push( scheduleUC );
        } );
      } );
    }
  }
}
