/*
 * Builds, caches and runs IL-emitted routines that copy instance fields from one object into
 * another. MemberwiseCopy picks one of four caches from the flattenHierarchy and recursive flags,
 * then looks up the type and field filter; on a miss CreateAction emits a DynamicMethod whose body
 * comes from CreateAction_Object_Created walking the fields. Each field value passes through
 * CreateAction_Clone, which chooses a strategy (ICloneable, ICloneable<>, dictionary, enumerable,
 * a recursive new object, or plain copy) and emits IL that leaves the value to store on the stack.
 * The generic CloneHelper<T> follows the same path with a typed cache and no object wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using MisaZo.Attributes;
using MisaZo.Types;
using MisaZo.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace MisaZo.Helpers {
    public static partial class CloneHelper {

        /// <summary>
        /// The four caches map a copy type, then a field filter, to a finished copy action. Having
        /// one cache per flag combination keeps the flags out of the key.
        /// </summary>
        static readonly Dictionary<Type, Dictionary<InclusionCollection<string>, Action<object, object>>> _actions = new Dictionary<Type, Dictionary<InclusionCollection<string>, Action<object, object>>>();
        static readonly Dictionary<Type, Dictionary<InclusionCollection<string>, Action<object, object>>> _actionsFlattened = new Dictionary<Type, Dictionary<InclusionCollection<string>, Action<object, object>>>();
        static readonly Dictionary<Type, Dictionary<InclusionCollection<string>, Action<object, object>>> _actionsRecursive = new Dictionary<Type, Dictionary<InclusionCollection<string>, Action<object, object>>>();
        static readonly Dictionary<Type, Dictionary<InclusionCollection<string>, Action<object, object>>> _actionsFlattenedRecursive = new Dictionary<Type, Dictionary<InclusionCollection<string>, Action<object, object>>>();

        public static void MemberwiseCopy(object source, object dest, bool flattenHierarchy = false, InclusionCollection<string> fields = null, bool recursive = false) {
            // Only the cache that matches both flags is consulted, so actions built with different
            // flags never mix.
            if(flattenHierarchy)
                MemberwiseCopy(source, dest, flattenHierarchy, fields, recursive, recursive ? _actionsFlattenedRecursive : _actionsFlattened);
            else
                MemberwiseCopy(source, dest, flattenHierarchy, fields, recursive, recursive ? _actionsRecursive : _actions);

        }

        static void MemberwiseCopy(object source, object dest, bool flattenHierarchy, InclusionCollection<string> fields, bool recursive, Dictionary<Type,Dictionary<InclusionCollection<string>,Action<object,object>>> actions) {

            // A null filter becomes all-except-excluded with nothing excluded, so no field is
            // dropped by name. This object is also what the sub-dictionary is keyed on.
            if(fields == null) fields = new InclusionCollection<string>(MisaZo.Enums.InclusionMode.AllExceptExcluded, new string[] { });
            Action<object, object> action;

            // The lookup, build and store all run under a lock on the chosen cache, so two
            // concurrent callers cannot both build the same entry. The copy itself runs after the
            // lock is released.
            lock(actions) {
                // Neither source nor dest may be null, because their runtime types are read here.
                var st = source.GetType();
                var dt = dest.GetType();
                // The copy type is the source's type when dest is that type or derived from it,
                // otherwise dest's type. Source Derived with dest Base gives Base, and source Base
                // with dest Derived also gives Base. Unrelated types give dest's type, and the
                // source cast in the wrapper then throws InvalidCastException.
                if(!st.IsAssignableFrom(dt)) st = dt;
                if(!actions.TryGetValue(st, out var subdict)) {
                    actions[st] = subdict = new Dictionary<InclusionCollection<string>, Action<object, object>>();
                }
                if(!subdict.TryGetValue(fields, out action)) {

                    var del = CreateAction(st, flattenHierarchy, fields, recursive);

                    // The emitted delegate is Action<st, st>, whose type is known only at run
                    // time. WrapperCreator.Create is therefore closed over st by reflection to
                    // adapt it to Action<object, object>.
                    var genericType = typeof(WrapperCreator).GetMethod(nameof(WrapperCreator.Create)).MakeGenericMethod(st);

                    action = (Action<object, object>) genericType.Invoke(null, new Delegate[] { del });
                    subdict[fields] = action;
                }
            }

            action(source, dest);

        }

        /// <summary>
        /// Emits a DynamicMethod that takes (source, dest) of the given type and returns nothing.
        /// The last constructor argument skips visibility checks, so the IL can read and write
        /// private fields. The result is an Action&lt;type, type&gt;, used by both the object and
        /// the generic entry points.
        /// </summary>
        internal static Delegate CreateAction(Type type, bool flattenHierarchy, InclusionCollection<string> fields, bool recursive) {

            var processed = new HashSet<Type>();
            var method = new DynamicMethod("DoCopy",null, new Type[] { type, type }, true);
            var il = method.GetILGenerator();

            // Load the arguments so we can copy to it later.
            il.Emit(OpCodes.Ldarg_0);
            // With source and then dest on the stack, CreateAction_Object_Created pops dest into
            // its first local and source into its second, and leaves one reference behind.
            il.Emit(OpCodes.Ldarg_1);

            CreateAction_Object_Created(fields, recursive, flattenHierarchy, il, type, processed);
            
            // Clean the stack (return it to where it was)
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);

            // Create a delegate method from the compiled stuff
            var del = method.CreateDelegate(typeof(Action<,>).MakeGenericType(new Type[] { type, type }));
            return del;
        }


        #region Clone destination
        /// <summary>
        /// Expects the source field value on top of the stack and emits IL that replaces it with
        /// the value to store. The first matching branch wins. When no branch matches, nothing is
        /// emitted and the value itself is stored, so ints, strings and, without recursive,
        /// ordinary objects are shared.
        /// </summary>
        static void CreateAction_Clone(InclusionCollection<string> fields, bool recursive, ILGenerator il, Type type, HashSet<Type> processed) {

            // Arrays are reference types that implement ICloneable, so an int[] field takes this
            // branch and gets Array.Clone's shallow copy. String and delegates implement
            // ICloneable too but are excluded here.
            if(typeof(ICloneable).IsAssignableFrom(type) && !type.IsValueType && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type)) {
                CreateAction_ICloneable(il, type);
            } else
            {
                // This is checked after ICloneable, so a type that implements both uses the
                // non-generic Clone.
                var t = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && Equals(i.GetGenericTypeDefinition(), typeof(ICloneable<>)));
                if(t != null) {
                    CreateAction_ICloneableT(il, type, t);
                } else if(typeof(IDictionary).IsAssignableFrom(type)) {
                    // Dictionaries are tested before the general IEnumerable case, so a
                    // Dictionary<K,V> goes to CreateAction_Dictionary rather than being rebuilt
                    // item by item.
                    CreateAction_Dictionary(il, type);
                } else if(typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string)) {
                    // String is IEnumerable but is excluded so it is kept as is. The branch after
                    // this one deep-copies only when recursive is set and the type is a concrete
                    // class with a public parameterless constructor, other than string, byte[],
                    // IPAddress and Uri.
                    CreateAction_Enumerable(fields, recursive, il, type, processed);
                } else if(recursive && !type.IsPrimitive 
                        && !type.IsValueType 
                        && type != typeof(string) 
                        && type != typeof(byte[]) 
                        && type != typeof(System.Net.IPAddress)
                        && type != typeof(string)
                        && type != typeof(System.Uri)
                        && type.IsClass && !type.IsAbstract

                        && type.GetConstructors().Any(c => c.GetParameters().Length == 0))
                    CreateAction_Object(fields, recursive, il, type, processed);
            }

        }

        
        /// <summary>
        /// Emits IL that keeps a null value as null. Otherwise it constructs a new instance with
        /// the first public parameterless constructor and fills it from the source through
        /// CreateAction_Object_Created. Hierarchy flattening is always on here, so inherited fields
        /// come along.
        /// </summary>
        static void CreateAction_Object(InclusionCollection<string> fields, bool recursive, ILGenerator il, Type type, HashSet<Type> processed) {

            var constructor = type.GetConstructors().First(c => c.GetParameters().Length == 0);

            // Declaring a local variable for us to store the source before/(if) New up the destination
            var oldObjectLocalBuilder = il.DeclareLocal(type);
            // The value is stored and then reloaded because the null test consumes the stack copy;
            // the local keeps it for both branches.
            il.IfValueNotNull(() => {
                il.Emit(OpCodes.Stloc, oldObjectLocalBuilder);
                il.Emit(OpCodes.Ldloc, oldObjectLocalBuilder);
            }, () => {
                il.Emit(OpCodes.Ldloc, oldObjectLocalBuilder);
                // The stack is now (source, new instance), the order CreateAction_Object_Created
                // expects. It copies into the new instance and leaves that instance on the stack.
                il.Emit(OpCodes.Newobj, constructor);
                CreateAction_Object_Created(fields, recursive, true, il, type, processed);
            }, () => il.Emit(OpCodes.Ldloc, oldObjectLocalBuilder));
            
        }
        
        /// <summary>
        /// Expects (source, destination) on the stack, copies the selected fields from source into
        /// destination, and leaves destination on the stack. The local called old receives the top
        /// value, which is the destination, and new receives the source.
        /// </summary>
        static void CreateAction_Object_Created(InclusionCollection<string> fields, bool recursive, bool flattenHierarchy, ILGenerator il, Type type, HashSet<Type> processed) {

            // Save the two references to the destination and source objects
            var oldObjectLocalBuilder = il.DeclareLocal(type);
            var newObjectLocalBuilder = il.DeclareLocal(type);

            il.Emit(OpCodes.Stloc, oldObjectLocalBuilder);
            il.Emit(OpCodes.Stloc, newObjectLocalBuilder);

            // processed holds the types whose copy is being emitted on the current path. Meeting
            // one again, as with a Node field inside Node, pushes the source reference so the
            // field is shared instead of generating IL forever. The type is removed at the end, so
            // two sibling fields of the same type each get their own copy.
            if(processed.Contains(type)) {
                il.Emit(OpCodes.Ldloc, newObjectLocalBuilder);
            } else {
                processed.Add(type);
                var currentType = type;

                // Without flattenHierarchy the loop stops after one pass, so only fields declared
                // on the type itself are copied; with it, each base class is walked up to but not
                // including object. The DeclaringType filter stops inherited non-private fields
                // from being emitted twice.
                while(currentType != typeof(object)) {
                    // Run on the compiled type's (class hierarchy) fields
                    foreach(var field in currentType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.DeclaringType == currentType)) {

                        // The name filter is an XOR. In OnlyIncluded mode a listed name gives
                        // true^true = false and is copied, while an unlisted name is skipped; in
                        // any other mode a listed name is skipped. Fields typed ListWrapper<,>,
                        // FilteredSubSet<> or Ref<> are never copied, so the destination keeps its
                        // own value. The same name filter applies at every nesting level.
                        if((fields.Mode == MisaZo.Enums.InclusionMode.OnlyIncluded) ^ fields.List.Contains(field.Name) ||
                            (field.FieldType.IsGenericType && (
                                field.FieldType.GetGenericTypeDefinition() == typeof(ListWrapper<,>) ||
                                field.FieldType.GetGenericTypeDefinition() == typeof(FilteredSubSet<>) ||
                                field.FieldType.GetGenericTypeDefinition() == typeof(Ref<>))))
                            continue;

                        // If this field represents a value
                        // let's clone it (if it should be cloned) and set the LHS field
                        // within the destination object to the cloned value    
                        il.Emit(OpCodes.Ldloc, oldObjectLocalBuilder);
                        il.Emit(OpCodes.Ldloc, newObjectLocalBuilder);
                        il.Emit(OpCodes.Ldfld, field);
                        // Passing along the same filter and processed set makes nested objects and
                        // collection items follow the same field rules and cycle guard.
                        CreateAction_Clone(fields, recursive, il, field.FieldType, processed);
                        il.Emit(OpCodes.Stfld, field);
                    }
                    if(flattenHierarchy) currentType = currentType.BaseType; else break;
                }
                // The destination is left on the stack as this step's result; at the top level
                // CreateAction pops it.
                il.Emit(OpCodes.Ldloc, oldObjectLocalBuilder);
                processed.Remove(type);
            }
        }
        
        /// <summary>
        /// Calls Clone on the specific closed ICloneable&lt;&gt; interface found on the type;
        /// CreateAction_CloneIfNotNull then casts the result back to the field type.
        /// </summary>
        static void CreateAction_ICloneableT(ILGenerator il, Type fieldType, Type icloneableGenericInterface) {
            CreateAction_CloneIfNotNull(il, fieldType, () => {
                il.Emit(OpCodes.Callvirt, icloneableGenericInterface.GetMethod(nameof(ICloneable<object>.Clone)));
            });
        }

        /// <summary>
        /// nameof on ICloneable&lt;object&gt;.Clone only supplies the string Clone; the method
        /// itself is taken from System.ICloneable.
        /// </summary>
        static void CreateAction_ICloneable(ILGenerator il, Type fieldType) {
            CreateAction_CloneIfNotNull(il, fieldType, () => {
                il.Emit(OpCodes.Callvirt, typeof(ICloneable).GetMethod(nameof(ICloneable<object>.Clone)));
            });
        }

        /// <summary>
        /// Rebuilds a generic collection: IList&lt;T&gt; becomes List&lt;T&gt; and ISet&lt;T&gt;
        /// becomes HashSet&lt;T&gt;. Other interfaces, abstract types and non-generic types emit
        /// nothing, so the reference is shared. For example, an IEnumerable&lt;T&gt; field is
        /// shared, while a List&lt;Foo&gt; field becomes a new List&lt;Foo&gt; with each item
        /// passed through CreateAction_Clone.
        /// </summary>
        static void CreateAction_Enumerable(InclusionCollection<string> fields, bool recursive, ILGenerator il, Type fieldType, HashSet<Type> processed) {

            var concreteType = fieldType;
            if(fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(IList<>))
                concreteType = typeof(List<>).MakeGenericType(fieldType.GetGenericArguments());
            else if(fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(ISet<>))
                concreteType = typeof(HashSet<>).MakeGenericType(fieldType.GetGenericArguments());

            if(concreteType.IsInterface || concreteType.IsAbstract || !concreteType.IsGenericType)
                return;

            // The first public constructor is invoked with no arguments, Add is found by name, and
            // the item type is the collection's first generic argument.
            var collectionConstructor = concreteType.GetConstructors()[0];
            var collectionAddMethod = concreteType.GetMethod(nameof(List<object>.Add));
            var itemType = concreteType.GetGenericArguments()[0];
            var collectionInterfaceType = typeof(IEnumerable<>).MakeGenericType(itemType);
            
            // IEnumerable types require a lot of stuff!!!!
            var enumerableGetEnumeratorMethod = collectionInterfaceType.GetMethod(nameof(IEnumerable.GetEnumerator));
            var enumeratorInterfaceType = typeof(IEnumerator);
            // MoveNext is declared on the non-generic IEnumerator, which IEnumerator<T> inherits,
            // so it is fetched from there; Current comes from the typed interface.
            var enumeratorMoveNextMethod = enumeratorInterfaceType.GetMethod(nameof(IEnumerator.MoveNext));
            var enumeratorOfTInterfaceType = typeof(IEnumerator<>).MakeGenericType(itemType);
            var enumeratorOfTCurrentPropertyGetterMethod = enumeratorOfTInterfaceType.GetProperty(nameof(IEnumerator<object>.Current)).GetGetMethod();

            // Create the variable reference to the original list to iterate
            var oldCollectionLocalBuilder = il.DeclareLocal(fieldType);
            // Create the variable reference to the new list to add items to
            var newCollectionLocalBuilder = il.DeclareLocal(concreteType);
            // Create the variable reference for the enumerator on the collection
            var enumeratorLocalBuilder = il.DeclareLocal(enumeratorOfTInterfaceType);

            var iterateLabel = il.DefineLabel();
            var doneLabel = il.DefineLabel();

            // A null collection stays null through the else branch; otherwise the loop below
            // builds the copy.
            il.IfValueNotNull(() => {
                il.Emit(OpCodes.Stloc, oldCollectionLocalBuilder);
                il.Emit(OpCodes.Ldloc, oldCollectionLocalBuilder);
            }, () => {
                il.Emit(OpCodes.Newobj, collectionConstructor);
                il.Emit(OpCodes.Stloc, newCollectionLocalBuilder);
                // Get the enumerator ready
                il.Emit(OpCodes.Ldloc, oldCollectionLocalBuilder);
                il.Emit(OpCodes.Callvirt, enumerableGetEnumeratorMethod);
                il.Emit(OpCodes.Stloc, enumeratorLocalBuilder);

                il.MarkLabel(iterateLabel);

                // check to see if enumerator has no more items
                il.Emit(OpCodes.Ldloc, enumeratorLocalBuilder);
                il.Emit(OpCodes.Callvirt, enumeratorMoveNextMethod);
                il.Emit(OpCodes.Brfalse, doneLabel);

                // The new collection is pushed before the item, so after the item is cloned the
                // stack is ordered as the instance call to Add needs.
                il.Emit(OpCodes.Ldloc, newCollectionLocalBuilder);

                // This was iterated to, to add to the new collection
                il.Emit(OpCodes.Ldloc, enumeratorLocalBuilder);

                // Get the current item
                il.Emit(OpCodes.Callvirt, enumeratorOfTCurrentPropertyGetterMethod);

                // Now we have the new collection, and the item to add to it
                // We are now going to clone the item

                CreateAction_Clone(fields, recursive, il, itemType, processed);

                // Call add on the IEnumerable<T> with the new item
                il.Emit(OpCodes.Call, collectionAddMethod);
                // HashSet<T>.Add returns bool, which must be popped to keep the stack balanced;
                // List<T>.Add returns void.
                if(collectionAddMethod.ReturnType != typeof(void))
                    il.Emit(OpCodes.Pop);

                // Jump back to the move next
                il.Emit(OpCodes.Br, iterateLabel);

                il.MarkLabel(doneLabel);

                // Return the concrete instance of the IEnumerable<T>
                il.Emit(OpCodes.Ldloc, newCollectionLocalBuilder);
            }, () => il.Emit(OpCodes.Ldloc, oldCollectionLocalBuilder));
        }

        /// <summary>
        /// Emits IL that leaves a null value as null. Otherwise it runs action on the value, which
        /// is expected to call a Clone method, and casts the object result to fieldType.
        /// </summary>
        static void CreateAction_CloneIfNotNull(ILGenerator il, Type fieldType, Action action) {

            var localBuilder = il.DeclareLocal(fieldType);
            il.IfValueNotNull(() => {
                il.Emit(OpCodes.Stloc, localBuilder);
                il.Emit(OpCodes.Ldloc, localBuilder);
            }, () => {
                il.Emit(OpCodes.Ldloc, localBuilder);
                action();
                il.Emit(OpCodes.Castclass, fieldType);
            }, () => il.Emit(OpCodes.Ldloc, localBuilder));
        }
        #endregion

        /// <summary>
        /// Adapts a typed copy delegate to Action&lt;object, object&gt; by casting both arguments
        /// to T. An argument that is not a T throws InvalidCastException when the action is called.
        /// </summary>
        class WrapperCreator {
            public static Action<object, object> Create<T>(Action<T, T> copy) => new Action<object, object>((x, y) => copy((T) x, (T) y));
        }


    }
    
    /// <summary>
    /// This shared class only contains static methods.
    /// </summary>
    public static class CloneHelper<T> {

        /// <summary>
        /// One cache per flag combination, each keyed by field filter. Because this is a generic
        /// static class, each closed T gets its own set of caches.
        /// </summary>
        static readonly Dictionary<InclusionCollection<string>, Action<T, T>> _copyDict = new Dictionary<InclusionCollection<string>, Action<T, T>>();
        static readonly Dictionary<InclusionCollection<string>, Action<T, T>> _copyFlattenedDict = new Dictionary<InclusionCollection<string>, Action<T, T>>();
        static readonly Dictionary<InclusionCollection<string>, Action<T, T>> _copyRecursiveDict = new Dictionary<InclusionCollection<string>, Action<T, T>>();
        static readonly Dictionary<InclusionCollection<string>, Action<T, T>> _copyFlattenedRecursiveDict = new Dictionary<InclusionCollection<string>, Action<T, T>>();

        /// <summary>
        /// Copies the source object to the destination object.
        /// Must be of the same type.
        /// </summary>
        public static void MemberwiseCopy(T source, T dest, bool flattenHierarchy = false, InclusionCollection<string> fields = null, bool recursive = false) {

            if(flattenHierarchy)
                MemberwiseCopy(source, dest, flattenHierarchy, fields, recursive, recursive ? _copyFlattenedRecursiveDict : _copyFlattenedDict);
            else
                MemberwiseCopy(source, dest, flattenHierarchy, fields, recursive, recursive ? _copyRecursiveDict : _copyDict);
        }

        /// <summary>
        /// Copies the source object to the destination object.
        /// Must be of the same type.
        /// </summary>
        internal static void MemberwiseCopy(T source, T dest, bool flattenHierarchy, InclusionCollection<string> fields, bool recursive, Dictionary<InclusionCollection<string>, Action<T, T>> actionDict) {

            if(fields == null) fields = new InclusionCollection<string>(MisaZo.Enums.InclusionMode.AllExceptExcluded, new string[] { });

            // This is a double-checked lookup. The first read happens outside the lock; on a miss,
            // the lookup is repeated under _copyLocker before building. One lock covers all four
            // caches.
            if(!actionDict.TryGetValue(fields, out Action<T, T> action)) {
                lock(_copyLocker) {
                    if(!actionDict.TryGetValue(fields, out action)) {
                        // The delegate is an Action<T,T> because CreateAction was given typeof(T).
                        // Only fields of T (and of its bases when flattened) are copied, even when
                        // the arguments are of a derived type.
                        actionDict[fields] = action = (Action<T, T>) CloneHelper.CreateAction(typeof(T), flattenHierarchy, fields, recursive);
                    }
                }
            }

            action(source, dest);

        }

        static readonly object _copyLocker = new object();

    }
}
