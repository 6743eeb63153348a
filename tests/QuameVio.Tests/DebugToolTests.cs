using System;
using System.Linq;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The debug and editor tools of the scenes.</summary>
    public class DebugToolTests : MetaTest
    {
        public override void Dispose()
        {
            Input.SetTouches();
            base.Dispose();
        }

        /// <summary>One finger moving round a circle of the radius, in twelve steps a turn.</summary>
        static void DrawCircles(int turns, float radius)
        {
            var centre = new Vector2(540, 960);
            for (int step = 0; step < turns * 12; step++)
            {
                float angle = step * Mathf.PI / 6f;
                Input.SetTouches(new Touch { position = centre + radius * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)), phase = TouchPhase.Moved });
                PlayerLoop.Frame();
            }
            Input.SetTouches();
            PlayerLoop.Frame();
        }

        [Fact]
        public void FifteenCirclesDrawnWithOneFingerFlagThePlayerAsATesterAndTheSettingsButtonDoesTheSame()
        {
            LoadConstants();
            SmurfsSaveService.CreateInstance();
            SceneObject<CircleGestureDetector>("Gestures");
            DrawCircles(15, 60);
            Assert.False(Player.isTester);
            DrawCircles(14, 150);
            Assert.False(Player.isTester);
            DrawCircles(15, 150);
            Assert.True(Player.isTester);

            Player.isTester = false;
            FbService.instance.InitService();
            var button = new GameObject("Flag").AddComponent<Button>();
            var flag = SceneObject<DebugFlagTestUser>("Debug", "m_flagUserTester", button);
            PlayerLoop.RunUntil(() => false, 3);
            Assert.True(button.interactable);
            flag.OnButtonPressed();
            Assert.True(Player.isTester && !button.interactable);
            SmurfsSaveService.CreateInstance();
            Assert.True(Player.isTester);
        }

        [Fact]
        public void TheEventsEditorReadsTheTocOfItsEnvironmentAndFetchesAFileItLists()
        {
            CdnFolder("MinimapEventDatabase.json", "{\"events\":[]}");
            using (Servers())
            {
                QuameVio.Popups.NewPopupService.CreateInstance();
                int tocs = 0;
                var tool = SceneObject<QuameVio.Lannodex.EventsEditor.CDNEventsEditorTool>("EventsEditor");
                tool.TOCDownloaded += () => tocs++;
                string text = null;
                tool.GetTextFromFile("MinimapEventDatabase.json", (ok, t) => text = ok + " " + t);
                Assert.Equal("False TOC elements are absent.", text);
                Assert.True(PlayerLoop.RunUntil(() => tocs == 1, 20));
                Assert.Equal("Sandbox", PlayerPrefs.GetString("CurrentCdnEnvironmentForEventsEditor"));

                tool.GetTextFromFile("MinimapEventDatabase.json", (ok, t) => text = ok + " " + t);
                Assert.True(PlayerLoop.RunUntil(() => text == "True {\"events\":[]}", 20));

                tool.CurrentCdnEnvironment = QuameVio.Lannodex.EventsEditor.CDNEventsEditorTool.CDNEnvironment.Production;
                Assert.True(PlayerLoop.RunUntil(() => tocs == 2, 20));
                Assert.Equal("Production", PlayerPrefs.GetString("CurrentCdnEnvironmentForEventsEditor"));
                Assert.False(QuameVio.Popups.NewPopupService.Instance.LoadingIndicatorVisible);
            }
        }
    }
}
