using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;
using static QuameVio.BubbleShooter.BubbleColorMask;

namespace QuameVio.Tests
{
    /// <summary>The rules of the board: matching, dropping, landing, turns.</summary>
    public class GameplayTests : GameplayTest
    {
        [Fact]
        public void ALandedColourGroupPopsInRipplesByHopsFromTheShotAndLeavesOutALockedBubble()
        {
            Play(Level(20, "rr"));
            // Locked, the bubble at (1, 0) is left out of the colour group, so the two reds that
            // remain make no match.
            At(1, 0).AddLock();
            Land(red, 0, 1);
            Settle();
            Assert.Equal(new[] { "rr", "r" }, Rows());

            At(1, 0).RemoveLock();
            var shot = Land(red, 1, 1);
            // By 0.05 s only the shot has popped, since every other bubble is at least one hop
            // away.
            RunFor(0.05f);
            Assert.Equal(new[] { true, false, false, false }, new[] { shot, At(1, 0), At(0, 1), At(0, 0) }.Select(b => b == null || b.isPopped));
            // By 0.15 s the one-hop bubbles have popped, and (0, 0), two hops away, has not.
            RunFor(0.1f);
            Assert.Equal(new[] { true, true, false }, new[] { At(1, 0), At(0, 1), At(0, 0) }.Select(b => b == null || b.isPopped));
            Settle();
            Assert.Empty(Board.cells);
        }

        [Fact]
        public void AtTheTurnsEndUnheldBubblesFallWithEveryLayerOfTheirCellAndTheFirstRowIsTheLevelsTopOne()
        {
            BubblePrefab<CoverBubble>(BubbleType.CoverBubble);
            var level = Level(20, "r", "gg", "b", "y", "p");
            // The cover sits on layer 1 of cell (0, 4), over the purple bubble.
            level.bubbles.Add(Bubble(BubbleType.CoverBubble, 0, 4));
            Play(level);
            var cover = Board.GetCell(0, 4, 1);
            bool ended = false;
            Shooter.TurnEndEvent += () => ended = true;

            Land(green, 1, 2);
            Settle();
            // Popping the green row leaves rows 2 to 4 unheld, but they stay in place until the
            // turn ends.
            Assert.Equal(new[] { "r", "", "b", "y", "p" }, Rows());
            Shooter.EndTurn();
            Assert.True(PlayerLoop.RunUntil(() => ended, 10));
            // The cover falls with its cell.
            Assert.True(cover.isDropped);
            Settle();
            Assert.Equal(new[] { "r" }, Rows());
            Assert.Null(Board.GetCell(0, 4, 1));

            // The first two rows are empty, so row 2 counts as the top and holds the bubbles under
            // it.
            Play(Level(20, "", "", "rr", ".b"));
            ended = false;
            Shooter.TurnEndEvent += () => ended = true;
            Shooter.EndTurn();
            Assert.True(PlayerLoop.RunUntil(() => ended, 10));
            Assert.Equal(new[] { "", "", "rr", ".b" }, Rows());
        }

        [Fact]
        public void TurnsGoOnUntilTheBoardIsClearOrTheShotsRunOutAndASecondChanceGivesTheConfiguredShots()
        {
            ResourcesFolder();
            Launched();
            var level = Level(1, "rr");
            level.startingBubbles[0] = red;
            Play(level);
            var over = new System.Collections.Generic.List<bool>();
            Shooter.GameOverEvent += over.Add;
            Shooter.StartGame();
            Assert.True(PlayerLoop.RunUntil(() => Shooter.InputEnabled, 300));
            Assert.Equal((1, 1, red), (Shooter.TurnCount, Queue.bubbles.Length, Queue.activeBubble.bubbleColorMask));

            Shooter.Pause();
            // Pausing turns shooting off and resuming turns it back on.
            Assert.False(Shooter.BubbleLauncher.shootingEnabled);
            Shooter.Resume();
            Assert.True(Shooter.BubbleLauncher.shootingEnabled);
            Shoot(CellPosition(1, 0));
            Assert.True(PlayerLoop.RunUntil(() => over.Count > 0, 300));
            // A cleared board ends the game with true.
            Assert.Equal(new[] { true }, over);
            Assert.True(Shooter.GameIsOver);
            Assert.Empty(Board.cells);

            UpdateRemoteSettings(("SECOND_CHANCE_BUBBLES_GIVEN", new[] { "value", "3" }));
            level = Level(2, "rr");
            // Two yellow shots that cannot match the reds use up the shots.
            level.startingBubbles[0] = level.startingBubbles[1] = yellow;
            Play(level);
            over.Clear();
            Shooter.GameOverEvent += over.Add;
            Shooter.StartGame();
            Shoot(CellPosition(0, 0));
            Shoot(CellPosition(0, 0));
            Assert.True(PlayerLoop.RunUntil(() => over.Count > 0, 300));
            Assert.Equal(new[] { false }, over);
            // After two turns there are 4 cells: 2 reds and 2 landed yellows.
            Assert.Equal((2, 0, 4), (Shooter.TurnCount, Queue.bubbleCount, Board.cells.Length));
            Shooter.Pause();
            Shooter.Resume();
            // After a loss, resuming does not turn input back on.
            Assert.False(Shooter.InputEnabled);

            Shooter.SecondChance();
            Assert.True(PlayerLoop.RunUntil(() => Shooter.InputEnabled, 300));
            // The second chance gives the 3 configured shots, and the game is no longer over.
            Assert.Equal((3, 3, 2, false), (Shooter.TurnCount, Queue.bubbleCount, Queue.bubbles.Length, Shooter.GameIsOver));
        }

        [Fact]
        public void AShippedLevelsColourFillsItsSuperMeterAndTheLevelLostWithItsShotsEnds()
        {
            ResourcesFolder();
            Launched();
            RunDownloads();
            Set(BubblePrefab<ColoredBubble>(BubbleType.NormalColored).GetComponent<ColoredBubble>(), "m_popEffectPrefab", PopEffectPrefab());
            SuperMeterHud();
            var level = (SmurfsLevelData)LevelDatabase.GetLevelData(1);
            level.bubbleCount = 1;
            level.startingBubbles[0] = red;
            // Index 0 plays the shipped level 1, whose super is a red Bomb.
            Play(level, 0);
            Assert.Equal(("Bomb", red, 0f), (Shooter.super.superType, Shooter.super.superColor, Shooter.super.fillValue));
            var over = new System.Collections.Generic.List<bool>();
            Shooter.GameOverEvent += over.Add;
            Shooter.StartGame();
            Shoot(CellPosition(2, 5));
            Assert.True(PlayerLoop.RunUntil(() => over.Count > 0, 300), "the lost level did not end");
            // Two seconds let the pop effects reach the meter before the check.
            RunFor(2f);
            Assert.Equal((0.3f, false, true), (Shooter.super.fillValue, over[0], Shooter.GameIsOver));
        }

        [Fact]
        public void AimBouncesOffTheSideWallsToStopACellShortOfTheBubbleItMeetsAndTheShotFliesThatPathToTheCellThere()
        {
            var level = Level(3, "rrrrrrrrrrr");
            level.startingBubbles[0] = blue;
            Play(level);
            Walls();
            var launcher = Shooter.BubbleLauncher;
            Vector2 origin = Queue.GetPositionOfSpawnPoint(0), target = CellPosition(7, 0);
            // The target is mirrored across the right wall at x = 10.5, so a straight aim at the
            // mirror point hits the wall.
            var mirrored = new Vector2(2 * 10.5f - target.x, target.y);

            // An aim too flat and an aim downward both give no trajectory.
            Assert.False(launcher.GetTrajectory(origin, new Vector2(1f, 0.45f), false, out var path));
            Assert.False(launcher.GetTrajectory(origin, new Vector2(-1f, -3f), false, out path));
            Assert.True(launcher.GetTrajectory(origin, mirrored - origin, false, out path));
            var way = (mirrored - origin).normalized;
            // The aim reaches the wall after moving 5 across. The path then stops one unit short
            // of the target along the reflected direction (-way.x, way.y).
            Assert.Equal(new[] { origin, origin + way * (5f / way.x), target - new Vector2(-way.x, way.y) }.Select(Round), path.WayPoints.Select(Round));
            Assert.Same(At(7, 0), path.HitBubble);
            // Ignoring landings, the path hits no bubble and carries on above y = 1.
            Assert.True(launcher.GetTrajectory(origin, mirrored - origin, true, out path));
            Assert.Null(path.HitBubble);
            Assert.True(path.WayPoints.Last().y > 1f, "a shot that does not land passes the bubbles up to the water");

            IBubble thrown = null;
            launcher.BubbleThrownEvent += b => thrown = b;
            ReadyToShoot(3);
            Shoot(mirrored);
            Assert.True(PlayerLoop.RunUntil(() => thrown != null && thrown.isOnBoard, 120));
            // The shot lands on (7, 1), the cell below the bubble it met, and uses one of the 3
            // shots.
            Assert.Equal((7, 1, 2), (thrown.col, thrown.row, Queue.bubbleCount));
        }

        [Fact]
        public void ALandingBubbleSnapsToTheNearestFreeCellPopsTheBubbleInAFullCornerJigglesTwoRingsThroughOccupiedCellsAndWakesTheLandedHandlers()
        {
            BubblePrefab<CoverBubble>(BubbleType.CoverBubble);
            var level = Level(20, "rgbypr", ".......g");
            level.bubbles.Add(Bubble(BubbleType.CoverBubble, 5, 0));
            Play(level);
            var cover = Board.GetCell(5, 0, 1);

            // A landing slightly below and to the right of (0, 0) snaps to the free cell (0, 1).
            var yellowShot = LandAt(NewBubble(yellow), CellPosition(0, 0) + new Vector2(0.1f, -0.3f));
            Assert.Equal((0, 1), (yellowShot.col, yellowShot.row));
            var red = At(0, 0);
            // Landing on an occupied cell pops that bubble, and the shot takes its place.
            var blueShot = LandAt(NewBubble(blue), CellPosition(0, 0));
            Assert.True(red.isPopped);
            Assert.Same(blueShot, At(0, 0));

            var inner = At(4, 0).gameObject.transform;
            var outer = At(7, 1).gameObject.transform;
            Land(purple, 5, 1);
            Assert.True(Shooter.CurrentlyJiggling);
            // Bubbles one ring out from the landing jiggle, while (7, 1), farther out, stays
            // still.
            Assert.NotEqual(CellPosition(4, 0), (Vector2)inner.position);
            Assert.Equal(CellPosition(7, 1), (Vector2)outer.position);
            // The cover is only scheduled to pop, and pops once the jiggle ends.
            Assert.True(cover.isScheduledToPop);
            Assert.True(PlayerLoop.RunUntil(() => !Shooter.CurrentlyJiggling, 300));
            Assert.Equal(CellPosition(4, 0), (Vector2)inner.position);
            Assert.True(cover.isPopped);
            Settle();
            Assert.Equal(new[] { "bgbypr", "y....p.g" }, Rows());
        }

        [Fact]
        public void LoadGivesTheQueueTheLevelsStartingColoursThenWeightedOnesOnTheBoardTheCohortsShotCountAndRandomColoursByRandomizer()
        {
            // In the CONTROL cohort, level 21 (index 20) gets 7 shots.
            CdnFolder("LevelTesting.csv", Encryption.Encrypt("Level,CONTROL\n21,7\n"));
            Launched();
            new GameObject("ABTestingCheck").AddComponent<ABTestingCheck>();
            RunDownloads();
            var level = Level(20, "", "", "rrgg", ".bb");
            level.startingBubbles[0] = level.startingBubbles[1] = yellow;
            level.colorWeights = new[] { new ColorWeightPair(red, 0), new ColorWeightPair(green, 1), new ColorWeightPair(yellow, 9), new ColorWeightPair(purple, 0) };
            level.colorRandomizers = new[] { new ColorRandomizer(RandomType.r1, RandomMethod.once, 0, 0, 0, 0, 1, 1), new ColorRandomizer(RandomType.r2, RandomMethod.each, 0, 0, 0, 0, 0, 1) };
            foreach (var (col, type, complement) in new[] { (4, "r1", false), (5, "r1", false), (6, "r1", true), (7, "r2", false) })
                level.bubbles.Add(Bubble(BubbleType.NormalColored, col, 2, ("isRandomizable", true), ("randomType", type), ("isRandomComplement", complement), ("randomComplementMethod", complement ? "notOnce" : "undefined")));

            Play(level, 20);
            // 7 shots from the cohort; the two empty rows make row 2 the first.
            Assert.Equal((7, 24, 2), (Queue.bubbleCount, Board.rowCount, Shooter.FirstRowIndex));
            Assert.Equal(Board.GetLocalPosition(VectorHex.FromColumnRowCoordinates(0, 2)).y, Board.ceiling.localPosition.y);
            var drawn = new[] { At(4, 2), At(5, 2), At(6, 2), At(7, 2) }.Select(b => b.bubbleColorMask).ToArray();
            // The "once" randomizer gives columns 4 and 5 the same colour, purple or teal. Column
            // 6 takes the complement, so the pair together is purple | teal.
            Assert.Contains(drawn[0], new[] { purple, teal });
            Assert.Equal(drawn[0], drawn[1]);
            Assert.Equal(purple | teal, drawn[0] | drawn[2]);
            Assert.Equal(teal, drawn[3]);
            Shooter.StartGame();
            Assert.True(PlayerLoop.RunUntil(() => Shooter.InputEnabled, 300));
            var shots = Enumerable.Range(0, 7).Select(i => Queue.Dequeue().bubbleColorMask).ToArray();
            // Two starting yellows come first, then only green. Yellow has the most weight yet is
            // never drawn after them; red and purple have weight 0.
            Assert.Equal(new[] { yellow, yellow, green, green, green, green, green }, shots);
            Assert.Null(Queue.activeBubble);

            // In testing and in infinity mode the level's own 20 shots apply, not the cohort's 7.
            Assert.Equal(20, Play(level, 20, testing: true).BubbleQueue.bubbleCount);
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.isInfinityMode, true);
            Assert.Equal(20, Play(level, 20).BubbleQueue.bubbleCount);
        }

        [Fact]
        public void PopsAndDropsOfSingleColoursCountForTheQuestsAtTheLevelsEndTenInATurnLaunchFireworksAndObstaclesLeftDoNotHoldTheWin()
        {
            ResourcesFolder();
            Launched();
            var quests = new System.Collections.Generic.List<(EQuestCategory, int)>();
            QuestEventBus.EventPublished += (id, amount, param) => quests.Add(((EQuestCategory)id, amount));
            var level = Level(2, "bbbbbbbbbbb", "rr", "y");
            level.startingBubbles[0] = red;
            level.startingBubbles[1] = blue;
            Play(level);
            Set(Shooter, "m_fireworksVFX", Prefab("Fireworks"));
            int fireworks = 0;
            Shooter.BonusFireworksStartedEvent += () => fireworks++;
            int nonThrown = -1;
            Shooter.TurnEndEvent += () => nonThrown = Shooter.nonThrownBubblesPoppedThisTurn;
            Shooter.StartGame();

            Shoot(CellPosition(1, 1));
            Assert.True(PlayerLoop.RunUntil(() => Shooter.TurnCount == 2, 300));
            // The red shot pops 3 reds and the yellow goes too, which makes 4. Three of them were
            // not thrown, and 4 is under the 10 that launch fireworks.
            Assert.Equal((4, 3, 0), (Shooter.bubblesPoppedThisLevel, nonThrown, fireworks));
            Assert.Equal(new[] { "bbbbbbbbbbb" }, Rows());
            Shoot(CellPosition(5, 0));
            Assert.True(PlayerLoop.RunUntil(() => Shooter.GameIsOver, 300));
            Assert.Equal(1, fireworks);
            // Quests are reported at the level's end: 4 + 12 = 16 removed, 3 red and 12 blue (11
            // plus the shot).
            Assert.Equal(new[] { (EQuestCategory.BubblesRemoved, 16), (EQuestCategory.RedBubblePopped, 3), (EQuestCategory.BlueBubblePopped, 12), (EQuestCategory.CompletedLevels, 1) },
                quests.Where(q => q.Item1 != EQuestCategory.FuzzlesObtained));

            BubblePrefab<WoodBubble>(200);
            BubblePrefab<ColoredBubble>(BubbleType.EightColorBubble);
            level = Level(2, "rr");
            level.bubbles.Add(Bubble(200, 2, 0));
            Play(level);
            // Another red remains at first. Once it is cleared, the type-200 obstacle left on the
            // board does not stop the win, while an EightColorBubble does.
            Assert.False(Shooter.IsGameWon());
            Land(red, 0, 1);
            Settle();
            Assert.True(Shooter.IsGameWon());
            Board.SetCell(3, 0, NewBubble(yellow, BubbleType.EightColorBubble));
            Assert.False(Shooter.IsGameWon());
        }

        [Fact]
        public void ABoosterGoesToTheFrontOfTheQueueWithAShotMoreAndBackBlocksTheSuperWhileLoadedAndAColourClearClearsTheColourItHits()
        {
            BubblePrefab<HorizontalZapBubble>(BubbleType.HorizontalZapBubble);
            BubblePrefab<BombBubble>(BubbleType.SuperBubble);
            Set(BubblePrefab<ColorClearBoosterBubble>(BubbleType.ColorClearBooster).GetComponent<ColorClearBoosterBubble>(), "popEffectPrefabPairs", new ColorGameObjectPair[0]);
            var level = Level(3, "rrggbbgg", "..........", ".g");
            level.startingBubbles[0] = level.startingBubbles[1] = yellow;
            Play(level);
            Walls();
            ReadyToShoot(3);

            Shooter.ActivateHorizontalZap();
            // The zap goes to the front of the queue and adds a shot, 3 to 4.
            Assert.Equal((4, BubbleType.HorizontalZapBubble, 3), (Queue.bubbleCount, Queue.activeBubble.bubbleType, Queue.bubbles.Length));
            Assert.True(Shooter.IsBoosterActive(BoosterType.HorizontalZap));
            Shooter.super.Fill();
            Shooter.ActivateSuper();
            // The super cannot be activated while a booster is loaded.
            Assert.Equal((4, BubbleType.HorizontalZapBubble), (Queue.bubbleCount, Queue.activeBubble.bubbleType));
            Shooter.DeactivateHorizontalZap();
            // Unloading the zap takes its shot back and restores the yellow.
            Assert.Equal((3, yellow, 2), (Queue.bubbleCount, Queue.activeBubble.bubbleColorMask, Queue.bubbles.Length));
            Assert.False(Shooter.IsAnyBoosterActive());
            Shooter.ActivateSuper();
            Assert.Equal((4, BubbleType.SuperBubble, 0f), (Queue.bubbleCount, Queue.activeBubble.bubbleType, Shooter.super.fillValue));
            Shooter.ActivateSuper();
            // A second activation of the super adds nothing.
            Assert.Equal(4, Queue.bubbleCount);

            Play(level);
            Walls();
            ReadyToShoot(3);
            Shooter.ActivateColorClearBoosterBubble();
            // Cells move to layer 20 while the colour clear is armed and back to 8 after it.
            Assert.All(Board.cells, b => Assert.Equal(20, b.gameObject.layer));
            Shooter.DeactivateColorClearBoosterBubble();
            Assert.All(Board.cells, b => Assert.Equal(8, b.gameObject.layer));
            Shooter.ActivateColorClearBoosterBubble();
            IBubble thrown = null;
            Shooter.BubbleLauncher.BubbleThrownEvent += b => thrown = b;
            Shoot(CellPosition(2, 0));
            Assert.True(PlayerLoop.RunUntil(() => thrown != null && (thrown.isOnBoard || thrown.isPopped), 120));
            Assert.All(Board.cells, b => Assert.Equal(8, b.gameObject.layer));
            Assert.Equal((2, 0, 2), (thrown.col, thrown.row, thrown.layer));
            Settle();
            // Hitting green clears both green pairs in the top row.
            Assert.Equal(new[] { "rr..bb" }, Rows());
        }

        [Fact]
        public void PopsOfTheSuperColourFillTheMeterWhenTheirEffectReachesItButNotThoseOfASuperShot()
        {
            var effect = PopEffectPrefab();
            Set(BubblePrefab<ColoredBubble>(BubbleType.NormalColored).GetComponent<ColoredBubble>(), "m_popEffectPrefab", effect);
            BubblePrefab<BombBubble>(BubbleType.SuperBubble);
            SuperMeterHud();
            var level = Level(3, "rrbbrr");
            level.SmurfsData.SuperBubblesRequired = 3;
            level.startingBubbles[0] = blue;
            level.startingBubbles[1] = red;
            Play(level);
            Walls();
            int filled = 0;
            Shooter.super.SuperCompletelyFilled += () => filled++;
            ReadyToShoot(3);

            Shoot(CellPosition(2, 0));
            RunFor(1f);
            // The blue pops are not the super's colour, so the meter stays empty.
            Assert.Equal((0f, "rr..rr"), (Shooter.super.fillValue, Rows()[0]));
            Shoot(CellPosition(1, 0));
            Assert.True(PlayerLoop.RunUntil(() => filled == 1, 120));
            // Three red pops meet SuperBubblesRequired of 3, and the meter fills once their effect
            // arrives.
            Assert.Equal((1f, "....rr"), (Shooter.super.fillValue, Rows()[0]));

            Shooter.ActivateSuper();
            Assert.Equal(BubbleType.SuperBubble, Queue.activeBubble.bubbleType);
            Shoot(CellPosition(5, 0));
            RunFor(1.5f);
            Assert.Empty(Board.cells);
            // Pops from a super shot do not refill the meter.
            Assert.Equal((0f, 1), (Shooter.super.fillValue, filled));
        }

        static (float, float) Round(Vector2 v)
        {
            // Rounding to 3 decimals lets float positions be compared exactly.
            return ((float)System.Math.Round(v.x, 3), (float)System.Math.Round(v.y, 3));
        }
    }
}
