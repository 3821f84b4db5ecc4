/*
 * Builds and caches delegates that create instances without reflection cost per call. CreateMethod
 * emits a DynamicMethod that calls a matching constructor, or zero-initializes and boxes a value
 * type. Types without a default constructor instead get FormatterServices.GetUninitializedObject,
 * which runs no constructor. The non-generic class caches per Type and per type-plus-signature key
 * in concurrent dictionaries, while NewObjectHelper<T> keeps one Func<T> per closed T in a static
 * field.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;


namespace MisaZo.Helpers
{
  public static class NewObjectHelper
  {
    private static readonly ConcurrentDictionary<Type, ObjectCreatorDelegate> _creators = new();
    private static readonly ConcurrentDictionary<String, ObjectParameterizedCreatorDelegate> _parameterizedCreators = new();


    public static ObjectCreatorDelegate GetCreator(Type type)
    {
      var result = _creators.GetByKeyOrAdd(type, () => type.HasDefaultConstructor() ?
        (ObjectCreatorDelegate)CreateMethod(type).CreateDelegate(typeof(ObjectCreatorDelegate)) :
        () => FormatterServices.GetUninitializedObject(type));
      return result;
    }

    public static ObjectParameterizedCreatorDelegate GetCreator(Type type, params Type[] parameterTypes)
    {
      // The key joins the type name and each parameter type name with '|', so each constructor
      // signature gets its own delegate, which takes its arguments as one object[].
      var result = _parameterizedCreators.GetByKeyOrAdd(type.GetNameWithGenerics(".", "+", "<", ",", ">") + "|" + parameterTypes.ToDelimitedString("|", (sb, t) => sb.Append(t.GetNameWithGenerics(".", "+", "<", ",", ">"))), (Func<ObjectParameterizedCreatorDelegate>)(() =>
        {
          var dm = CreateMethod(type, parameterTypes);
          return (ObjectParameterizedCreatorDelegate)dm.CreateDelegate(typeof(ObjectParameterizedCreatorDelegate), null);
        }));
      return result;
    }

    public static Object Create(Type type)
    {
      var creatorDelegate = GetCreator(type);
      return creatorDelegate();
    }

    internal static DynamicMethod CreateMethod(Type type, params Type[] parameterTypes)
    {
      var typeString = type.GetNameWithGenerics("", "", "", "", "");
      var regex = new Regex("[^a-zA-Z0-9]");
      typeString = regex.Replace(typeString, "");


      // Value types return object because the result is boxed; the final true skips visibility
      // checks so non-public constructors work.
      var dm = new DynamicMethod("NewObjectHelper_" + typeString, type.IsValueType ? typeof(Object) : type, parameterTypes.Length == 0 ? Type.EmptyTypes : new Type[] { typeof(Object[]) }, true);
      ILGenerator il = dm.GetILGenerator();

      // Value types ignore parameterTypes: the only local (index 0) is zeroed with initobj and
      // boxed, so no constructor runs.
      if (type.IsValueType)
      {
        var vb = il.DeclareLocal(type);
        il.Emit(OpCodes.Ldloca_S, vb);
        il.Emit(OpCodes.Initobj, type);
        il.Emit(OpCodes.Ldloc_0);
        il.Emit(OpCodes.Box, type);
      }
      else
      {
        // Each array element is loaded by index and unboxed or cast to its declared parameter
        // type, in order, before newobj.
        for (int i = 0; i < parameterTypes.Length; i++)
        {
          il.Emit(OpCodes.Ldarg_0);
          il.Emit(OpCodes.Ldc_I4, i);
          il.Emit(OpCodes.Ldelem, typeof(Object));
          il.Emit(OpCodes.Unbox_Any, parameterTypes[i]);
        }

        il.Emit(OpCodes.Newobj, type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, Type.DefaultBinder, parameterTypes, null));
      }

      il.Emit(OpCodes.Ret);

      return dm;
    }
  }

  public static class NewObjectHelper<T>
  {
    private static Func<T> _creator;

    public static Func<T> GetCreator()
    {
      if (_creator is null)
      {
        var type = typeof(T);
        if (type.HasDefaultConstructor())
        {
          var dm = NewObjectHelper.CreateMethod(type);
          _creator = (Func<T>)dm.CreateDelegate(typeof(Func<T>));
        }
        else
        {
          // Fields stay at their default values.
          _creator = () => (T)FormatterServices.GetUninitializedObject(type);
        }
      }
      return _creator;
    }

    public static T Create()
    {
      var creatorDelegate = GetCreator();
      return creatorDelegate();
    }
  }
}
