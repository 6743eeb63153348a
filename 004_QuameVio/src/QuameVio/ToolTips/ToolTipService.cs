/*
 * Singleton registry that maps inspector-configured names to tooltip prefabs and creates each
 * tooltip under the target canvas on its first request. CreateInstance loads the service prefab
 * from Resources and sets instance. Awake keeps the object across scene loads and builds the name
 * lookup. CleanToolTips destroys instances whose last opening ended long enough ago, and the next
 * request rebuilds them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.ToolTips
{
    [AddComponentMenu("QuameVio/UI/Tool Tip Service")]

    public class ToolTipService : MonoBehaviour
    {
        public Canvas TargetCanvas { get { return targetCanvas; } }
        [SerializeField] private Canvas targetCanvas;
        [SerializeField] private List<ToolTipTarget> toolTips = new List<ToolTipTarget>();

        private Dictionary<string, ToolTipTarget> tips;
        public static ToolTipService instance { get; private set; }

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            tips = new Dictionary<string, ToolTipTarget>();

            // Dictionary.Add throws on a duplicate key, so each ToolTipTarget name must be unique.
            for (int i = 0; i < toolTips.Count; i++)
                tips.Add(toolTips[i].name, toolTips[i]);
        }

        public T GetToolTip<T>(string key) where T : ToolTipBase
        {
            if (string.IsNullOrEmpty(key))
            {
                LogIt.Error(this, "Missing Tool Tip Key");
                return null;
            }

            if (tips.ContainsKey(key))
            {
                var target = tips[key];

                // ToolTipTarget is a class, so storing actual here updates the same entry that the
                // toolTips list holds and CleanToolTips reads.
                if (target.actual == null && target.prefab != null)
                {
                    target.actual = Instantiate(target.prefab);
                    target.actual.transform.name = target.name + "(ToolTip)";
                    target.actual.transform.SetParent(targetCanvas.transform);
                    target.actual.transform.localScale = Vector3.one;
                }

                // The `as` cast yields null when the instance is not a T, rather than throwing.
                return target.actual as T;
            }

            return null;
        }

        public void OpenAt(ToolTipBase toolTip, Vector2 where)
        {
            // x and y are kept, and z is taken from the canvas so the tooltip sits on the canvas
            // plane.
            toolTip.OpenAt(new Vector3(where.x, where.y, targetCanvas.transform.position.z));
        }

        public void Open(ToolTipBase toolTip)
        {
            toolTip.Open();
        }

        public void CleanToolTips(float oldest = 0)
        {
            // With oldest 5 at Time.time 20, the cutoff is 15, so instances whose lastUse is 15 or
            // less are destroyed. The default of 0 removes those whose lifetime has already ended.
            var now = Time.time - oldest;

            for (int i = 0; i < toolTips.Count; i++)
            {
                if (toolTips[i].actual == null || toolTips[i].actual.lastUse > now) continue;
                // The tooltip's whole GameObject is destroyed.
                Destroy(toolTips[i].actual.gameObject);
                // Clearing the reference lets GetToolTip instantiate a fresh copy on the next
                // request.
                toolTips[i].actual = null;
            }
        }

        public static void CreateInstance()
        {
            ToolTipService prefab = Resources.Load<ToolTipService>("ToolTipService");
            instance = Instantiate(prefab);
        }
    }

    /// <summary>
    /// Inspector entry pairing a lookup name with a prefab; actual is hidden from the inspector and
    /// filled at run time.
    /// </summary>
    [System.Serializable]
    public class ToolTipTarget
    {
        public ToolTipBase prefab;
        [HideInInspector]
        public ToolTipBase actual;
        public string name = string.Empty;
    }
}
