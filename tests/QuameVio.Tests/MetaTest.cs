using System;
using System.Reflection;
using HutongGames.PlayMaker;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Tests
{
    /// <summary>The collection scene's parts as the scene holds them: components with their serialized fields set
    /// before they wake, and the "Collection" FSM whose states run the collection actions.</summary>
    public abstract class MetaTest : EngineTest
    {
        /// <summary>The program started (ServiceInitializer's services and the other launch methods) with the remote
        /// settings of the first scene's SDK object loaded.</summary>
        protected static void StartGame()
        {
            StartProgram();
            LoadConstants();
        }

        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static FieldInfo Field(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Fields | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }

        /// <summary>Sets a field as the scene or the inspector sets it.</summary>
        internal static void Set(object target, string field, object value) { Field(target.GetType(), field).SetValue(target, value); }

        internal static T Get<T>(object target, string field) { return (T)Field(target.GetType(), field).GetValue(target); }

        /// <summary>A scene object holding the component, its fields set (name, then value) before it wakes.</summary>
        protected static T SceneObject<T>(string name, params object[] fieldThenValue) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var component = go.AddComponent<T>();
            for (int i = 0; i < fieldThenValue.Length; i += 2) Set(component, (string)fieldThenValue[i], fieldThenValue[i + 1]);
            go.SetActive(true);
            return component;
        }

        /// <summary>Gives the component's serialized fields these values (name, then value), and every other unset one
        /// an object of its own, as the prefab or scene holding the component does: engine objects (a child object, a
        /// component of the engine on a child of its own, a clip), empty arrays and lists.</summary>
        internal static T Wire<T>(T component, params object[] fieldThenValue) where T : Component
        {
            for (int i = 0; i < fieldThenValue.Length; i += 2) Set(component, (string)fieldThenValue[i], fieldThenValue[i + 1]);
            for (var t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(component) != null) continue;
                    var value = Make(f.FieldType, f.Name, component.transform);
                    if (value != null) f.SetValue(component, value);
                }
            return component;
        }

        static object Make(Type type, string name, Transform parent)
        {
            bool engine = (type.Namespace ?? "").StartsWith("UnityEngine") || (type.Namespace ?? "").StartsWith("Spine");
            if (type == typeof(GameObject) || (engine && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
            {
                var part = new GameObject(name, typeof(RectTransform));
                part.transform.SetParent(parent, false);
                return type == typeof(GameObject) ? part : type == typeof(Transform) || type == typeof(RectTransform) ? part.transform : (object)part.AddComponent(type);
            }
            if (engine && typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) return Activator.CreateInstance(type);
            return null;
        }

        /// <summary>A scene object holding the component, wired (see Wire) before it wakes.</summary>
        internal static T Wired<T>(string name, params object[] fieldThenValue) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            var component = Wire(go.AddComponent<T>(), fieldThenValue);
            go.SetActive(true);
            return component;
        }

        /// <summary>An asset (a ScriptableObject) of these serialized fields.</summary>
        protected static T Asset<T>(string json) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            JsonUtility.FromJsonOverwrite(json, asset);
            return asset;
        }

        /// <summary>The "Collection" FSM with its scene references (field of CollectionFsmReferences, then value).</summary>
        protected static PlayMakerFSM CollectionFsm(params object[] referenceThenValue)
        {
            var references = SceneObject<CollectionFsmReferences>("Collection", referenceThenValue);
            return references.gameObject.AddComponent<PlayMakerFSM>();
        }

        /// <summary>Enters a state of the FSM made of these actions; returns the last event the FSM received.</summary>
        protected static FsmEvent Enter(PlayMakerFSM fsm, params FsmStateAction[] actions)
        {
            fsm.Fsm.EnterState(actions);
            return fsm.Fsm.LastEvent;
        }

        protected static SmurfsPlayerData Player { get { return SmurfsSaveService.Instance.playerData; } }

        /// <summary>The placemat of the Collection scene (with its scroll view and NPC parent), the main camera beside it.</summary>
        internal static PlacematViewModel Placemat()
        {
            MainCamera();
            return SceneObject<PlacematViewModel>("Placemat", "m_scrollRect", SceneObject<UnityEngine.UI.ScrollRect>("Scroll"), "m_npcParentTransform",
                new GameObject("Npcs").transform, "m_scaler", new GameObject("Scaler", typeof(RectTransform)).GetComponent<RectTransform>());
        }

        /// <summary>The placemat holding these NPCs of the player's record, filled by the FSM's PopulatePlacematAction.</summary>
        protected static void Populate(PlayMakerFSM fsm, params NpcPlacematData[] npcs)
        {
            Player.placematPositions.npcs = npcs;
            Player.placematPositions.TileSpacesHaveBeenAssigned = true;
            Enter(fsm, new PopulatePlacematAction());
        }

        protected static NpcPlacematData Npc(string uniqueId, string npcId, int x, int y, string location = "villageLocation")
        {
            return new NpcPlacematData(uniqueId, npcId, location, new int2(x, y), false);
        }

        protected static Camera MainCamera()
        {
            return new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        }
    }
}
