/*
 * Returns a control's nested owner cast to IEditControl. An owner of another kind makes the cast
 * throw.
 */
using MisaZo.Win.Forms.Interfaces;

public static class _IEditControl_Extensions
{
    #region Methods
    public static IEditControl GetOwnerEditControl(this IEditControl This) => (IEditControl)This.OwnerNestedControl;
    #endregion 
}
