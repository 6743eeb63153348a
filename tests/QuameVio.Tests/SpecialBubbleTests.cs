using System;
using System.Linq;
using System.Reflection;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;
using static QuameVio.BubbleShooter.BubbleColorMask;

namespace QuameVio.Tests
{
    /// <summary>The special bubbles a level places, through the shooter's landing and turns.</summary>
    public class SpecialBubbleTests : GameplayTest
    {
        /// <summary>A bubble prefab of the database whose unset art, effect and animator prefabs are objects of their own
        /// (an animator and a renderer on each), as the game's prefab holds them.</summary>
        T Special<T>(int type, params object[] fieldThenValue) where T : BaseBubble
        {
            var bubble = BubblePrefab<T>(type).GetComponent<T>();
            for (int i = 0; i < fieldThenValue.Length; i += 2) Set(bubble, (string)fieldThenValue[i], fieldThenValue[i + 1]);
            for (var t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.GetCustomAttribute<SerializeField>() == null && !f.IsPublic || f.GetValue(bubble) != null) continue;
                    if (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(Transform) && !f.FieldType.IsAbstract)
                    {
                        var art = Prefab(f.Name, typeof(Animator), typeof(SpriteRenderer), typeof(ParticleSystem));
                        if (f.FieldType != typeof(GameObject) && art.GetComponent(f.FieldType) == null) art.AddComponent(f.FieldType);
                        f.SetValue(bubble, f.FieldType == typeof(GameObject) ? art : (object)art.GetComponent(f.FieldType));
                    }
                    else if (f.FieldType.IsArray) f.SetValue(bubble, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                }
            return bubble;
        }

        void EndTurn()
        {
            bool ended = false;
            Shooter.TurnEndEvent += () => ended = true;
            Shooter.EndTurn();
            Assert.True(PlayerLoop.RunUntil(() => ended, 10));
        }

        [Fact]
        public void Scratch()
        {
            Special<ThreeWayBlastBubble>(200);
            Special<RainbowRockBubble>(201);
            var level = Level(20, "ggggggggggg", "gggggggggg", "ggggggggggg", "ggggg.gggg", "ggggg.ggggg", "gggggggggg", "ggggggggggg");
            level.bubbles.Add(Bubble(200, 5, 3, ("BlastIndex", 0L), ("RotationIndex", 1L)));
            Play(level);
            EndTurn();
            Land(yellow, 5, 4);
            Settle();
            System.IO.File.WriteAllText("/tmp/scratch/sp.txt", string.Join("|", Rows()) + "\n");
            level = Level(20, "rrrbbyyy", "r.g");
            level.bubbles.Add(Bubble(201, 1, 1));
            Play(level);
            Land(yellow, 1, 2);
            Settle();
            System.IO.File.AppendAllText("/tmp/scratch/sp.txt", string.Join("|", Rows()) + "\n");
        }
    }
}
