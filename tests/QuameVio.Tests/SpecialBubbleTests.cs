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
        /// <summary>
        /// Every level lays normal coloured bubbles, so their prefab is registered with its art
        /// fields filled before any test builds a level.
        /// </summary>
        public SpecialBubbleTests()
        {
            Special<ColoredBubble>(BubbleType.NormalColored);
        }

        /// <summary>A bubble prefab of the database whose unset art, effect and animator prefabs are objects of their own
        /// (an animator and a renderer on each), as the game's prefab holds them.</summary>
        T Special<T>(int type, params object[] fieldThenValue) where T : BaseBubble
        {
            var bubble = BubblePrefab<T>(type).GetComponent<T>();
            // Given fields are set first, so the null check below skips them and the default art
            // never overwrites them.
            for (int i = 0; i < fieldThenValue.Length; i += 2) Set(bubble, (string)fieldThenValue[i], fieldThenValue[i + 1]);
            // DeclaredOnly on each class up to MonoBehaviour, because GetFields on the bubble type
            // alone does not return private fields declared on its base classes.
            for (var t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    // && binds tighter than ||: a field is skipped when it is neither
                    // [SerializeField] nor public, or when it already holds a value.
                    if (f.GetCustomAttribute<SerializeField>() == null && !f.IsPublic || f.GetValue(bubble) != null) continue;
                    if (f.FieldType == typeof(Transform)) f.SetValue(bubble, bubble.transform);
                    else if (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(Transform) && !f.FieldType.IsAbstract)
                    {
                        var art = Prefab(f.Name, typeof(Animator), typeof(SpriteRenderer), typeof(ParticleSystem));
                        // MainModule is a struct handle whose setters write through to the
                        // particle system, so the local copy needs no write-back.
                        var burst = art.GetComponent<ParticleSystem>().main;
                        // A single 0.2 s burst that never loops, so pop effects end and the waits
                        // on a still board can finish.
                        burst.loop = false;
                        burst.duration = 0.2f;
                        // A field typed as Animator, SpriteRenderer or ParticleSystem gets the one
                        // already on the art, never a second.
                        if (f.FieldType != typeof(GameObject) && art.GetComponent(f.FieldType) == null) art.AddComponent(f.FieldType);
                        f.SetValue(bubble, f.FieldType == typeof(GameObject) ? art : (object)art.GetComponent(f.FieldType));
                    }
                    else if (f.FieldType.IsArray) f.SetValue(bubble, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                }
            return bubble;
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
            // The first touch only primes; nothing pops yet.
            Assert.Equal(new[] { "ggggggggggg", "gggggggggg", "gg.ggg?gggg", "..y" }, Rows());
            // The second touch must come on a later turn.
            EndTurn();
            Land(yellow, 6, 3);
            Settle();
            // Everything within two rings of (6,2) clears, taking the second shot with it: row 2
            // loses cols 4-8, row 1 cols 4-7, row 0 cols 5-7, while (2,2) and the first shot stay.
            Assert.Equal(new[] { "ggggg...ggg", "gggg....gg", "gg.g.....gg", "..y" }, Rows());

            level = Level(20, "ggggggggggg", "gggggggggg", "ggggggggggg", "ggggg.gggg", "ggggg.ggggg", "gggggggggg", "ggggggggggg");
            level.bubbles.Add(Bubble(200, 5, 3, (ThreeWayBlastBubble.BlastIndexKey, 0L), (ThreeWayBlastBubble.RotationIndexKey, 1L)));
            Play(level);
            // EndTurn turns the blast once before the shot lands.
            EndTurn();
            Land(yellow, 5, 4);
            Settle();
            // The cleared wedge narrows down-right from (5,3): 4 cells in row 3, then 3, 2 and 1.
            Assert.Equal(new[] { "ggggggggggg", "gggggggggg", "ggggggggggg", "ggggg....g", "gggggy...gg", "gggggg..gg", "ggggggg.ggg" }, Rows());

            level = Level(20, "rrrbbyyy", "r.g");
            level.bubbles.Add(Bubble(201, 1, 1));
            Play(level);
            Land(yellow, 1, 2);
            Settle();
            // The red group and the lone green beside the rock both go, with the rock and the
            // shot; blue and yellow do not touch it and stay.
            Assert.Equal(new[] { "...bbyyy" }, Rows());
        }

        /// <summary>Runs frames until the board is still and no bubble holds the turn.</summary>
        void Still()
        {
            // Bounded at 600 frames, so a board that never settles fails the test instead of
            // hanging it.
            Assert.True(PlayerLoop.RunUntil(() => !Board.cells.Any(b => b.isScheduledToPop) && !Shooter.BubblesAreDropping && Board.TurnLocks.Count == 0, 600));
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
            // The ice is captured before any pop, so later reads follow the same bubbles whatever
            // the board then holds.
            var ice = new[] { 2, 3, 4 }.Select(col => (SmurfsIceBubble)At(col, 0)).ToArray();
            Land(red, 0, 1);
            Assert.True(PlayerLoop.RunUntil(() => ice[0].isRevealed, 60));
            // Read as soon as the first ice is revealed: only the ice beside the match has its
            // colour yet.
            Assert.Equal(new[] { red, colorless, colorless }, ice.Select(b => b.bubbleColorMask));
            Still();
            Assert.Equal(new[] { red, red, red }, ice.Select(b => b.bubbleColorMask));
            // All three ice bubbles are now red, so this shot beside the last one clears the
            // board.
            Land(red, 4, 1);
            Still();
            Assert.Empty(Board.cells);

            level = Level(20, ".bbr");
            level.bubbles.Add(Bubble(202, 3, 0));
            Play(level);
            StartTurn();
            Land(red, 4, 0);
            Settle();
            // The mirror recolours its red bubble at col 3 to blue, making three blues with the
            // two beside it.
            Assert.Equal(new[] { ".bbbr" }, Rows());
            Still();
            Assert.Equal(new[] { "....r" }, Rows());
            // The mirror on layer 1 goes with its bubble.
            Assert.Null(Board.GetCell(3, 0, 1));

            level = Level(20, "bb...rr");
            level.bubbles.Add(Bubble(BubbleType.DuplicatorBubble, 3, 0, ("layer", 0L)));
            level.bubbles.Add(Bubble(BubbleType.DuplicatorBubble, 9, 0, ("layer", 0L)));
            Play(level);
            var duplicator = (SmurfsDuplicatorBubble)At(3, 0);
            var other = At(9, 0);
            StartTurn();
            // The shot into the duplicator is consumed at once and leaves its colour behind.
            Assert.True(Land(red, 3, 0).isPopped);
            Assert.Equal(red, duplicator.bubbleColorMask);
            EndTurn();
            StartTurn();
            Land(red, 4, 0);
            Still();
            // The red duplicator joins the shot and the two reds, so four reds clear.
            Assert.Equal(new[] { "bb" }, Rows());
            // The far duplicator ends red as well without popping, though no shot entered it.
            Assert.Equal((true, false, red), (duplicator.isPopped, other.isPopped, other.bubbleColorMask));

            level = Level(20, "rr...bb");
            level.bubbles.Add(Bubble(BubbleType.DoubleColorBubble, 2, 0, ("LeftColor", "red"), ("RightColor", "blue")));
            Play(level);
            Land(red, 0, 1);
            Settle();
            // The double bubble matches on its red side, clearing cols 0-2; the blues beyond the
            // gap stay.
            Assert.Equal(new[] { ".....bb" }, Rows());
        }

        /// <summary>The cells of the board's container holding the cauldron's clouds (prefab name's initial, cell).</summary>
        string[] Clouds()
        {
            return Board.bubbleContainer.Cast<Transform>().Where(t => t.name.Contains("BehindCloud"))
                .Select(t => t.name[2] + " " + Board.GetIndexFromWorldPoint(t.position).col + "," + Board.GetIndexFromWorldPoint(t.position).row).Distinct().OrderBy(c => c).ToArray();
        }

        [Fact]
        public void BetweenTurnsAGhostHidesItsBubbleOrShowsItALilyPadSwapsItsTwoAFreeFlowerFloatsUpACauldronCloudsItsNeighboursEveryOtherTurnAndAButterflyFliesFromAMatchBesideIt()
        {
            Special<GhostBubble>(BubbleType.GhostBubble);
            var pad = Prefab("Pad", typeof(LillypadBubbleArtPoolable), typeof(Animator)).GetComponent<LillypadBubbleArtPoolable>();
            Set(pad, "m_animator", pad.GetComponent<Animator>());
            Special<LillyPadBubble>(BubbleType.LillyPadBubble, "m_artPrefab", pad);
            Special<LillyPadDummyBubble>(BubbleType.LillyPadBubbleDummy);
            Special<FreeFloatingBubble>(BubbleType.FloatingFlower, "m_floatCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
            Special<LannodexMagicCauldronBubble>(203);
            Special<ButterflyBubble>(BubbleType.ButterflyBubble);
            Special<CoverBubble>(BubbleType.CoverBubble);

            var level = Level(20, "grrr");
            level.bubbles.Add(Bubble(BubbleType.GhostBubble, 2, 0, ("GhostVis", false)));
            Play(level);
            // One frame first, so the ghost has hidden its bubble before the shot.
            PlayerLoop.Frame();
            Land(red, 1, 1);
            Still();
            // While hidden, the red at (2,0) does not show or join a match; visible, it would make
            // four reds with the shot and pop.
            Assert.Equal(new[] { "gr.r", ".r" }, Rows());
            EndTurn();
            // The ghost shows its bubble again at the turn's end.
            Assert.Equal(new[] { "grrr", ".r" }, Rows());
            StartTurn();
            Land(red, 4, 0);
            Still();
            Assert.Equal(new[] { "g" }, Rows());
            // The ghost goes with its bubble, leaving only the green.
            Assert.Single(Board.cells);

            level = Level(20, "rb.y");
            level.bubbles.Add(Bubble(BubbleType.LillyPadBubble, 0, 0, (LillyPadBubble.lillyPadOrientationKey, "right")));
            level.bubbles.Add(Bubble(BubbleType.LillyPadBubbleDummy, 1, 0, (LillyPadBubble.lillyPadOrientationKey, "left")));
            Play(level);
            StartTurn();
            EndTurn();
            // One turn swaps the two bubbles under the pad and its dummy.
            Assert.Equal(new[] { "br.y" }, Rows());

            level = Level(20, "rrrrrrrr", ".bb", "");
            level.bubbles.Add(Bubble(BubbleType.FloatingFlower, 2, 2, ("colorMask", "green")));
            Play(level);
            StartTurn();
            Land(blue, 3, 1);
            Still();
            // The flower stays in row 2 after its neighbours pop, until the turn ends.
            Assert.Equal(new[] { "rrrrrrrr", "", "..g" }, Rows());
            EndTurn();
            Still();
            // At the end of the turn it has floated up to (2,1).
            Assert.Equal(new[] { "rrrrrrrr", "..g" }, Rows());

            level = Level(20, "rrrrrrr", "rrr.rrr", "rrr.rrr");
            level.bubbles.Add(Bubble(203, 3, 1, ("CauldronRadius", 1L), ("isCauldronActive", false)));
            level.bubbles.Add(Bubble(BubbleType.CoverBubble, 3, 0));
            Play(level);
            StartTurn();
            // No clouds on the first turn; they appear every other turn.
            Assert.Empty(Clouds());
            EndTurn();
            StartTurn();
            // Five of the six cells around (3,1) are clouded, the cover's cell included; the empty
            // (3,2) gets none.
            Assert.Equal(new[] { "o 3,0", "r 2,1", "r 4,0", "r 4,1", "r 4,2" }, Clouds());
            EndTurn();
            RunFor(0.1f);
            // Within 0.1 s of the next turn ending the clouds are gone.
            Assert.Empty(Clouds());
            var cauldron = Board.GetCell(3, 1, 0);
            Land(red, 3, 2);
            // Checked straight after landing, with no frames run.
            Assert.True(cauldron.isPopped);

            level = Level(20, "yy.rggg");
            level.bubbles.Add(Bubble(BubbleType.ButterflyBubble, 3, 0, ("colorMask", "blue")));
            Play(level);
            StartTurn();
            Land(yellow, 2, 0);
            Still();
            EndTurn();
            Still();
            var butterfly = Board.cells.OfType<ButterflyBubble>().Single();
            // The butterfly flies along row 0 and stays on layer 0, and the red beside the match
            // keeps its colour.
            Assert.Equal((0, 0, red), (butterfly.row, butterfly.layer, At(3, 0).bubbleColorMask));
            Assert.InRange(butterfly.col, 4, 6);
            // It lands on one of the green cells 4-6, so only two remain green.
            Assert.Equal(2, Board.cells.Count(b => b.bubbleColorMask == green));
        }

        [Fact]
        public void ASuperFillPoppedWithItsBubbleFillsTheMeterByItsAmountAndGumBubblesPopInThreesOrWhenDroppedFlyIntoTheQueueWhileItHasRoom()
        {
            var effect = PopEffectPrefab();
            Special<SuperFillBubble>(BubbleType.SuperFillBubble, "m_PopEffectPositive", effect);
            SuperMeterHud();
            var level = Level(3, "bbrr");
            level.startingBubbles[0] = blue;
            level.bubbles.Add(Bubble(BubbleType.SuperFillBubble, 1, 0, (SuperFillBubble.saveDataFillAmountKey, 4L)));
            Play(level);
            Walls();
            // Walls and a ready queue of three so Shoot aims a real shot at (0,0).
            ReadyToShoot(3);
            StartTurn();
            Shoot(CellPosition(0, 0));
            // Wait for the meter to start filling, then let the fill finish.
            Assert.True(PlayerLoop.RunUntil(() => Shooter.super.fillValue > 0f, 120));
            RunFor(1f);
            Assert.Equal(new[] { "..rr" }, Rows());
            // A fill amount of 4 shows as 0.4 on the meter.
            Assert.Equal(0.4f, Shooter.super.fillValue);

            Special<TripleDentGumBubble>(BubbleType.ChompyBubble);
            level = Level(20, "rr");
            level.bubbles.Add(Bubble(BubbleType.ChompyBubble, 2, 0));
            level.bubbles.Add(Bubble(BubbleType.ChompyBubble, 3, 0));
            Play(level);
            // The shot gum is the third, so all three pop and the reds stay.
            Land(NewBubble(colorless, BubbleType.ChompyBubble), 4, 0);
            Still();
            Assert.Equal(new[] { "rr" }, Rows());

            level = Level(20, "rrrr", "???");
            // The four row-0 bubbles come first in level.bubbles, so indexes 4 to 6 are the three
            // row-1 cells.
            for (int col = 0; col < 3; col++) level.bubbles[4 + col] = Bubble(BubbleType.ChompyBubble, col, 1);
            Play(level);
            ReadyToShoot(3);
            Land(red, 4, 0);
            Still();
            EndTurn();
            Still();
            // Popping the reds drops the gum row along with them.
            Assert.Empty(Board.cells);
            // Only two of the three dropped gum bubbles get into the queue, ahead of the normal
            // ones.
            Assert.Equal(new[] { BubbleType.ChompyBubble, BubbleType.ChompyBubble, BubbleType.NormalColored, BubbleType.NormalColored }, Queue.bubbles.Select(b => b.bubbleType));
            Assert.Equal(3, Queue.bubbleCount);
        }

        [Fact]
        public void ANegativeSuperFillTintsItsArtAfterTheFirstColourInOrderOfTheBubbleItCoversOrNeutral()
        {
            var art = Prefab("NegativeArt", typeof(ParticleSystem), typeof(PopEffectNegativeBubbleArt));
            var tint = art.GetComponent<PopEffectNegativeBubbleArt>();
            Set(tint, "m_particleSystem", art.GetComponent<ParticleSystem>());
            // Neutral gets blue so each of the three tints is told apart; End colours are half of
            // Start.
            foreach (var (name, color) in new[] { ("green", UnityEngine.Color.green), ("red", UnityEngine.Color.red), ("neutral", UnityEngine.Color.blue) })
            {
                Set(tint, "m_" + name + "Start", color);
                Set(tint, "m_" + name + "End", color * 0.5f);
            }
            Special<SuperFillBubble>(BubbleType.SuperFillBubble, "m_ArtPrefabNegative", art);
            var level = Level(3, "r.r");
            // Index 1 is the second red, at col 2, swapped for a red-and-green bubble.
            level.bubbles[1] = Colored(2, 0, red | green);
            level.bubbles.Add(Colored(1, 0, colorless));
            for (int col = 0; col < 3; col++) level.bubbles.Add(Bubble(BubbleType.SuperFillBubble, col, 0, (SuperFillBubble.saveDataFillAmountKey, -2L)));
            Play(level);
            UnityEngine.Color Tint(int col) { return ((SuperFillBubble)Board.GetCell(col, 0, SuperFillBubble.SuperFillLayer)).bubbleArt.GetComponent<ParticleSystem>().main.startColor.colorMin; }
            // Col 0 is red, col 1 colourless so neutral, col 2 red and green so green, which comes
            // first in order.
            Assert.Equal(new[] { UnityEngine.Color.red, UnityEngine.Color.blue, UnityEngine.Color.green }, new[] { Tint(0), Tint(1), Tint(2) });
        }
    }
}
