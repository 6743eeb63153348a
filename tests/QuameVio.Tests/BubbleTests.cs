using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;
using static QuameVio.BubbleShooter.BubbleColorMask;

namespace QuameVio.Tests
{
    /// <summary>The obstacle and special bubbles a level places on the board, through the shooter's handlers.</summary>
    public class BubbleTests : GameplayTest
    {
        [Fact]
        public void ACoverLocksItsBubbleFromTheTurnsStartUntilALandingBesideItAndAFogGoesWithItsBubbleOrALandingBesideIt()
        {
            BubblePrefab<CoverBubble>(BubbleType.CoverBubble);
            Set(BubblePrefab<FogBubble>(BubbleType.CloudBubble).GetComponent<FogBubble>(), "affectedBubblePopEffectPrefabPairs", new ColorGameObjectPair[0]);
            var level = Level(20, "ggg.bb.rr");
            level.bubbles.Add(Bubble(BubbleType.CoverBubble, 1, 0));
            level.bubbles.Add(Bubble(BubbleType.CloudBubble, 4, 0));
            level.bubbles.Add(Bubble(BubbleType.CloudBubble, 7, 0));
            Play(level);
            // The cover is read from layer 1 of cell (1,0); At(1,0) gives the green bubble under
            // it, which the cover locks.
            var cover = Board.GetCell(1, 0, 1);
            StartTurn();
            Assert.False(At(1, 0).isPoppable);

            // Two greens touch this landing, but the middle one is still locked, so no match
            // forms. Only the cover breaks, and the rows stay as they were.
            Land(green, 0, 1);
            Settle();
            Assert.True(cover.isPopped);
            Assert.True(At(1, 0).isPoppable);
            Assert.Equal(new[] { "ggg.bb.rr", "g" }, Rows());

            Land(green, 1, 1);
            Land(blue, 5, 1);
            // The blue landing matches the pair in row 0, and the fog on (4,0) goes with its
            // bubble.
            Settle();
            Assert.Null(Board.GetCell(4, 0, 1));
            Assert.NotNull(Board.GetCell(7, 0, 1));
            // Yellow matches nothing, so being beside the fog at (7,0) is what clears it; the reds
            // under it stay.
            Land(yellow, 7, 1);
            Settle();
            Assert.Null(Board.GetCell(7, 0, 1));
            Assert.Equal(new[] { ".......rr", ".......y" }, Rows());
        }

        [Fact]
        public void AHorizontalZapClearsItsRowAVerticalZapAZigzagColumnUpwardAndABombEveryPoppableBubbleTwoStepsAround()
        {
            BubblePrefab<HorizontalZapBubble>(BubbleType.HorizontalZapBubble);
            BubblePrefab<VerticalZapBubble>(BubbleType.VerticalZapBubble);
            BubblePrefab<BombBubble>(BubbleType.SuperBubble);
            Play(Level(20, "rrrrrrrrrrr", "gggggggggg", "bbbbbbbbbbb", "yyyy"));

            Land(NewBubble(colorless, BubbleType.HorizontalZapBubble), 6, 3);
            Settle();
            Assert.Equal(new[] { "rrrrrrrrrrr", "gggggggggg", "bbbbbbbbbbb" }, Rows());
            // With row 3 gone, the zap sits under row 2. It takes cols 2–3 of the 11-wide rows but
            // only col 2 of the 10-wide row.
            Land(NewBubble(colorless, BubbleType.VerticalZapBubble), 2, 3);
            Settle();
            Assert.Equal(new[] { "rr..rrrrrrr", "gg.ggggggg", "bb..bbbbbbb" }, Rows());
            // The lock keeps (9,2) through the blast, so row 2 keeps col 9 while cols 7, 8 and 10
            // go. Row 0 is out of reach.
            At(9, 2).AddLock();
            Land(NewBubble(colorless, BubbleType.SuperBubble), 8, 3);
            Settle();
            Assert.Equal(new[] { "rr..rrrrrrr", "gg.gggg", "bb..bbb..b" }, Rows());
        }

        [Fact]
        public void ASpikePopsAColouredBubbleLandingBesideItATouchedGlassBreaksWithAllGlassJoinedToItAPlusBubbleGivesThreeShotsAndAShotThroughFoamPopsIt()
        {
            BubblePrefab<SpikeBubble>(200);
            Set(BubblePrefab<PlusBubble>(201).GetComponent<PlusBubble>(), "m_plusBubbleTrailVFX", Prefab("PlusTrail"));
            BubblePrefab<FoamBubble>(BubbleType.FoamBubble);
            BubblePrefab<SmurfsGlassBubble>(202);
            var level = Level(3, "rrrr..p.s");
            level.bubbles[4] = Bubble(201, 6, 0);
            level.bubbles[5] = Bubble(200, 8, 0);
            level.bubbles.Add(Bubble(BubbleType.FoamBubble, 2, 4));
            foreach (var (col, row) in new[] { (9, 1), (9, 2), (10, 2), (4, 0) }) level.bubbles.Add(Bubble(202, col, row));
            for (int i = 0; i < 3; i++) level.startingBubbles[i] = red;
            Play(level);
            Walls();
            ReadyToShoot(3);
            var spike = At(8, 0);
            var foam = At(2, 4);

            var blue = Land(BubbleColorMask.blue, 8, 1);
            Assert.True(blue.isPopped);
            Settle();
            Assert.Equal(new[] { (4, 0) }, Board.cells.Where(b => b is SmurfsGlassBubble).Select(b => (b.col, b.row)));
            Land(BubbleColorMask.blue, 6, 1);
            Settle();
            Assert.Equal(6, Queue.bubbleCount);
            Assert.Null(At(6, 0));
            Assert.Same(spike, At(8, 0));

            Shoot(CellPosition(1, 0));
            Assert.True(PlayerLoop.RunUntil(() => foam.isPopped, 60));
            var shot = Shooter.BubbleLauncher.lastBubbleShot;
            Assert.True(PlayerLoop.RunUntil(() => shot.isOnBoard, 120));
            Settle();
            Assert.Equal(new[] { "....?...?", "......b" }, Rows());
        }
    }
}
