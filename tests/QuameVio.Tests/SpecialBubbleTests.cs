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
        public SpecialBubbleTests()
        {
            Special<ColoredBubble>(BubbleType.NormalColored);
        }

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
                    if (f.FieldType == typeof(Transform)) f.SetValue(bubble, bubble.transform);
                    else if (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(Transform) && !f.FieldType.IsAbstract)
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
        public void ATouchedPrimeBubblePopsTwoRingsWhenPrimedEachOtherTurnAThreeWayBlastItsWedgeWhereItPointsAfterTurningAndARainbowRockEachColourGroupItTouches()
        {
            Special<PrimeExplodeBubble>(BubbleType.PrimeExplodeBubble);
            var valve = Prefab("Valve", typeof(ThreeWayBubbleArtPoolable)).GetComponent<ThreeWayBubbleArtPoolable>();
            foreach (var side in new[] { "m_topPosition", "m_leftPosition", "m_rightPosition" }) Set(valve, side, valve.transform);
            Special<ThreeWayBlastBubble>(200, "m_artPrefab", valve.gameObject);
            Special<RainbowRockBubble>(201);
            var level = Level(20, "ggggggggggg", "gggggggggg", "gg.ggg.gggg");
            level.bubbles.Add(Bubble(BubbleType.PrimeExplodeBubble, 2, 2, ("primed", false)));
            level.bubbles.Add(Bubble(BubbleType.PrimeExplodeBubble, 6, 2, ("primed", false)));
            Play(level);
            Land(yellow, 2, 3);
            Settle();
            Assert.Equal(new[] { "ggggggggggg", "gggggggggg", "gg.ggg?gggg", "..y" }, Rows());
            EndTurn();
            Land(yellow, 6, 3);
            Settle();
            Assert.Equal(new[] { "ggggg...ggg", "gggg....gg", "gg.g.....gg", "..y" }, Rows());

            level = Level(20, "ggggggggggg", "gggggggggg", "ggggggggggg", "ggggg.gggg", "ggggg.ggggg", "gggggggggg", "ggggggggggg");
            level.bubbles.Add(Bubble(200, 5, 3, (ThreeWayBlastBubble.BlastIndexKey, 0L), (ThreeWayBlastBubble.RotationIndexKey, 1L)));
            Play(level);
            EndTurn();
            Land(yellow, 5, 4);
            Settle();
            Assert.Equal(new[] { "ggggggggggg", "gggggggggg", "ggggggggggg", "ggggg....g", "gggggy...gg", "gggggg..gg", "ggggggg.ggg" }, Rows());

            level = Level(20, "rrrbbyyy", "r.g");
            level.bubbles.Add(Bubble(201, 1, 1));
            Play(level);
            Land(yellow, 1, 2);
            Settle();
            Assert.Equal(new[] { "...bbyyy" }, Rows());
        }

        /// <summary>Runs frames until the board is still and no bubble holds the turn.</summary>
        void Still()
        {
            Assert.True(PlayerLoop.RunUntil(() => !Board.cells.Any(b => b.isScheduledToPop) && !Shooter.BubblesAreDropping && Board.TurnLocks.Count == 0, 600));
        }

        void StartTurn()
        {
            bool started = false;
            Shooter.TurnStartEvent += () => started = true;
            Shooter.StartTurn();
            Assert.True(PlayerLoop.RunUntil(() => started, 10));
        }

        [Fact]
        public void IceTakesTheColourOfAMatchBesideItAndPassesItOnAMirrorRecoloursItsBubbleWhenAShotLandsBesideADuplicatorTakesTheColourShotIntoItAndATwoColourBubbleMatchesEither()
        {
            Special<SmurfsIceBubble>(BubbleType.IceBubble);
            Special<LannodexMagicMirrorBubble>(202);
            Special<SmurfsDuplicatorBubble>(BubbleType.DuplicatorBubble);
            Special<QuameVio.Lannodex.Bubbles.DoubleColorBubble>(BubbleType.DoubleColorBubble);
            var level = Level(20, "rr", ".");
            foreach (var col in new[] { 2, 3, 4 }) level.bubbles.Add(Bubble(BubbleType.IceBubble, col, 0));
            Play(level);
            var ice = new[] { 2, 3, 4 }.Select(col => (SmurfsIceBubble)At(col, 0)).ToArray();
            Land(red, 0, 1);
            Assert.True(PlayerLoop.RunUntil(() => ice[0].isRevealed, 60));
            Assert.Equal(new[] { red, colorless, colorless }, ice.Select(b => b.bubbleColorMask));
            Still();
            Assert.Equal(new[] { red, red, red }, ice.Select(b => b.bubbleColorMask));
            Land(red, 4, 1);
            Still();
            Assert.Empty(Board.cells);

            level = Level(20, ".bbr");
            level.bubbles.Add(Bubble(202, 3, 0));
            Play(level);
            StartTurn();
            Land(red, 4, 0);
            Settle();
            Assert.Equal(new[] { ".bbbr" }, Rows());
            Still();
            Assert.Equal(new[] { "....r" }, Rows());
            Assert.Null(Board.GetCell(3, 0, 1));

            level = Level(20, "bb...rr");
            level.bubbles.Add(Bubble(BubbleType.DuplicatorBubble, 3, 0, ("layer", 0L)));
            level.bubbles.Add(Bubble(BubbleType.DuplicatorBubble, 9, 0, ("layer", 0L)));
            Play(level);
            var duplicator = (SmurfsDuplicatorBubble)At(3, 0);
            var other = At(9, 0);
            StartTurn();
            Assert.True(Land(red, 3, 0).isPopped);
            Assert.Equal(red, duplicator.bubbleColorMask);
            EndTurn();
            StartTurn();
            Land(red, 4, 0);
            Still();
            Assert.Equal(new[] { "bb" }, Rows());
            Assert.Equal((true, false, red), (duplicator.isPopped, other.isPopped, other.bubbleColorMask));

            level = Level(20, "rr...bb");
            level.bubbles.Add(Bubble(BubbleType.DoubleColorBubble, 2, 0, ("LeftColor", "red"), ("RightColor", "blue")));
            Play(level);
            Land(red, 0, 1);
            Settle();
            Assert.Equal(new[] { ".....bb" }, Rows());
        }
    }
}
