/*
 * Describes one file-dialog filter entry: a display name and its wildcard masks. ToString gives
 * the label, such as "All files (*.*)" for AllFiles, and shows just the name when DisplayMask is
 * false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace MisaZo.Win.Forms.Types
{
  public class FileDialogFilter
  {
    private List<String> _masks = new List<String>();
    public FileDialogFilter()
    {
      DisplayMask = true;
    }

    public FileDialogFilter(String name, params String[] masks)
    {
      DisplayMask = true;
      Name = name;
      Masks = new List<String>(masks);
    }

    public String Name { get; set; }

    [DefaultValue(true)]
    public Boolean DisplayMask { get; set; }

    /// <summary>
    /// Content serialization makes the designer write the list's entries rather than replace the
    /// list.
    /// </summary>
    [Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
    [TypeConverter(typeof(CollectionConverter))]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public List<String> Masks
    {
      get => _masks;
      set
      {
        // The same internal list instance is kept, and the incoming values are handed to Assign.
        _masks.Assign(value);
      }
    }

    public static readonly FileDialogFilter AllFiles = new FileDialogFilter("All files", "*.*");

    public override String ToString() => DisplayMask ? $"{Name} ({Masks.ToDelimitedString(";")})" : Name;
  }
}
