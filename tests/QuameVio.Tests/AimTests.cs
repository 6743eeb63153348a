using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;
using static QuameVio.BubbleShooter.BubbleColorMask;

namespace QuameVio.Tests
{
    /// <summary>The aim line and the shot previews it draws as the player aims.</summary>
    public class AimTests : GameplayTest
    {
        /// <summary>
        /// Maps a bubble type to the preview instanced under the live launcher, not to the prefab's
        /// copy.
        /// </summary>
        readonly Dictionary<int, BaseImpactAimline> m_previews = new Dictionary<int, BaseImpactAimline>();

        /// <summary>The shooter of a launcher prefab whose aim line is the game's, aiming past the first bounce, with
        /// a preview a bubble type (each with its empty, filled and landing artworks).</summary>
        SmurfsBubbleShooter PlayAiming(ILevelData level, params (int type, Type preview)[] previews)
        {
            var prefab = ShooterPrefab();
            var launcher = (BubbleLauncher)Get(prefab.GetComponent<SmurfsBubbleShooter>(), "m_bubbleLauncherPrefab");
            var line = new GameObject("SmurfAimLine");
            line.transform.SetParent(launcher.transform, false);
            var aim = line.AddComponent<SmurfAimLine>();
            var data = new List<SmurfAimLine.ImpactAimlineStructs>();
            foreach (var (type, kind) in previews)
            {
                var go = new GameObject(kind.Name);
                go.transform.SetParent(line.transform, false);
                var preview = (BaseImpactAimline)go.AddComponent(kind);
                // Only artwork fields the lookup finds on the preview's own type are set. The art
                // prefab names o, x and L become the first letter that Marks reads.
                foreach (var (art, name) in new[] { ("m_impactEmptyArtwork", "o"), ("m_impactFilledArtwork", "x"), ("m_landingOnBoardArtwork", "L") })
                    if (kind.GetField(art, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null)
                        Set(preview, art, Prefab(name, typeof(BubbleArtPoolable)).GetComponent<BubbleArtPoolable>());
                data.Add(new SmurfAimLine.ImpactAimlineStructs { BubbleTypeIndex = type, ImpactAimLine = preview });
            }
            Set(aim, "m_impactAimlineData", data);
            // With s_previews this is the normal coloured bubble's preview, the first entry.
            Set(aim, "m_defaultImpactAimLine", data[0].ImpactAimLine);
            Set(aim, "m_bubbleLauncher", launcher);
            // The launcher is wired and put in bounces2 mode before the prefab is instantiated
            // below, so the copy carries these settings.
            Set(launcher, "aimLine", aim);
            Set(launcher, "m_aimLineMode", BubbleLauncher.AimLineMode.bounces2);
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            Shooter = UnityEngine.Object.Instantiate(prefab).GetComponent<SmurfsBubbleShooter>();
            Shooter.Board = UnityEngine.Object.Instantiate(BoardPrefab()).GetComponent<SmurfBoard>();
            Shooter.Init();
            Shooter.Load(level, 20, false);
            m_previews.Clear();
            // The instances are copies, so each is matched back to its bubble type by class. This
            // relies on each preview class appearing once in the data.
            foreach (var p in Shooter.BubbleLauncher.GetComponentsInChildren<BaseImpactAimline>()) m_previews[data.First(d => d.ImpactAimLine.GetType() == p.GetType()).BubbleTypeIndex] = p;
            Walls();
            return Shooter;
        }

        /// <summary>Holds a finger on the world point for a frame.</summary>
        void Aim(Vector2 target)
        {
            // Fails the test if the queue is still animating after 300 frames.
            Assert.True(PlayerLoop.RunUntil(() => !Queue.isAnimating, 300));
            // Moved keeps the finger down, so the aim line and previews update without a shot.
            // Ended, as in the super test, releases it.
            Input.SetTouches(new Touch { fingerId = 0, position = target, phase = TouchPhase.Moved });
            PlayerLoop.Frame();
        }

        /// <summary>What the preview marks, as board rows: L landing, x a filled cell, o an empty one.</summary>
        string[] Marks(int type)
        {
            // Only active children count, and each one's kind is the first letter of its name.
            var marks = m_previews[type].transform.Cast<Transform>().Where(t => t.gameObject.activeSelf)
                .Select(t => (cell: Board.GetIndexFromWorldPoint(t.position), kind: t.name[0])).ToList();
            if (marks.Count == 0) return new string[0];
            // Rows run from 0 to the deepest marked row over 11 columns. A cell with several marks
            // shows L before x before o, and trailing dots are trimmed, so "" is an unmarked row.
            // For example, one empty-cell mark at col 5, row 3 gives "", "", "", ".....o".
            return Enumerable.Range(0, marks.Max(m => m.cell.row) + 1).Select(row => new string(Enumerable.Range(0, 11)
                .Select(col => marks.Where(m => m.cell.col == col && m.cell.row == row).Select(m => m.kind).OrderBy(k => "Lxo".IndexOf(k)).DefaultIfEmpty('.').First()).ToArray()).TrimEnd('.')).ToArray();
        }

        static readonly (int, Type)[] s_previews = { (BubbleType.NormalColored, typeof(SingleBubbleImpactAimline)), (BubbleType.SuperBubble, typeof(HeftySuperImpactAimline)),
            (BubbleType.BounceSuper, typeof(ClumsySuperImpactAimline)), (BubbleType.NorthSuper, typeof(SmurfetteSuperImpactAimline)), (BubbleType.VSplit, typeof(BrainySuperImpactAimline)),
            (BubbleType.HorizontalZapBubble, typeof(HorizontalZapImpactAimline)), (BubbleType.VerticalZapBubble, typeof(VerticalZapImpactAimline)),
            (BubbleType.RainbowBubble, typeof(RainbowImpactAimline)), (BubbleType.ColorClearBooster, typeof(ColorClearBoosterImpactAimline)) };

        [Fact]
        public void PastTheFirstBounceTheLineEndsARadiusShortOfTheShotAndAShortPathPreviewsTheCellItTakesOrForAColourClearTheBubbleItHits()
        {
            Set(BubblePrefab<FogBubble>(BubbleType.CloudBubble).GetComponent<FogBubble>(), "affectedBubblePopEffectPrefabPairs", new ColorGameObjectPair[0]);
            Set(BubblePrefab<ColorClearBoosterBubble>(BubbleType.ColorClearBooster).GetComponent<ColorClearBoosterBubble>(), "popEffectPrefabPairs", new ColorGameObjectPair[0]);
            var level = Level(20, "rrrrrrrrrrr", "gggggggggg", "bbbbbbbbbbb");
            // A cloud at col 9, row 2. The colour clear preview below leaves that cell unmarked,
            // shown as the '.' in "xxxxxLxxx.x".
            level.bubbles.Add(Bubble(BubbleType.CloudBubble, 9, 2));
            PlayAiming(level, s_previews);
            ReadyToShoot(3);
            Shooter.StartTurn();
            var line = Shooter.BubbleLauncher.GetComponentInChildren<SmurfAimLine>();

            Aim(new Vector2(6f, 0f));
            Vector2 origin = Queue.GetPositionOfSpawnPoint(0);
            Assert.True(Shooter.BubbleLauncher.GetTrajectory(origin, new Vector2(6f, 0f) - origin, false, out var path));
            var way = (path.WayPoints[1] - origin).normalized;
            // The drawn line starts 0.8 along the first leg from the spawn point and stops 0.5
            // short of the first waypoint. Rounding to 3 decimals absorbs float error.
            Assert.Equal(new[] { origin + way * 0.8f, path.WayPoints[1] - way * 0.5f }.Select(Round), ((Vector2[])Get(line, "points")).Select(Round));
            // Aiming at (6, 0) marks the empty cell at col 5, row 3, below the bottom row.
            Assert.Equal(new[] { "", "", "", ".....o" }, Marks(BubbleType.NormalColored));
            Aim(new Vector2(6.3f, 0f));
            // The preview follows the aim: at 3.5 it marks col 3 instead.
            Aim(new Vector2(3.5f, 0f));
            Assert.Equal(new[] { "", "", "", "...o" }, Marks(BubbleType.NormalColored));
            Aim(origin + new Vector2(1f, 0.6f));
            // An aim this near the spawn point leaves the normal preview with no marks.
            Assert.Empty(Marks(BubbleType.NormalColored));

            Shooter.ActivateColorClearBoosterBubble();
            Aim(new Vector2(6f, 0f));
            // Colour clear marks every blue in row 2 as filled and the struck one as landing.
            Assert.Equal(new[] { "", "", "xxxxxLxxx.x" }, Marks(BubbleType.ColorClearBooster));
            Shooter.BubbleLauncher.aimLineMode = BubbleLauncher.AimLineMode.basic;
            Aim(new Vector2(4f, 0f));
            // After switching to basic mode, aiming at 4 still gives the same marks.
            Assert.Equal(new[] { "", "", "xxxxxLxxx.x" }, Marks(BubbleType.ColorClearBooster));
        }

        [Fact]
        public void EachPreviewMarksTheCellsItsBubbleWouldStrikeFilledOrEmpty()
        {
            BubblePrefab<BombBubble>(BubbleType.SuperBubble);
            BubblePrefab<BounceSuperBubble>(BubbleType.BounceSuper);
            BubblePrefab<NorthSuperBubble>(BubbleType.NorthSuper);
            BubblePrefab<VeeSuperBubble>(BubbleType.VSplit);
            BubblePrefab<HorizontalZapBubble>(BubbleType.HorizontalZapBubble);
            BubblePrefab<VerticalZapBubble>(BubbleType.VerticalZapBubble);
            BubblePrefab<RainbowBubble>(BubbleType.RainbowBubble);
            var marks = new Dictionary<string, string[]>();
            foreach (var super in new[] { "Bomb", "Bounce", "North", "V Split" })
            {
                var level = Level(20, "rrrrrrrrrrr", "gggggggggg", "bbbbbbbbbbb");
                level.SmurfsData.SuperType = super;
                PlayAiming(level, s_previews);
                ReadyToShoot(3);
                // Boosters are checked only in the first pass. Each is switched off again so the
                // super's preview is read alone.
                if (super == "Bomb")
                    foreach (var (booster, on, off) in new (int, Action, Action)[] { (BubbleType.HorizontalZapBubble, Shooter.ActivateHorizontalZap, Shooter.DeactivateHorizontalZap),
                        (BubbleType.VerticalZapBubble, Shooter.ActivateVerticalZap, Shooter.DeactivateVerticalZap), (BubbleType.RainbowBubble, Shooter.ActivateRainbowBubble, Shooter.DeactivateRainbowBubble) })
                    {
                        on();
                        Aim(new Vector2(6f, 0f));
                        marks[booster.ToString()] = Marks(booster);
                        off();
                    }
                // The super meter is filled first so the super can be activated.
                Shooter.super.Fill();
                Shooter.ActivateSuper();
                Aim(new Vector2(6f, 0f));
                marks[super] = Marks(SuperManager.GetSuperBubbleType(super));
            }
            // For example, the horizontal zap marks all of row 3 as empty, with its landing at col
            // 5.
            Assert.Equal(new[] { "", "", "", "oooooLoooo" }, marks[BubbleType.HorizontalZapBubble.ToString()]);
            Assert.Equal(new[] { ".....xx", ".....x", ".....xx", ".....L" }, marks[BubbleType.VerticalZapBubble.ToString()]);
            Assert.Equal(new[] { "", "", ".....xx", "....oLo", ".....oo" }, marks[BubbleType.RainbowBubble.ToString()]);
            Assert.Equal(new[] { "", "....xxx", "....xxxx", "...ooLoo", "....oooo", "....ooo" }, marks["Bomb"]);
            Assert.Equal(new[] { ".....xx", "....xx", ".....xx", ".....o" }, marks["Bounce"]);
            Assert.Equal(new[] { ".....xx", "....xxx", ".....xx", ".....L" }, marks["North"]);
            Assert.Equal(new[] { "...xx..xx", "...xx.xx", "....xxxx", ".....L" }, marks["V Split"]);
        }

        [Fact]
        public void ARainbowShotPopsEachColourGroupBesideWhereItLands()
        {
            BubblePrefab<RainbowBubble>(BubbleType.RainbowBubble);
            PlayAiming(Level(20, "rrrrrrrrrrr", "gggggggggg", "bbbbbyrrbbb"), s_previews);
            ReadyToShoot(3);
            Shooter.ActivateRainbowBubble();
            Shoot(new Vector2(6f, 0f));
            Assert.True(PlayerLoop.RunUntil(() => Shooter.BubbleLauncher.lastBubbleShot is RainbowBubble shot && shot.isPopped, 300));
            Settle();
            Assert.Equal(new[] { "rrrrrrrrrrr", "gggggggggg", "bbbbb...bbb" }, Rows());
        }

        [Fact]
        public void ASuperShotPopsTheBubblesItsPreviewMarked()
        {
            BubblePrefab<BounceSuperBubble>(BubbleType.BounceSuper);
            BubblePrefab<NorthSuperBubble>(BubbleType.NorthSuper);
            BubblePrefab<VeeSuperBubble>(BubbleType.VSplit);
            foreach (var super in new[] { "Bounce", "North", "V Split" })
            {
                var level = Level(20, "rrrrrrrrrrr", "gggggggggg", "bbbbbbbbbbb", "yyyyyyyyyy");
                level.SmurfsData.SuperType = super;
                PlayAiming(level, s_previews);
                ReadyToShoot(3);
                Shooter.super.Fill();
                Shooter.ActivateSuper();
                Aim(new Vector2(7f, 0f));
                var marked = Marks(SuperManager.GetSuperBubbleType(super));
                // The board is snapshotted before the shot, and popped bubbles are found by
                // isPopped on this list rather than by reading cells afterwards.
                var board = Board.cells.ToList();
                Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(7f, 0f), phase = TouchPhase.Ended });
                PlayerLoop.Frame();
                // Touches are cleared so the next frames see no finger.
                Input.SetTouches();
                // Waits up to 300 frames for the super to pop or land, and names the super if it
                // fails.
                Assert.True(PlayerLoop.RunUntil(() => Shooter.BubbleLauncher.lastBubbleShot is BaseSuperBubble shot && (shot.isPopped || shot.isOnBoard), 300), super);
                Settle();
                var popped = board.Where(b => b.isPopped).Select(b => (b.col, b.row)).OrderBy(c => c).ToList();
                Assert.NotEmpty(popped);
                // Only x marks must match the popped cells. o and L marks are not counted.
                Assert.Equal(marked.SelectMany((row, r) => row.Select((mark, c) => (mark, c, r))).Where(m => m.mark == 'x').Select(m => (m.c, m.r)).OrderBy(c => c), popped);
            }
        }

        static (float, float) Round(Vector2 v)
        {
            return ((float)Math.Round(v.x, 3), (float)Math.Round(v.y, 3));
        }
    }
}
