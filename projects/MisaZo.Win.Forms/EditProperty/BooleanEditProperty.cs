/*
 * Edits a Boolean or nullable Boolean property with a two-state check box from the shared check
 * box pool. The check state is mirrored into e.Value whenever it changes. The load step sets the
 * check state from the current value and then hooks CheckStateChanged. The remove step unhooks it,
 * so a reused check box does not keep writing into an earlier editor's event args.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MisaZo.Win.Attributes;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.EditProperty
{
    public class BooleanEditProperty
    {
        private readonly Stack<CheckBox> _checkBoxPool = new Stack<CheckBox>();

        public void TryEditProperty(EditPropertyEventArgs e)
        {
            EditPropertyHelper.TryEditProperty_Common(
                e,
                type => type.GetTypeOrNullableType() == typeof(Boolean),
                type =>
                {
                    CheckBox checkBox = null;
                    // The handler reads the captured checkBox variable, which the load step
                    // assigns before subscribing. Indeterminate leaves Value untouched, and it
                    // cannot be reached because ThreeState is false.
                    var checkBox_CheckStateChanged = new EventHandler((s_, e_) =>
                    {
                        switch (checkBox.CheckState)
                        {
                            case CheckState.Checked:
                                e.Value = true;
                                break;
                            case CheckState.Unchecked:
                                e.Value = false;
                                break;
                        }
                    });
                    EditPropertyHelper.TryEditProperty_Control(
                        e,
                        ControlPool<CheckBox>.Default,
                        cb =>
                        {
                        },
                        cb =>
                        {
                            checkBox = cb;
                            checkBox.Location = new Point(0, 0);
                            checkBox.ThreeState = false;
                            // Only a boxed true shows as Checked; false and null both show
                            // Unchecked.
                            if (Object.Equals(e.Value, true))
                                checkBox.CheckState = CheckState.Checked;
                            else
                                checkBox.CheckState = CheckState.Unchecked;
                            checkBox.CheckStateChanged += checkBox_CheckStateChanged;

                            // A null value, such as a nullable Boolean with no value, is written
                            // back as false at once so it matches the unchecked box. The handler
                            // ignores its arguments, so calling it with nulls is fine.
                            if (e.Value == null)
                                checkBox_CheckStateChanged(null, null);
                        },
                        () =>
                        {
                            checkBox.CheckStateChanged -= checkBox_CheckStateChanged;
                        });
                });
        }
    }
}
