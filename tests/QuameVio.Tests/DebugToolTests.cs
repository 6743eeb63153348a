using System;
using System.Linq;
using QuameVio.Lannodex;
using QuameVio.Lannodex.EventsEditor;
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
            int tocs = 0;
            string text = null;
            CDNEventsEditorTool tool;
            using (Servers())
            {
                QuameVio.Popups.NewPopupService.CreateInstance();
                tool = SceneObject<CDNEventsEditorTool>("EventsEditor");
                tool.TOCDownloaded += () => tocs++;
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
            tool.CurrentCdnEnvironment = QuameVio.Lannodex.EventsEditor.CDNEventsEditorTool.CDNEnvironment.Staging; // the CDN cannot be reached
            Assert.True(PlayerLoop.RunUntil(() => tocs == 3, 20));
            tool.GetTextFromFile("MinimapEventDatabase.json", (ok, t) => text = ok + " " + t);
            Assert.Equal("False TOC elements are absent.", text);
        }

        [Fact]
        public void AnEventThatHasNotStartedIsEditedInTheMinimapPaneAndSavedIntoItsList()
        {
            CdnFolder("MinimapEventDatabase.json", Encryption.Encrypt("[{\"name\":\"CONTROL\",\"minimapEvents\":[{\"ID\":\"soon\",\"minVersion\":\"1.0.0\",\"requiredLevel\":1,"
                + "\"startDateTime\":\"" + DateTime.UtcNow.AddDays(2).ToString("o") + "\",\"endDateTime\":\"" + DateTime.UtcNow.AddDays(4).ToString("o") + "\"}]}]"));
            using (Servers())
            {
                QuameVio.Popups.NewPopupService.CreateInstance();
                var tool = SceneObject<CDNEventsEditorTool>("EventsEditor");
                bool toc = false;
                tool.TOCDownloaded += () => toc = true;
                Assert.True(PlayerLoop.RunUntil(() => toc, 20));
                Func<string, DatePickerHelper> picker = name => Wired<DatePickerHelper>(name, "inputFieldDate", new Date(), "inputFieldTime", new QuameVio.Lannodex.EventsEditor.Time());
                var formObject = new GameObject("Form", typeof(RectTransform));
                formObject.SetActive(false);
                var form = Wire(formObject.AddComponent<MinimapEventEditView>(), "m_minimapThemes", Wired<MinimapEventThemes>("Themes"), "m_startTime", picker("Start"), "m_endTime", picker("End"));
                var pane = Wired<MinimapEventsPaneManager>("Pane", "m_cdnTool", tool, "m_itemViewPrefab", Wired<MinimapEventItemView>("Row"), "m_editView", form);
                var editor = Wired<EventsEditorToolManager>("Tool", "m_minimapPaneManager", pane);
                PlayerLoop.Frame();
                Get<Button>(editor, "m_minimapPaneButton").onClick.Invoke();
                var rows = Get<Transform>(pane, "m_itemsParent");
                Assert.True(PlayerLoop.RunUntil(() => rows.childCount == 1, 20));

                Get<Button>(rows.GetChild(0).GetComponent<MinimapEventItemView>(), "m_editButton").onClick.Invoke();
                Assert.True(formObject.activeSelf);
                PlayerLoop.Frame();
                Assert.Equal("soon", Get<InputField>(form, "m_eventIdInputField").text);
                Get<InputField>(form, "m_eventIdInputField").text = "renamed";
                Get<InputField>(form, "m_requiredLevelInputField").text = "seven";
                Get<Button>(form, "m_saveButton").onClick.Invoke();
                Assert.True(formObject.activeSelf);
                Assert.Equal("soon", form.ViewModel.EventData.ID);
                Get<InputField>(form, "m_requiredLevelInputField").text = "7";
                Get<Button>(form, "m_saveButton").onClick.Invoke();
                PlayerLoop.Frame();
                Assert.False(formObject.activeSelf);
                var row = rows.Cast<Transform>().Single().GetComponent<MinimapEventItemView>();
                Assert.Equal("renamed", Get<Text>(row, "m_eventId").text);
                Assert.Equal(7, row.ViewModel.EventData.requiredLevel);
            }
        }

        [Fact]
        public void TheConstantsScreenListsTheLoadedIntegersStringsFloatsAndPacksEachUnderItsTitle()
        {
            LoadConstants();
            UpdateRemoteSettings(("HEART_COST", new[] { "value", "12" }), ("LEVEL_DATA_GROUP", new[] { "value", "B" }), ("AD_RATE", new[] { "value", "2" }));
            var row = Wired<TextTouple>("Row", "m_textKey", Wired<Text>("Key"), "m_textValue", Wired<Text>("Value"));
            foreach (var part in new[] { "m_textKey", "m_textValue" }) Get<Text>(row, part).transform.SetParent(row.transform, false); // the prefab's parts
            var container = new GameObject("Rows").transform;
            Wired<GameConstantsValuesPopup>("ConstantsPopup", "m_textTouplePrefab", row, "m_titleTouplePrefab", Wired<Text>("Title"), "m_container", container);
            PlayerLoop.Frame();

            var lines = container.Cast<Transform>().Select(t => t.GetComponent<TextTouple>() is TextTouple r
                ? Get<Text>(r, "m_textKey").text + "=" + Get<Text>(r, "m_textValue").text : t.GetComponent<Text>().text).ToList();
            int Title(string title) => lines.IndexOf(title);
            Assert.Equal(new[] { 0, GameConstants.ints.Count + 1, GameConstants.ints.Count + GameConstants.strings.Count + 2,
                GameConstants.ints.Count + GameConstants.strings.Count + GameConstants.floats.Count + 3 },
                new[] { Title("Integer Values"), Title("String Values"), Title("Float Values"), Title("IAP Resource Values") });
            Assert.InRange(lines.IndexOf("HEART_COST=12"), 1, Title("String Values"));
            Assert.InRange(lines.IndexOf("LEVEL_DATA_GROUP=B"), Title("String Values"), Title("Float Values"));
            Assert.InRange(lines.LastIndexOf("AD_RATE=2"), Title("Float Values"), Title("IAP Resource Values"));
            Assert.Equal(lines.Count, Title("IAP Resource Values") + 1 + GameConstants.CoinpackInfos.Count);
        }
    }
}
