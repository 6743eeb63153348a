using System;
using Servers;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    public class ServerTimeTests : EngineTest
    {
        [Fact]
        public void ServerTimeTriesAgainEveryFiveSecondsUntilATimeServerAnswers()
        {
            StartProgram();
            // Without a time server the time stays unfetched.
            PlayerLoop.RunUntil(() => false, 60);
            Assert.False(ServerTime.isServerTimeFetched);

            using (Servers())
            {
                // One retry interval plus a small margin must be enough once a server answers.
                Assert.True(PlayerLoop.RunUntil(() => ServerTime.isServerTimeFetched, 5 * 60 + 5));
                Assert.InRange((ServerTime.GetCurrentServerDateTime() - DateTime.UtcNow).TotalSeconds, -5, 5);
            }
        }
    }
}
