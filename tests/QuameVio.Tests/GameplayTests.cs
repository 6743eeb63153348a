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
        public void ThreeOrMoreOfAColourPopRipplingByHopsWhileAPairOrALockedBubbleStayAndTenRaiseTheBigDrop()
        {
            Play(Level(20, "rr.g.bbbbbb", ".....bbb"));

            Land(green, 3, 1);
            At(1, 0).AddLock();
            Land(red, 0, 1);
            Settle();
            Assert.Equal(new[] { "rr.g.bbbbbb", "r..g.bbb" }, Rows());

            At(1, 0).RemoveLock();
            var shot = Land(red, 1, 1);
            RunFor(0.05f);
            Assert.Equal(new[] { true, false, false, false }, new[] { shot, At(1, 0), At(0, 1), At(0, 0) }.Select(b => b == null || b.isPopped));
            RunFor(0.1f);
            Assert.Equal(new[] { true, true, false }, new[] { At(1, 0), At(0, 1), At(0, 0) }.Select(b => b == null || b.isPopped));
            Settle();
            Assert.Equal(new[] { "...g.bbbbbb", "...g.bbb" }, Rows());

            bool bigDrop = false;
            var blue = (ColoredBubbleBase)NewBubble(BubbleColorMask.blue);
            blue.WouldTriggerBigDropEvent += b => bigDrop = true;
            Land(blue, 8, 1);
            Assert.True(bigDrop);
            Settle();
            Assert.Equal(new[] { "...g", "...g" }, Rows());
        }

        [Fact]
        public void AtTheTurnsEndBubblesNoLongerHeldByTheFirstRowOrAnAnchorFallWithEveryLayerOfTheirCell()
        {
            BubblePrefab<CoverBubble>(BubbleType.CoverBubble);
            Set(BubblePrefab<ColoredBubble>(250).GetComponent<ColoredBubble>(), "m_isAnchor", true);
            var level = Level(20, "r", "gg", "b", "y", "p");
            level.bubbles.Add(Bubble(BubbleType.CoverBubble, 0, 4));
            level.bubbles.Add(Colored(6, 4, purple, 250));
            level.bubbles.Add(Colored(6, 5, purple));
            Play(level);
            var cover = Board.GetCell(0, 4, 1);
            bool ended = false;
            Shooter.TurnEndEvent += () => ended = true;

            Land(green, 1, 2);
            Settle();
            Assert.Equal(new[] { "r", "", "b", "y", "p.....p", "......p" }, Rows());
            Shooter.EndTurn();
            Assert.True(PlayerLoop.RunUntil(() => ended, 10));
            Assert.True(cover.isDropped);
            Settle();
            Assert.Equal(new[] { "r", "", "", "", "......p", "......p" }, Rows());
            Assert.Null(Board.GetCell(0, 4, 1));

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
            GameResources(SuperAnimation, StubAnimation);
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
            Assert.False(Shooter.BubbleLauncher.shootingEnabled);
            Shooter.Resume();
            Assert.True(Shooter.BubbleLauncher.shootingEnabled);
            Shoot(CellPosition(1, 0));
            Assert.True(PlayerLoop.RunUntil(() => over.Count > 0, 300));
            Assert.Equal(new[] { true }, over);
            Assert.True(Shooter.GameIsOver);
            Assert.Empty(Board.cells);

            UpdateRemoteSettings(("SECOND_CHANCE_BUBBLES_GIVEN", new[] { "value", "3" }));
            level = Level(2, "rr");
            level.startingBubbles[0] = level.startingBubbles[1] = yellow;
            Play(level);
            over.Clear();
            Shooter.GameOverEvent += over.Add;
            Shooter.StartGame();
            Shoot(CellPosition(0, 0));
            Shoot(CellPosition(0, 0));
            Assert.True(PlayerLoop.RunUntil(() => over.Count > 0, 300));
            Assert.Equal(new[] { false }, over);
            Assert.Equal((2, 0, 4), (Shooter.TurnCount, Queue.bubbleCount, Board.cells.Length));
            Shooter.Pause();
            Shooter.Resume();
            Assert.False(Shooter.InputEnabled);

            Shooter.SecondChance();
            Assert.True(PlayerLoop.RunUntil(() => Shooter.InputEnabled, 300));
            Assert.Equal((3, 3, 2, false), (Shooter.TurnCount, Queue.bubbleCount, Queue.bubbles.Length, Shooter.GameIsOver));
        }
    }
}
