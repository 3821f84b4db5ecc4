/*
 * Asks handlers for a set of property names to exclude. The request is tied to the property being
 * edited, through EditProperty.
 */
using MisaZo.Events;
using System.Collections.Generic;

namespace MisaZo.Win.Forms.Events;
public class ExcludedPropertiesEventArgs : NeedValueEventArgs<IEnumerable<string>> {
  public ExcludedPropertiesEventArgs(EditPropertyEventArgs editProperty) {
    this.EditProperty = editProperty;
  }

  public EditPropertyEventArgs EditProperty { get; set; }
}
