using System;
using System.ComponentModel;

namespace TELLAVEL.Win.Utils.Design
{
    /// <summary> Gives the options of a string collection editor. </summary>
    public interface IStringOptionsProvider
    {
        /// <summary>
        /// Called each time the editor opens, with the designer's context.
        /// </summary>
        StringOptions GetOptions(ITypeDescriptorContext context, IServiceProvider provider);
    }
}
