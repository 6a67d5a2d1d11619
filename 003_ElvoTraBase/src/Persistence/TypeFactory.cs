/*
 * Keeps a process-wide registry that maps save GUIDs to saveable classes and enums, and it creates
 * class instances from a GUID. The first access to Instance collects the assemblies reachable from
 * those loaded. It then registers each type carrying ElvoTraSaveAttribute in assemblies marked
 * with ElvoTraConfigurationAssemblyAttribute, following nested types. Registering a class stores
 * its parameterless constructor and fills the GUID-to-type and type-to-GUID maps together; enums
 * go into their own map. Lookup methods answer by GUID or type, and CanCreateType decides which
 * registered classes fit a declared property type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ElvoTra.Base.Persistence
{
    /// <summary>
    /// Registry of saveable classes and enums keyed by the GUID of their ElvoTraSaveAttribute.
    /// Class GUIDs and enum GUIDs live in separate dictionaries, so the same GUID may appear once
    /// in each without conflict.
    /// </summary>
    public class TypeFactory
    {
        /// <summary>
        /// Holds the non-abstract saveable classes with their parameterless constructors;
        /// typeToGuid is filled in step with it, so both list the same classes.
        /// </summary>
        private readonly Dictionary<Guid, TypeWithConstructorInfo> guidToTypeInfo = new Dictionary<Guid, TypeWithConstructorInfo>();
        private readonly Dictionary<Type, Guid> typeToGuid = new Dictionary<Type, Guid>();
        private readonly Dictionary<Guid, Type> elvotraEnumList = new Dictionary<Guid, Type>();
        private readonly HashSet<Assembly> registeredAssemblies = new HashSet<Assembly>();

        private static TypeFactory instance;
        public static TypeFactory Instance
        {
            // Synchronized on a static accessor locks on the type, so concurrent first accesses
            // build and scan the registry once. A registration failure is shown in a message box,
            // logged and rethrown to the caller.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (instance == null)
                {
                    instance = new TypeFactory();

                    try
                    {
                        instance.registerAllClassesAndEnumsOfAllAssemblies();
                    }
                    catch (Exception ex)
                    {
                        string message = "Error registering Assemblies for ElvoTra Persistence Framework:\n\n" + ex.Message + "\n\n" + ex.ToString();
                        DialogHelper.ShowWindowsMessageBoxError(message + "\n\n" + ex.ToString(), "ElvoTra Error");
                        Logger.LogWithCall(message, LogLevel.Error);
                        throw;
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Adds one type by hand with the same rules as the assembly scan. An enum needs save
        /// attributes on itself and on each value, and a class needs a save attribute and a
        /// parameterless constructor. Abstract classes are skipped silently, and interfaces or
        /// structs throw.
        /// </summary>
        public void RegisterType<T>()
        {
            registerType(typeof(T));
        }

        public void RegisterTypeAndNestedTypes<T>()
        {
            registerTypeAndNestedTypes(typeof(T));
        }

        /// <summary>
        /// Only nested types that carry a ElvoTraSaveAttribute are followed, and the walk recurses
        /// into their nested types too.
        /// </summary>
        private void registerTypeAndNestedTypes(Type type)
        {
            registerType(type);

            // A nested type without the attribute is not registered, and types nested inside it
            // are not reached from here.
            foreach (var nestedType in type.GetNestedTypes(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (ElvoTraSaveAttribute.GetFromTypeOrNull(nestedType) != null)
                {
                    registerTypeAndNestedTypes(nestedType);
                }
            }
        }

        /// <summary>
        /// Abstract classes are accepted but not registered, so they can't be created from a GUID;
        /// any value type other than an enum, such as a struct, lands in the final branch and
        /// throws.
        /// </summary>
        private void registerType(Type type)
        {
            if (type.IsEnum)
            {
                registerEnum(type, elvotraEnumList);
            }
            else if (type.IsClass)
            {
                if (!type.IsAbstract)
                {
                    registerClass(type, guidToTypeInfo, typeToGuid);
                }
            }
            else if (type.IsInterface)
            {
                throw new ArgumentException($"{nameof(TypeFactory)}::{nameof(registerType)}(): Interfaces can not be registered: {type.ToString()}");
            }
            else
            {
                throw new ArgumentException($"{nameof(TypeFactory)}::{nameof(registerType)}(): Type can not be registered - unknown type kind: {type.ToString()}");
            }
        }

        /// <summary>
        /// Every value of the enum must carry its own save attribute. Registering the same enum
        /// again is a no-op; another enum with an already used GUID throws. Only other enums are
        /// compared, so a class may share the GUID.
        /// </summary>
        private static void registerEnum(Type type, Dictionary<Guid, Type> aRegisteredElvoTraEnums)
        {
            ElvoTraSaveAttribute elvotraSaveAttribute = ElvoTraSaveAttribute.GetFromTypeOrNull(type);

            if (elvotraSaveAttribute == null)
            {
                throw new ArgumentException($"{nameof(TypeFactory)}::{nameof(registerType)}:RegisterEnum - Type: {type.ToString()} has no ElvoTraSaveAttribute set");
            }

            var values = Enum.GetValues(type);
            foreach (var value in values)
            {
                var elvotraSaveAttr = PersistenceHelper.GetElvoTraSaveAttributeFromEnumValue(value);
                if (elvotraSaveAttr == null)
                {
                    throw new ArgumentException($"{nameof(TypeFactory)}::{nameof(registerType)}:RegisterEnum - Type: {type.ToString()} Value: {value.ToString()} has no ElvoTraSaveAttribute set");
                }
            }

            if (aRegisteredElvoTraEnums.ContainsKey(elvotraSaveAttribute.GUID))
            {
                if (aRegisteredElvoTraEnums[elvotraSaveAttribute.GUID] == type)
                {
                    return;
                }

                throw new ArgumentException($"ElvoTraAutoSaveClassFactory:RegisterEnum - Guid {elvotraSaveAttribute.GUID} for type {type.ToString()} already registered");
            }
            aRegisteredElvoTraEnums.Add(elvotraSaveAttribute.GUID, type);
        }

        private static void registerClass(Type type, Dictionary<Guid, TypeWithConstructorInfo> aGuidToTypeInfo, Dictionary<Type, Guid> aTypeToGuid)
        {
            ElvoTraSaveAttribute elvotraSaveAttribute = ElvoTraSaveAttribute.GetFromTypeOrNull(type);
            if (elvotraSaveAttribute == null)
            {
                throw new ArgumentException($"{nameof(TypeFactory)}::{nameof(registerType)}() - Type: {type.ToString()} has no ElvoTraSaveAttribute set");
            }

            // A repeat of the same class returns early. This matters because Assembly.GetTypes
            // also lists nested types, so a nested class arrives both directly and through its
            // enclosing type.
            if (aGuidToTypeInfo.ContainsKey(elvotraSaveAttribute.GUID))
            {
                if (aGuidToTypeInfo[elvotraSaveAttribute.GUID].Type == type)
                {
                    return;
                }
                throw new ArgumentException($"A class with GUID {elvotraSaveAttribute.GUID} is already registered. Check if the GUID is used twice");
            }

            // Any visibility is accepted, so a private parameterless constructor is enough; a
            // class with only parameterised constructors is rejected.
            var constructorInfo = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[0], null);
            if (constructorInfo == null)
            {
                throw new ArgumentException($"{nameof(TypeFactory)}:{nameof(registerType)} - Type: {type.ToString()} does not implement a default Constructor");
            }

            aGuidToTypeInfo.Add(elvotraSaveAttribute.GUID, new TypeWithConstructorInfo(constructorInfo, type));
            aTypeToGuid.Add(type, elvotraSaveAttribute.GUID);
        }


        public bool IsTypeRegisteredByGuid(Guid typeGuid)
        {
            return guidToTypeInfo.ContainsKey(typeGuid);
        }

        /// <summary>
        /// An assembly is marked as seen before the attribute check. An assembly without
        /// ElvoTraConfigurationAssemblyAttribute is therefore never inspected again.
        /// </summary>
        /// <summary>
        /// Types whose base types can't be loaded (WPF under Mono) are left out, not the whole
        /// assembly.
        /// </summary>
        private static IEnumerable<Type> getLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }

        private void registerAllClassesAndEnumsOfAssembly(Assembly assembly)
        {
            if (registeredAssemblies.Contains(assembly))
            {
                return;
            }
            registeredAssemblies.Add(assembly);

            bool hasAttribute = assembly.GetCustomAttributes(typeof(ElvoTraConfigurationAssemblyAttribute)).Any();
            if (!hasAttribute)
            {
                return;
            }

            try
            {
                foreach (var type in getLoadableTypes(assembly))
                {
                    // A type without the attribute is ignored; if reading the attribute throws,
                    // that error is wrapped with the type and assembly names.
                    ElvoTraSaveAttribute elvoTraSaveAttributeSummary = null;
                    try
                    {
                        elvoTraSaveAttributeSummary = ElvoTraSaveAttribute.GetFromTypeOrNull(type);
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException("RegisterType \"" + type.ToString() + "\" of Assembly \"" + assembly.ToString() + "\" failed.", ex);
                    }

                    if (elvoTraSaveAttributeSummary != null)
                    {
                        // Top-level interfaces and structs with the attribute are rejected here;
                        // nested ones are rejected later by registerType.
                        if (type.IsClass || type.IsEnum)
                        {
                            try
                            {
                                registerTypeAndNestedTypes(type);
                            }
                            catch (Exception ex)
                            {
                                throw new ArgumentException("RegisterType \"" + type.ToString() + "\" of Assembly \"" + assembly.ToString() + "\" failed.", ex);
                            }
                        }
                        else
                        {
                            throw new ArgumentException($"{nameof(ElvoTraSaveAttribute)} is only allowed for Classes and Enums\nAssembly: {assembly.ToString()}, Type: {type.ToString()}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string exceptionText = "Register Classes of Assembly \"" + assembly.ToString() + "\" failed.";

                // Every failure, including the already wrapped ones above, is wrapped once more
                // with the assembly name; for a ReflectionTypeLoadException the loader exceptions
                // are appended to the message text.
                if (ex is ReflectionTypeLoadException reflEx)
                {
                    exceptionText += "\nLoader Exceptions:\n";
                    foreach (var loaderException in reflEx.LoaderExceptions.NotNull().ToList())
                    {
                        exceptionText += loaderException.ToString() + "\n";
                    }
                }

                throw new ArgumentException(exceptionText, ex);
            }
        }

        private void registerAllClassesAndEnumsOfAllAssemblies()
        {
            HashSet<Assembly> loadedAssemblies = new HashSet<Assembly>();
            // Collects every assembly reachable from the loaded ones, passing "ElvoTra" to the
            // helper. Registration happens only after collection is complete.
            AppDomain.CurrentDomain.GetAssemblies().ForEach(aAssembly =>
            {
                AssemblyHelper.LoadAllReferencedAssembliesRecursive(loadedAssemblies, aAssembly, "ElvoTra");
            });

            // Registration state accumulates across assemblies, so a GUID clash between two
            // assemblies throws on whichever is registered second.
            foreach (var assembly in loadedAssemblies)
            {
                registerAllClassesAndEnumsOfAssembly(assembly);
            }
        }

        private object createObjectByTypeOrNull(Type aType)
        {
            var type = guidToTypeInfo.Where(x => x.Value.Type == aType).Single();
            return CreateObjectByTypeGuidOrNull(type.Key);
        }

        /// <summary>
        /// Unknown GUIDs, including enum GUIDs, give null. A registered class is built by its
        /// stored parameterless constructor; an exception inside that constructor surfaces wrapped
        /// in a TargetInvocationException.
        /// </summary>
        public object CreateObjectByTypeGuidOrNull(Guid typeGuid)
        {
            var info = guidToTypeInfo.GetValueOrNull(typeGuid);
            if (info != null)
            {
                return info.ConstructorInfo.Invoke(new object[0]);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Checks run in order: null arguments throw, and abstract, interface or unregistered
        /// requested types give false. Then the requested type must equal, derive from or implement
        /// the property type. Example: property type IShape with registered class Circle : IShape
        /// gives true; an unregistered Square gives false.
        /// </summary>
        public bool CanCreateType(Type propertyType, Type requestedType)
        {
            if (propertyType == null)
            {
                throw new ArgumentException("propertyType is null");
            }

            if (requestedType == null)
            {
                throw new ArgumentException("requestedType is null");
            }

            if (requestedType.IsAbstract)
            {
                return false;
            }

            if (requestedType.IsInterface)
            {
                return false;
            }

            if (!typeToGuid.ContainsKey(requestedType))
            {
                return false;
            }

            if (propertyType == requestedType)
            {
                return true;
            }

            if (propertyType.IsAssignableFrom(requestedType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans the values of the enum map one by one, since that map is keyed by GUID.
        /// </summary>
        public bool IsEnumTypeRegistered(Type aEnumType)
        {
            return elvotraEnumList.Any(x => x.Value == aEnumType);
        }

        public Type GetTypeFromElvoTraGUIDOrNull(Guid guid)
        {
            TypeWithConstructorInfo typeInfo;
            if (guidToTypeInfo.TryGetValue(guid, out typeInfo))
            {
                return typeInfo.Type;
            }

            return null;
        }

        public Type GetEnumTypeFromElvoTraEnumGUIDOrNull(Guid guid)
        {
            Type typeInfo;
            if (elvotraEnumList.TryGetValue(guid, out typeInfo))
            {
                return typeInfo;
            }

            return null;
        }

        /// <summary>
        /// Reads the attribute straight from the type, so it works for unregistered types too; a
        /// type without the attribute throws.
        /// </summary>
        public static Guid GetGuidFromType(Type type)
        {
            ElvoTraSaveAttribute attr = ElvoTraSaveAttribute.GetFromTypeOrNull(type);
            if (attr == null)
            {
                throw new ArgumentException("Type " + type.Name + " has no ElvoTraSave Attribute");
            }

            return attr.GUID;
        }

        /// <summary>
        /// Pairs a registered class with its parameterless constructor; ToString shows the full
        /// type name.
        /// </summary>
        private class TypeWithConstructorInfo
        {
            public ConstructorInfo ConstructorInfo;
            public Type Type;

            public TypeWithConstructorInfo(ConstructorInfo constructorInfo, Type type)
            {
                this.ConstructorInfo = constructorInfo;
                this.Type = type;
            }

            public override string ToString()
            {
                return this.Type.FullName;
            }
        }

        /// <summary>
        /// With no type, every registered class is listed; otherwise only those CanCreateType
        /// accepts for that type. Order follows dictionary enumeration, which is not guaranteed.
        /// </summary>
        public List<Type> GetInstantiateableTypeListForType(Type type = null)
        {
            var typeList = new List<Type>();

            foreach (var typeInfo in guidToTypeInfo.Values)
            {
                if (type != null)
                {
                    if (this.CanCreateType(type, typeInfo.Type))
                    {
                        typeList.Add(typeInfo.Type);
                    }
                }
                else
                {
                    typeList.Add(typeInfo.Type);
                }
            }

            return typeList;
        }

        public List<Type> GetInstantiateableTypeList()
        {
            return GetInstantiateableTypeListForType();
        }

        /// <summary>
        /// if property have interface type then no type check is
        /// possilbe during the persistence property load process
        /// </summary>        
        public bool IsTypeAssignable(Type propertyType, Guid aInstanceTypeGUID)
        {
            TypeWithConstructorInfo typeInfo;
            if (guidToTypeInfo.TryGetValue(aInstanceTypeGUID, out typeInfo))
            {
                if (propertyType.IsAssignableFrom(typeInfo.Type))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True as soon as one registered class can be created for aType, so an abstract base or
        /// interface counts when some registered subclass exists.
        /// </summary>
        public bool IsAssignableElvoTraSaveTypeRegistered(Type aType)
        {
            foreach (var typeInfo in guidToTypeInfo.Values)
            {
                if (this.CanCreateType(aType, typeInfo.Type))
                {
                    return true;
                }
            }

            return false;
        }
    }

}
