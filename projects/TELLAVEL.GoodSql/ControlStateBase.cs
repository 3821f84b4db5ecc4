/*
 * Clones any subclass by creating an instance of its runtime type, which needs a public
 * parameterless constructor, then copying members across with CloneHelper.
 */
using System;
using MisaZo.Helpers;

namespace TELLAVEL.GoodSql
{
    public abstract class ControlStateBase : ICloneable
    {
        #region - ICloneable Members -

        public object Clone()
        {
            object retval = Activator.CreateInstance(GetType());
            CloneHelper.MemberwiseCopy(this, retval, true, null, false);
            return retval;
        }

        #endregion
    }
}
