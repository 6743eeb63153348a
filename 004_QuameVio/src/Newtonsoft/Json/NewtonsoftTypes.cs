/*
 * Declares a JSON serializer's settings enums and its line-info, contract-resolver and
 * value-provider contracts. It also declares XML node interfaces for converters, collection and
 * property change events, and delegates for creating objects and calling methods. The enums marked
 * Flags combine by bitwise OR.
 */
using System;
using System.Collections;

namespace Newtonsoft.Json
{
    public enum ConstructorHandling
    {
        Default = 0,
        AllowNonPublicDefaultConstructor = 1
    }

    /// <summary>
    /// IgnoreAndPopulate (3) is exactly Ignore (1) OR Populate (2).
    /// </summary>
    [Flags]
    public enum DefaultValueHandling
    {
        Include = 0,
        Ignore = 1,
        Populate = 2,
        IgnoreAndPopulate = 3
    }

    public enum Formatting
    {
        None = 0,
        Indented = 1
    }

    public interface IJsonLineInfo
    {
        bool HasLineInfo();
        int LineNumber { get; }
        int LinePosition { get; }
    }

    /// <summary>
    /// Here OptOut is 0 and OptIn is 1, the reverse of fsMemberSerialization, so converting one
    /// enum to the other by number swaps them.
    /// </summary>
    public enum MemberSerialization
    {
        OptOut = 0,
        OptIn = 1
    }

    public enum MissingMemberHandling
    {
        Ignore = 0,
        Error = 1
    }

    public enum NullValueHandling
    {
        Include = 0,
        Ignore = 1
    }

    public enum ObjectCreationHandling
    {
        Auto = 0,
        Reuse = 1,
        Replace = 2
    }

    /// <summary>
    /// All (3) is Objects (1) combined with Arrays (2).
    /// </summary>
    [Flags]
    public enum PreserveReferencesHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        All = 3
    }

    public enum ReferenceLoopHandling
    {
        Error = 0,
        Ignore = 1,
        Serialize = 2
    }

    public enum Required
    {
        Default = 0,
        AllowNull = 1,
        Always = 2
    }

    /// <summary>
    /// All is 3, Objects OR Arrays, while Auto is its own bit, 4. All therefore does not include
    /// Auto, and All &amp; Auto is 0.
    /// </summary>
    [Flags]
    public enum TypeNameHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        Auto = 4,
        All = 3
    }
}

namespace Newtonsoft.Json.Converters
{
    /// <summary>
    /// Adds the declaration's read-only version and settable encoding and standalone values to
    /// IXmlNode.
    /// </summary>
    internal interface IXmlDeclaration : IXmlNode
    {
        string Version { get; }
        string Encoding { get; set; }
        string Standalone { get; set; }
    }

    internal interface IXmlElement : IXmlNode
    {
        void SetAttributeNode(IXmlNode attribute);
        string GetPrefixOfNamespace(string namespaceURI);
    }

    public enum JsonDateTimeSerializationMode
    {
        Local = 0,
        Utc = 1,
        Unspecified = 2,
        RoundtripKind = 3
    }
}

namespace Newtonsoft.Json.ObservableSupport
{
    public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);

    public interface INotifyCollectionChanged
    {
        event NotifyCollectionChangedEventHandler CollectionChanged;
    }

    public interface INotifyPropertyChanging
    {
        event PropertyChangingEventHandler PropertyChanging;
    }

    public enum NotifyCollectionChangedAction
    {
        Add = 0,
        Remove = 1,
        Replace = 2,
        Move = 3,
        Reset = 4
    }

    public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);

    public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}

namespace Newtonsoft.Json.Schema
{
    public enum UndefinedSchemaIdHandling
    {
        None = 0,
        UseTypeName = 1,
        UseAssemblyQualifiedName = 2
    }

    public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);
}

namespace Newtonsoft.Json.Serialization
{
    public interface IContractResolver
    {
        JsonContract ResolveContract(Type type);
    }

    internal interface IMetadataTypeAttribute
    {
        Type MetadataClassType { get; }
    }

    /// <summary>
    /// Reads and writes a member's value on a given target, with both passed as object.
    /// </summary>
    public interface IValueProvider
    {
        void SetValue(object target, object value);
        object GetValue(object target);
    }

    /// <summary>
    /// T appears in neither the parameters nor the return type. The arguments arrive as a params
    /// array, and the result is an object.
    /// </summary>
    public delegate object ObjectConstructor<T>(params object[] args);
}

namespace Newtonsoft.Json.Utilities
{
    internal delegate T Creator<T>();

    public delegate object D1();

    /// <summary>
    /// Each wrapper interface adds the underlying wrapped object on top of a non-generic collection
    /// interface.
    /// </summary>
    internal interface IWrappedCollection : IList
    {
        object UnderlyingCollection { get; }
    }

    internal interface IWrappedDictionary : IDictionary
    {
        object UnderlyingDictionary { get; }
    }

    internal interface IWrappedList : IList
    {
        object UnderlyingList { get; }
    }

    /// <summary>
    /// Calls a method on a typed target with a params argument array and returns a typed result.
    /// </summary>
    internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
