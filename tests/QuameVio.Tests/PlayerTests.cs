using System;
using System.Linq;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The player's hearts and currencies, over the save service and remote settings of a launch.</summary>
    public class PlayerTests : EngineTest
    {
        readonly SmurfsSaveService m_save;

        public PlayerTests()
        {
            LoadConstants();
            SmurfsSaveService.CreateInstance();
            m_save = SmurfsSaveService.Instance;
        }

        SmurfsPlayerData Player { get { return m_save.playerData; } }

        [Fact]
        public void HeartTimerStartsWhenAFullPlayerLosesAHeartAndGivesOneBackPerRegenTimeKeepingTheRemainder()
        {
            var hearts = new GameObject("HeartService").AddComponent<HeartService>();
            // A full player has 5 hearts. Losing one starts a 30 minute regeneration timer.
            Assert.Equal(5, hearts.heartsRemaining);
            for (int i = 0; i < 3; i++) Assert.True(hearts.RemoveHeart());
            Assert.Equal(2, hearts.heartsRemaining);
            Assert.InRange(hearts.timeUntilNextHeart.Value.TotalMinutes, 29.9, 30);

            // 65 minutes into the timer gives back two hearts and 5 minutes toward a third, so the
            // next heart is 25 minutes off.
            Player.heartReplenishStartTime = DateTimeOffset.UtcNow.AddMinutes(-65);
            PlayerLoop.Frame();
            Assert.Equal(4, hearts.heartsRemaining);
            Assert.InRange(hearts.timeUntilNextHeart.Value.TotalMinutes, 24.9, 25);

            // Five hours would give ten hearts, but they stop at 5 and the timer clears.
            Player.heartReplenishStartTime = DateTimeOffset.UtcNow.AddHours(-5);
            PlayerLoop.Frame();
            Assert.Equal(5, hearts.heartsRemaining);
            Assert.Null(hearts.timeUntilNextHeart);
        }

        [Fact]
        public void ExtraHeartsGoFirstUnlimitedHeartsCostNoneAndStackAndAnEmptyPlayerCannotLoseOne()
        {
            var hearts = new GameObject("HeartService").AddComponent<HeartService>();
            for (int i = 0; i < 5; i++) hearts.RemoveHeart();
            Assert.False(hearts.RemoveHeart());
            Assert.False(hearts.HasHearts);

            // Hearts fill to 5 first and the other 3 become extra. Extra hearts stop at 10, so
            // adding 20 more leaves 10.
            hearts.AddExtraHeart(8, LifeEffector.RECEIVED);
            Assert.Equal((5, 3), (Player.hearts, Player.extraHearts));
            hearts.AddExtraHeart(20, LifeEffector.RECEIVED);
            Assert.Equal(10, Player.extraHearts);
            // Extra hearts are spent before normal ones.
            Assert.True(hearts.RemoveHeart());
            Assert.Equal((5, 9), (Player.hearts, Player.extraHearts));

            // Two 2 hour boosters stack to 4 hours. An event of 3 hours that began 2 hours ago
            // adds its last hour, making 5 hours in all.
            hearts.GrantUnlimitedHeartsBooster(TimeSpan.FromHours(2), LifeEffector.START_UNLIMITED_BOOSTER);
            hearts.GrantUnlimitedHeartsBooster(TimeSpan.FromHours(2), LifeEffector.START_UNLIMITED_BOOSTER);
            hearts.SetUnlimitedHeartsEvent(DateTimeOffset.UtcNow.AddHours(-2), TimeSpan.FromHours(3));
            Assert.InRange(hearts.unlimitedHeartsTimeLeft.Value.TotalHours, 4.99, 5);
            // While hearts are unlimited, losing one takes none.
            Assert.True(hearts.RemoveHeart());
            Assert.Equal((5, 9), (Player.hearts, Player.extraHearts));
        }

        [Fact]
        public void AnOldSaveWithMoreThan400000CoinsGetsTheTopConversionOf100000Berries()
        {
            // A cleared flag marks the save as not yet converted.
            Player.smurfberryCoinConverted = false;
            Player.AddCoins(500000);
            m_save.Save();
            // Quit and reset stand for a new launch, whose load does the conversion.
            PlayerLoop.Quit();
            PlayerLoop.Reset();

            SmurfsSaveService.CreateInstance();
            Assert.Equal(100000, SmurfsSaveService.Instance.playerData.GetSmurfBerries());
        }

        [Fact]
        public void SpendingCoinsMayGoBelowZeroAsksForTheLowCoinOfferOnceAndTheNextGainCountsFromZero()
        {
            SmurfInventory.AddCoins(150, CoinEffector.OTHER);
            // 150 - 60 - 50 leaves 40, which raises the low coins event once.
            Assert.Equal(90, SmurfInventory.RemoveCoins(60, CoinEffector.OTHER));
            Assert.Equal(40, SmurfInventory.RemoveCoins(50, CoinEffector.OTHER));
            Assert.Single(SwrveComponent.Instance.SDK.Events, e => e.Key == "iam.lowCoinsReached");

            // Spending more than is held shows 0 but keeps -60 in the record. The next gain counts
            // from 0, not -60, and berries behave the same.
            Assert.Equal(0, SmurfInventory.RemoveCoins(100, CoinEffector.OTHER));
            Assert.Equal(-60, Player.GetUnadjustedCoins());
            Assert.Equal(30, SmurfInventory.AddCoins(30, CoinEffector.OTHER));

            SmurfInventory.AddBerries(20, BerryEffector.OTHER);
            Assert.Equal(0, SmurfInventory.RemoveBerries(25, BerryEffector.OTHER));
            Assert.Equal(10, SmurfInventory.AddBerries(10, BerryEffector.OTHER));
        }
    }
}
