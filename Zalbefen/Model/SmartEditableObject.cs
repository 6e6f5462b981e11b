/*
 * Builds, at runtime, one sealed subclass of SmartEditableObject for each wrapped class, and uses
 * it to give an object an edit session with commit and cancel. CreateWrapper looks up or builds a
 * factory delegate for the instance's runtime type, caches it in wrappedTypes, and calls it with
 * the instance. Each generated property getter calls GetProperty<T> and each setter calls
 * SetProperty, passing the property name as a string. PropertyCache turns that name back into the
 * wrapped class's PropertyInfo. All generated types share the one dynamic module that the static
 * constructor creates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Linq;
using System.Linq.Expressions;

namespace Zalbefen.Model
{
    /// <summary>
    /// Base for the runtime-generated wrapper types. Property writes go into a pending set until
    /// EndEdit copies them onto the wrapped object. When the wrapped object implements
    /// IEditableObject, property writes and the edit calls are passed on to it instead.
    /// </summary>
    public abstract class SmartEditableObject : IEditableObject, INotifyPropertyChanged
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly object wrapped;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly IEditableObject asEditable;
        /// <summary>
        /// Pending values keyed by the wrapped class's PropertyInfo, so a property holds at most
        /// one entry and the last write wins. It stays empty when the wrapped object is an
        /// IEditableObject.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly Dictionary<PropertyInfo, object> properties = new Dictionary<PropertyInfo, object>();

        /// <summary>
        /// AssemblyBuilderAccess.Run makes an assembly that can run but cannot be saved. The module
        /// is made once here, before any wrapper type is defined in it.
        /// </summary>
        static SmartEditableObject()
        {
            var assemblyName = new AssemblyName("Dynamic.SmartEditableObjects");
            var assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            moduleBuilder = assemblyBuilder.DefineDynamicModule(assemblyName.Name);
        }

        /// <summary>
        /// Protected so that only the generated constructors call it, which they find through
        /// baseCtor. Whether asEditable is null fixes the write mode for the whole life of the
        /// instance.
        /// </summary>
        protected SmartEditableObject(object wrapped)
        {
            this.wrapped = wrapped;
            asEditable = wrapped as IEditableObject;
        }

        #region IEditableObject

        /// <summary>
        /// In pending-set mode nothing is done here, because changes already collect in the
        /// dictionary and nothing is snapshotted.
        /// </summary>
        public void BeginEdit()
        {
            if (asEditable != null)
                asEditable.BeginEdit();
        }

        /// <summary>
        /// The empty name tells listeners that all properties may have changed, so bindings read
        /// every value again, now from the wrapped object. It is raised in both modes.
        /// </summary>
        public void CancelEdit()
        {
            if (asEditable == null)
                properties.Clear();
            else
                asEditable.CancelEdit();

            SendPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Values are copied by reflection in dictionary order. If a setter throws partway, the
        /// values already copied stay on the wrapped object and the pending set is not cleared. The
        /// error reaches the caller as an ApplicationException with the setter's exception inside.
        /// No PropertyChanged is raised.
        /// </summary>
        public void EndEdit()
        {
            if (asEditable == null)
            {
                try
                {
                    foreach (var property in properties)
                        property.Key.SetValue(wrapped, property.Value, null);

                    properties.Clear();
                }
                catch (Exception e)
                {
                    throw new ApplicationException("Failed updating original object.", e);
                }
            }
            else
                asEditable.EndEdit();
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public override bool Equals(object obj)
        {
            // A wrapper compares by its wrapped object, so it equals itself and the object it wraps.
            var other = obj as SmartEditableObject;
            return wrapped.Equals(other != null ? other.wrapped : obj);
        }

        /// <summary>
        /// Hashes the wrapped object so the result agrees with Equals, which also compares through
        /// the wrapped object.
        /// </summary>
        public override int GetHashCode()
        {
            return wrapped.GetHashCode();
        }

        public object GetWrapped()
        {
            return wrapped;
        }

        public override string ToString()
        {
            return wrapped.ToString();
        }

        /// <summary>
        /// A pending value wins over the wrapped object's value. For example, after setting Name to
        /// "B" on a wrapper whose object has Name "A", this returns "B" until EndEdit or
        /// CancelEdit. The (T) cast unboxes value types.
        /// </summary>
        protected T GetProperty<T>(string propertyName)
        {
            var propertyInfo = GetPropertyInfo(propertyName);

            object value;
            if (!properties.TryGetValue(propertyInfo, out value))
                value = propertyInfo.GetValue(wrapped, null);

            return (T)value;
        }

        /// <summary>
        /// Raises PropertyChanged on every call, even when the value is unchanged. A wrapped
        /// IEditableObject keeps its own pending edit, so the value is written through to it.
        /// </summary>
        protected void SetProperty(string propertyName, object value)
        {
            var propertyInfo = GetPropertyInfo(propertyName);

            if (asEditable == null)
                properties[propertyInfo] = value;
            else
                propertyInfo.SetValue(wrapped, value, null);
            SendPropertyChanged(propertyInfo.Name);
        }

        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected void SendPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, Zalbefen.Extensions.PropertyChangedArgsCache.Get(propertyName));
        }

        /// <summary>
        /// Uses the runtime type of the wrapped object, not of the wrapper, so names resolve on the
        /// wrapped class.
        /// </summary>
        PropertyInfo GetPropertyInfo(string propertyName)
        {
            return PropertyCache.Get(wrapped.GetType(), propertyName);
        }

        #region Static

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly ModuleBuilder moduleBuilder;
        /// <summary>
        /// One factory per wrapped runtime type. Each factory calls the generated static Create
        /// method.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly ConcurrentDictionary<Type, Func<object, SmartEditableObject>> wrappedTypes = new ConcurrentDictionary<Type, Func<object, SmartEditableObject>>();
        /// <summary>
        /// An open generic method. CreateProperty closes it over each property's type with
        /// MakeGenericMethod.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly MethodInfo getPropertyMethod = typeof(SmartEditableObject).GetMethod("GetProperty", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string) }, null);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly MethodInfo setPropertyMethod = typeof(SmartEditableObject).GetMethod("SetProperty", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(object) }, null);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly ConstructorInfo debuggerDisplayCtor = typeof(DebuggerDisplayAttribute).GetConstructor(new Type[] { typeof(string) });
        /// <summary>
        /// NonPublic is needed because the base constructor is protected.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly ConstructorInfo baseCtor = typeof(SmartEditableObject).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(object) }, null);

        /// <summary>
        /// A null instance gives null. Any runtime type that is not a class, such as a boxed int or
        /// a struct, throws.
        /// </summary>
        public static SmartEditableObject CreateWrapper(object instance)
        {
            if (instance == null)
                return null;

            var instanceType = instance.GetType();
            if (!instanceType.IsClass)
                throw new ArgumentException("Structs are not supported.", "instance");

            // The module builder is shared, so a new wrapper type is built under a lock, once.
            Func<object, SmartEditableObject> wrapper;
            // The first lookup takes no lock, so a type already built is served without locking.
            // GetOrAdd inside the lock returns an entry another thread added while this one
            // waited.
            if (!wrappedTypes.TryGetValue(instanceType, out wrapper))
                lock (moduleBuilder)
                    wrapper = wrappedTypes.GetOrAdd(instanceType, CreateWrapperActivator);
            return wrapper(instance);
        }

        /// <summary>
        /// Emits a static Create(object) that returns a new wrapper. Isinst turns an object of
        /// another type into null before it reaches the constructor. The branch goes to the very
        /// next instruction, so the method only stores the new object and returns it.
        /// </summary>
        private static void CreateCreateMethod(TypeBuilder typeBuilder, ConstructorInfo ctor, Type wrappedType)
        {
            MethodBuilder method = typeBuilder.DefineMethod(
                                               "Create",
                                               MethodAttributes.Static | MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig);
            method.SetReturnType(typeof(SmartEditableObject));
            method.SetParameters(new[] { typeof(object) });
            method.DefineParameter(1, ParameterAttributes.None, "wrapped");

            ILGenerator ilgen = method.GetILGenerator();
            ilgen.DeclareLocal(typeof(SmartEditableObject));

            var returnLabel = ilgen.DefineLabel();
            ilgen.Emit(OpCodes.Nop);
            ilgen.Emit(OpCodes.Ldarg_0);
            ilgen.Emit(OpCodes.Isinst, wrappedType);
            ilgen.Emit(OpCodes.Newobj, ctor);
            ilgen.Emit(OpCodes.Stloc_0);
            ilgen.Emit(OpCodes.Br_S, returnLabel);

            ilgen.MarkLabel(returnLabel);
            ilgen.Emit(OpCodes.Ldloc_0);
            ilgen.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// The constructor takes the wrapped type as its parameter and passes it unchanged to the
        /// protected base constructor that takes object.
        /// </summary>
        private static ConstructorInfo CreateConstructor(TypeBuilder typeBuilder, Type wrappedType)
        {
            ConstructorBuilder constructorBuilder = typeBuilder.DefineConstructor(
                                                    MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.RTSpecialName | MethodAttributes.SpecialName,
                                                    CallingConventions.Standard,
                                                    new Type[] { wrappedType });
            constructorBuilder.DefineParameter(1, ParameterAttributes.None, "wrapped");

            ILGenerator ilgen = constructorBuilder.GetILGenerator();

            ilgen.Emit(OpCodes.Ldarg_0);
            ilgen.Emit(OpCodes.Ldarg_1);
            ilgen.Emit(OpCodes.Call, baseCtor);
            ilgen.Emit(OpCodes.Ret);

            return constructorBuilder;
        }

        /// <summary>
        /// Copies the name, attributes and accessor names, such as get_Name, from the wrapped
        /// property. The accessors hold no state: they forward to GetProperty&lt;T&gt; and
        /// SetProperty.
        /// </summary>
        private static void CreateProperty(TypeBuilder typeBuilder, PropertyInfo property)
        {
            var propertyType = property.PropertyType;
            PropertyBuilder propertyBuilder = typeBuilder.DefineProperty(property.Name, property.Attributes, propertyType, Type.EmptyTypes);

            var getMethod = property.GetGetMethod();
            if (getMethod != null)
            {
                MethodBuilder getAccessor = typeBuilder.DefineMethod(getMethod.Name, getMethod.Attributes, propertyType, Type.EmptyTypes);

                ILGenerator ilgen = getAccessor.GetILGenerator();
                ilgen.DeclareLocal(propertyType);

                var returnLabel = ilgen.DefineLabel();
                ilgen.Emit(OpCodes.Nop);
                ilgen.Emit(OpCodes.Ldarg_0);
                ilgen.Emit(OpCodes.Ldstr, property.Name);
                ilgen.Emit(OpCodes.Call, getPropertyMethod.MakeGenericMethod(propertyType));
                ilgen.Emit(OpCodes.Stloc_0);
                ilgen.Emit(OpCodes.Br_S, returnLabel);

                ilgen.MarkLabel(returnLabel);
                ilgen.Emit(OpCodes.Ldloc_0);
                ilgen.Emit(OpCodes.Ret);

                propertyBuilder.SetGetMethod(getAccessor);
            }

            // GetSetMethod() returns only a public setter. A property whose setter is not public
            // is therefore read-only on the wrapper, and the same holds for getters.
            var setMethod = property.GetSetMethod();
            if (setMethod != null)
            {
                MethodBuilder setAccessor = typeBuilder.DefineMethod(setMethod.Name, setMethod.Attributes, typeof(void), new[] { propertyType });
                setAccessor.DefineParameter(1, ParameterAttributes.None, "value");

                ILGenerator ilgen = setAccessor.GetILGenerator();
                ilgen.Emit(OpCodes.Nop);
                ilgen.Emit(OpCodes.Ldarg_0);
                ilgen.Emit(OpCodes.Ldstr, property.Name);
                ilgen.Emit(OpCodes.Ldarg_1);
                // Value-type values must be boxed to be passed as SetProperty's object parameter.
                if (!propertyType.IsClass)
                    ilgen.Emit(OpCodes.Box, propertyType);

                ilgen.Emit(OpCodes.Call, setPropertyMethod);
                ilgen.Emit(OpCodes.Nop);
                ilgen.Emit(OpCodes.Ret);

                propertyBuilder.SetSetMethod(setAccessor);
            }
        }

        /// <summary>
        /// Must run under the moduleBuilder lock, since it defines a type in the shared module. The
        /// type name is the wrapped FullName plus "+Wrapper".
        /// </summary>
        private static Func<object, SmartEditableObject> CreateWrapperActivator(Type wrappedType)
        {
            TypeBuilder typeBuilder = moduleBuilder.DefineType(wrappedType.FullName + "+Wrapper", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit, typeof(SmartEditableObject));

            // Copying DebuggerDisplay makes the debugger show a wrapper the same way as the object
            // it wraps.
            var debuggerDisplayAttribute = (DebuggerDisplayAttribute)wrappedType.GetCustomAttributes(typeof(DebuggerDisplayAttribute), false).FirstOrDefault();
            if (debuggerDisplayAttribute != null)
                typeBuilder.SetCustomAttribute(new CustomAttributeBuilder(debuggerDisplayCtor, new object[] { debuggerDisplayAttribute.Value }));

            var ctor = CreateConstructor(typeBuilder, wrappedType);
            CreateCreateMethod(typeBuilder, ctor, wrappedType);

            // Only public instance properties are wrapped; indexers are left out.
            var typeProperties = wrappedType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var property in typeProperties)
                if (property.GetIndexParameters().Length == 0)
                    CreateProperty(typeBuilder, property);

            // CreateType completes the type. The static Create method is then bound directly to a
            // Func<object, SmartEditableObject>.
            return (Func<object, SmartEditableObject>)Delegate.CreateDelegate(typeof(Func<object, SmartEditableObject>), typeBuilder.CreateType(), "Create");
        }

        /// <summary>
        /// Two-level cache from type to property name to PropertyInfo. The lookup includes
        /// non-public properties, so names resolve even where the generated type would not expose
        /// them.
        /// </summary>
        sealed class PropertyCache
        {
            static readonly ConcurrentDictionary<Type, PropertyCache> cache = new ConcurrentDictionary<Type, PropertyCache>();
            readonly ConcurrentDictionary<string, PropertyInfo> properties = new ConcurrentDictionary<string, PropertyInfo>();

            private PropertyCache()
            {
            }

            public static PropertyInfo Get(Type type, string propertyName)
            {
                var c = cache.GetOrAdd(type, _ => new PropertyCache());
                // The type is captured from the outer call, so each per-type cache only resolves
                // names against that type.
                return c.properties.GetOrAdd(propertyName, name => type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
            }
        }

        #endregion
    }
}
