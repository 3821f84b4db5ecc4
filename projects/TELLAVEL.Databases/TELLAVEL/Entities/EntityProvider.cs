using System.Reflection;
using MisaZo.Types;

namespace TELLAVEL.Entities
{
    /// <summary> Where entities of one type are searched and read; the program that uses a parser hands one in. </summary>
    public interface IEntityProvider<TId, T> where TId : struct
    {
        EntitySearchResponse<T> Search(EntitySearchRequest request);

        T Get(TId id, GetOptions options);
    }

    /// <summary> What is read with an entity: the property paths of the related objects to load too. </summary>
    public class GetOptions
    {
        /// <summary>
        /// Each inner array is one property path from the entity to a related object. Calling with
        /// no arguments gives an empty array, not null.
        /// </summary>
        public GetOptions(params PropertyInfo[][] includes)
        {
            Includes = includes;
        }

        public PropertyInfo[][] Includes { get; }
    }

    /// <summary> Data cached for a session, dropped by <see cref="Clear"/> when it may be stale. </summary>
    public interface ISessionDataCache
    {
        /// <summary>
        /// Called before a lookup that must not see stale data.
        /// </summary>
        void Clear();
    }
}
