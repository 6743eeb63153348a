/*
 * Declares contracts and small types for an inspector and serializer. They cover comment
 * severities, hooks before and after each direction of serialization, and Unity object references
 * stored under integer ids. They also cover objects that save and restore their state as string
 * key and value lists, filters over inspected members, and metadata and serializer providers.
 * JsonNetOperatorHack holds one shared operator in a static field.
 */
using System;
using System.Collections.Generic;
using FullInspector.Internal;
using UnityEngine;

namespace FullInspector
{
    public enum CommentType
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }

    public interface IGraphMetadataItemPersistent
    {
        bool ShouldSerialize();
    }

    public interface IInspectedMemberFilter
    {
        /// <summary>
        /// The two overloads let one filter decide on properties and on methods separately.
        /// </summary>
        bool IsInterested(InspectedProperty property);
        bool IsInterested(InspectedMethod method);
    }

    public interface IInspectorAttributeOrder
    {
        /// <summary>
        /// Order is a double, so an attribute can take a fractional value and sort between two
        /// whole-number values.
        /// </summary>
        double Order { get; }
    }

    public interface ISerializationCallbacks
    {
        void OnBeforeSerialize();
        void OnAfterSerialize();
        void OnBeforeDeserialize();
        void OnAfterDeserialize();
    }

    public interface ISerializationOperator
    {
        /// <summary>
        /// Takes an int storage id, which is the same type that StoreObjectReference returns.
        /// </summary>
        UnityEngine.Object RetrieveObjectReference(int storageId);
        int StoreObjectReference(UnityEngine.Object obj);
    }

    public interface ISerializedObject
    {
        void RestoreState();
        void SaveState();
        bool IsRestored { get; set; }
        /// <summary>
        /// Object references sit in their own list, apart from the string key and value lists
        /// below.
        /// </summary>
        List<UnityEngine.Object> SerializedObjectReferences { get; set; }
        /// <summary>
        /// Keys and values are two separate string lists instead of one dictionary.
        /// </summary>
        List<string> SerializedStateKeys { get; set; }
        List<string> SerializedStateValues { get; set; }
    }

    public struct fiGraphMetadataChild
    {
        public fiGraphMetadata Metadata;
    }

    public interface fiICollectionAttributeProvider
    {
        IEnumerable<object> GetAttributes();
    }

    public interface fiIPersistentMetadataProvider
    {
        void RestoreData(fiUnityObjectReference target);
        void Reset(fiUnityObjectReference target);
        Type MetadataType { get; }
    }

    public interface fiISerializerMetadata
    {
        Guid SerializerGuid { get; }
        Type SerializerType { get; }
        Type[] SerializationOptInAnnotationTypes { get; }
        Type[] SerializationOptOutAnnotationTypes { get; }
    }

    public interface fiSettingsProcessor
    {
        void Process();
    }

    public interface tkContextLabelRequest
    {
        GUIContent Label { get; set; }
    }

    public interface tkCustomEditor
    {
        tkControlEditor GetEditor();
    }
}

namespace FullInspector.Internal
{
    public interface fiIGraphMetadataStorage
    {
        void RestoreData(fiUnityObjectReference target);
    }

    public interface fiILoadedSerializers
    {
        Type DefaultSerializerProvider { get; }
        Type[] AllLoadedSerializerProviders { get; }
    }

    public interface fiIValueProxyAPI
    {
        object Value { get; set; }
        void SaveState();
        void LoadState();
    }
}

namespace FullInspector.LayoutToolkit
{
    public enum fiExpandMode
    {
        Expand = 0,
        Fixed = 1
    }
}

namespace FullInspector.Serializers.JsonNet
{
    public static class JsonNetOperatorHack
    {
        /// <summary>
        /// A public static field, so any code can assign it and every reader sees the same value.
        /// It is null until something assigns it.
        /// </summary>
        public static ISerializationOperator ActivateOperator;
    }
}
