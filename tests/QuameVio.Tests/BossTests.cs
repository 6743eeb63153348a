using System.Linq;
using FullInspector;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;
using static QuameVio.BubbleShooter.BubbleColorMask;

namespace QuameVio.Tests
{
    /// <summary>Boss levels: the boss shooter the game makes for them runs the boss states of the gameplay FSM.</summary>
    public class BossTests : GameplayTest
    {
        BossAnimationLoader m_loader;

        /// <summary>Starts the boss level in the gameplay scene (its game holding the boss shooter prefab, the scene
        /// its boss loader and camera), up to the first shot.</summary>
        BossBubbleShooter PlayBoss(SmurfsLevelData level)
        {
            level.GameMode = "BossOnly";
            // Paired with level index 9, which is set below.
            ResourcesFolder("LannodexLevelData/level_10.txt",
                SerializationHelpers.SerializeToContent<SmurfsLevelData, JsonNetSerializer>(level));
            Launched();
            var freezeArt = Prefab("FreezeArt", typeof(FreezeBallArtPoolable));
            Set(freezeArt.GetComponent<FreezeBallArtPoolable>(), "m_freezeBubbleEffect", new GameObject("Effect"));
            ((GameObject)Get(freezeArt.GetComponent<FreezeBallArtPoolable>(), "m_freezeBubbleEffect")).transform.SetParent(freezeArt.transform, false);
            Set(BubblePrefab<FreezeBallBubble>(BubbleType.FreezeBall).GetComponent<FreezeBallBubble>(), "artPrefab", freezeArt);
            Set(BubblePrefab<ColoredBubble>(BubbleType.NormalColored).GetComponent<ColoredBubble>(), "m_artPrefab", Prefab("Art"));
            Set(BubblePrefab<CoverBubble>(BubbleType.CoverBubble).GetComponent<CoverBubble>(), "artPrefab", Prefab("CoverArt"));
            // The MainCamera tag lets Camera.main, which Shoot uses, find this camera.
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, 9);
            BaseGameInitializer.SetLevelConfiguration(SmurfGameInitializer.isReplayKey, true);
            Walls();
            var scene = GameplayScene();
            // The boss shooter prefab is put into the scene's game prefab before the game is
            // created.
            Set(Get(scene, "gamePrefab"), "m_bossBubbleShooterPrefab", ShooterPrefab(typeof(BossBubbleShooter)).GetComponent<BossBubbleShooter>());
            // Kept to reach the boss figure the loader instantiates.
            Set(scene, "m_bossAnimationLoader", m_loader = new GameObject("BossLoader").AddComponent<BossAnimationLoader>());
            WaitForGame();
            return (BossBubbleShooter)Shooter;
        }

        /// <summary>Shoots at the world point through the scene's camera.</summary>
        new void Shoot(Vector2 target)
        {
            // The world point is turned into a screen point, since the base Shoot takes one.
            base.Shoot(Camera.main.WorldToScreenPoint(target));
        }

        static BubbleTypeBubbleDataPair FreezeBall(int col, int row)
        {
            // Freeze balls get layer 1 in their data.
            return Bubble(BubbleType.FreezeBall, col, row, ("layer", 1L));
        }

        /// <summary>A level whose red group holds up two freeze balls (cast over green bubbles), shot at by reds.</summary>
        static SmurfsLevelData TwoBallLevel(short ballsRequired)
        {
            // The reds at (6,0), (7,0) and (7,1) hold up the cells at (5,1) and (6,1), where the
            // two freeze balls go.
            var level = Level(5, "bbbb..rr", ".....ggr");
            level.bubbles.Add(FreezeBall(5, 1));
            level.bubbles.Add(FreezeBall(6, 1));
            level.SmurfsData.FreezeBallsRequired = ballsRequired;
            // The first five shots are red, so a shot at the red group pops it.
            for (int i = 0; i < 5; i++) level.startingBubbles[i] = red;
            return level;
        }

        void ShootTheReds()
        {
            Shoot(CellPosition(7, 0) + new Vector2(0.3f, 0f));
        }

        [Fact]
        public void ABossLevelLoadsItsBossPlaysItsIntroCastsTheFreezeBallsOverTheirBubblesAndTheBallsItNeedsKillItAndWin()
        {
            var boss = PlayBoss(TwoBallLevel(2));
            var figure = m_loader.bossAnim;
            var animator = figure.GetComponentInChildren<Animator>(true);
            Assert.Same(m_loader.transform, figure.transform.parent);
            Assert.Equal((true, true, true), (animator.gameObject.activeSelf, figure.GetComponentInChildren<MeshRenderer>().enabled, animator.GetBool("CastState")));
            Assert.Equal(new[] { "bbbb..rr", ".....??r" }, Rows());
            Assert.Equal(new[] { typeof(FreezeBallBubble), typeof(FreezeBallBubble) }, new[] { At(5, 1), At(6, 1) }.Select(b => b.GetType()));
            Assert.Null(Board.GetCell(5, 1, 1));

            var lives = new System.Collections.Generic.List<float>();
            boss.BossLifeChanged += lives.Add;
            var over = new System.Collections.Generic.List<bool>();
            boss.GameOverEvent += over.Add;
            ShootTheReds();
            Assert.True(PlayerLoop.RunUntil(() => over.Count > 0, 600));
            // With 2 balls required, each ball takes half the life: 0.5, then 0.
            Assert.Equal(new[] { 0.5f, 0f }, lives);
            Assert.Equal(new[] { true }, over);
            Assert.Equal((true, true, false), (animator.GetBool("GetHitState"), animator.GetBool("DeathState"), animator.GetBool("RaiseBubblesState")));
            Assert.Equal(new[] { "bbbb" }, Rows());
        }

        [Fact]
        public void EachCounterAttackWhoseHealthTheBossFellToPlacesItsBubblesBesideTheBoardsOnceCoveredByItsChance()
        {
            var level = TwoBallLevel(4);
            // Two of four balls leave 0.5 life, so only the 75 and 50 settings fire. The 90 one is
            // disabled and 25 is not reached. That gives two reds and one blue, with the blue
            // covered at 100 percent.
            level.SmurfsData.BossCounterAttacks = new[]
            {
                new CounterAttackSetting { enabled = true, healthPercent = 25, numberOfAttacks = 3, yellowWeight = 1 },
                new CounterAttackSetting { enabled = false, healthPercent = 90, numberOfAttacks = 3, greenWeight = 1 },
                new CounterAttackSetting { enabled = true, healthPercent = 50, numberOfAttacks = 1, coverPercent = 100, blueWeight = 1 },
                new CounterAttackSetting { enabled = true, healthPercent = 75, numberOfAttacks = 2, redWeight = 1 },
            };
            var boss = PlayBoss(level);
            var animator = m_loader.bossAnim.GetComponentInChildren<Animator>(true);
            var blues = Board.cells.Where(b => b.bubbleColorMask == blue).ToList();
            int counters = 0;
            boss.BossCounterActivated += () => counters++;

            ShootTheReds();
            Assert.True(PlayerLoop.RunUntil(() => Shooter.TurnCount == 2 && Shooter.InputEnabled, 600));
            var placed = Board.cells.Except(blues).ToList();
            // All fired thresholds raise the counter event once in that turn.
            Assert.Equal((0.5f, 1, true, 0), (boss.bossLife, counters, animator.GetBool("RaiseBubblesState"), animator.GetInteger("WhichIdle")));
            Assert.Equal(new[] { "Colored0 " + blue, "Colored0 " + red, "Colored0 " + red, "Cover1 " + colorless },
                placed.Select(b => b.GetType().Name.Replace("Bubble", "") + b.layer + " " + b.bubbleColorMask).OrderBy(s => s));
            // Each placed bubble lands beside a bubble already on layer 0.
            Assert.All(placed, b => Assert.Contains(b.Position.GetNeighbors(), n => Board.GetCell(n, 0) != null && Board.GetCell(n, 0) != b));
            // The cover sits over the blue it came with.
            Assert.Equal(blue, Board.GetCell(placed.Single(b => b is CoverBubble).Position, 0).bubbleColorMask);

            Shoot(CellPosition(1, 0));
            Assert.True(PlayerLoop.RunUntil(() => Shooter.TurnCount == 3 && Shooter.InputEnabled, 600));
            // A later turn with no new threshold crossed fires no counter attack.
            Assert.Equal(1, counters);
        }
    }
}
