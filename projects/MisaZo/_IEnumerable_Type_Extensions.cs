using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MisaZo.Helpers;

/// <summary>
/// Extension methods for <see cref="IEnumerable"/> given type.
/// </summary>
public static class _IEnumerable_Type_Extensions
{
    /// <summary>
    /// Gets all used <see cref="Type"/>s starting from this sequence of <see cref="Type"/>s and recursing through all
    /// relevant properties of these types.
    /// </summary>
    /// <param name="This">The <see cref="IEnumerable{T}"/> instance that this method extends.</param>
    /// <returns>A sequence of relevant <see cref="Type"/>s.</returns>
    public static IEnumerable<Type> GetAllUsedTypes(this IEnumerable<Type> This)
    {
        // Seeding the set with the start types returns them and keeps them from being queued
        // again.
        HashSet<Type> allTypes = new HashSet<Type>(This);
        // Breadth-first worklist: each round inspects only the types first found in the previous
        // round.
        List<Type> next = new List<Type>(This);
        List<Type> buffer = new List<Type>();

        while (next.Count > 0)
        {
            // After the swap, buffer holds the round just processed, so it is emptied before
            // collecting new types.
            buffer.Clear();

            foreach (Type type in next)
            {
                // we're interested in property types only
                PropertyInfo[] properties = type.GetProperties();
                // Only the public properties returned by GetProperties() are followed.
                foreach (PropertyInfo pi in properties)
                {
                    Type targetType = pi.PropertyType;
                    GetAllUsedTypes_Process(allTypes, buffer, targetType);
                }
            }

            // The newly found types become the next round; the loop ends when a round finds
            // nothing new.
            FlowHelper.Swap(ref next, ref buffer);
        }

        return allTypes;
    }

    /// <summary>
    /// An auxilliary function for the <see cref="GetAllUsedTypes"/> method, which processes a type <see cref="Type"/>.
    /// </summary>
    /// <param name="allTypes">A dictionary of all types that have already been processed.</param>
    /// <param name="next">Types that remain to be processed, if applicable, possibly inserting elements into this list.</param>
    /// <param name="type">The type to be processed.</param>
    private static void GetAllUsedTypes_Process(ISet<Type> allTypes, ICollection<Type> next, Type type)
    {
        // arrays
        if (type.IsArray)
        {
            // Arrays are not recorded themselves, only their element type.
            GetAllUsedTypes_Process(allTypes, next, type.GetElementType());
        }
        else if (type.IsGenericType && !type.IsGenericTypeDefinition)
        {
            // For a closed generic such as List<int>, both the arguments and the open definition
            // List<> are processed, but not the closed type.
            foreach (Type tp in type.GetGenericArguments())
                GetAllUsedTypes_Process(allTypes, next, tp);
            GetAllUsedTypes_Process(allTypes, next, type.GetGenericTypeDefinition());
        }
        else
        {
            if (type.IsAbstract)
            {
                // Subclasses are looked up only in the assembly that declares the type.
                foreach (Type tp in type.GetNonAbstractSubClasses(type.Assembly))
                {
                    GetAllUsedTypes_Process(allTypes, next, tp);
                }
            }
            else if (type.IsInterface)
            {
                foreach (Type tp in type.GetImplementingClasses(type.Assembly))
                {
                    GetAllUsedTypes_Process(allTypes, next, tp);
                }
            }

            // The type itself is added after its subtypes, abstract types included.
            GetAllUsedTypes_Add(allTypes, next, type);
        }
    }

    /// <summary>
    /// An auxilliary function for the <see cref="GetAllUsedTypes_Process"/> method, which processes a type <see cref="Type"/>
    /// that is not an array.
    /// </summary>
    /// <param name="allTypes">A dictionary of all types that have already been processed.</param>
    /// <param name="next">Types that remain to be processed, if applicable, possibly inserting elements into this list.</param>
    /// <param name="type">The type to be processed.</param>
    private static void GetAllUsedTypes_Add(ISet<Type> allTypes, ICollection<Type> next, Type type)
    {
        // Each type is queued at most once, which ends the loop even when property types refer
        // back to each other.
        if (!allTypes.Contains(type))
        {
            allTypes.Add(type);
            next.Add(type);
        }
    }
}
