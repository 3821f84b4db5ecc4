/*
 * Edits DirectoryInfo properties with a pooled PathUC in folder mode, converting between the path
 * string and DirectoryInfo in both directions.
 */
using System;
using System.IO;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Interfaces;

namespace MisaZo.Win.Forms.EditProperty
{
  public class DirectoryInfoPropertyEditor : IPropertyEditor
  {
    public void TryEditProperty( EditPropertyEventArgs e )
    {
      EditPropertyHelper.TryEditProperty_Common( e, t => t == typeof( DirectoryInfo ), type =>
      {
        Controls.PathUC pathUC = null;
        EventHandler pathUC_ValueChanged = ( object s_, EventArgs e_ ) =>
        {
          // Null or empty text maps to null, because new DirectoryInfo("") throws
          // ArgumentException.
          e.Value = string.IsNullOrEmpty( pathUC.Value ) ? null : new DirectoryInfo( pathUC.Value );
        };
        EditPropertyHelper.TryEditProperty_Control( e, Types.ControlPool<Controls.PathUC>.Default, null,
          p =>
          {
            pathUC = p;
            pathUC.Mode = Controls.PathBrowsingMode.Folder;
            pathUC.Value = ( (DirectoryInfo)e.Value )?.FullName;
            // The handler is attached only after the initial path is set, so any change event from
            // that assignment is not handled.
            pathUC.ValueChanged += pathUC_ValueChanged;

          }, () =>
          {
            pathUC.ValueChanged -= pathUC_ValueChanged;
          } );
      } );
    }
  }
}
