using System;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.UI;
using QuameVio.Popups;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>Services and components that show things: their state, since nothing is drawn.</summary>
    public class ViewTests : MetaTest
    {
        [Fact]
        public void PopupServiceBuildsEachPopupOnceOpensItInFrontAndClosesOrDestroysTheOthers()
        {
            ResourcesFolder(
                "PopupSettings.json", "{\"m_popupConfigs\":[{\"Key\":\"Info\",\"ResourcePath\":\"Popups/Info\"},"
                    + "{\"Key\":\"Tip\",\"ResourcePath\":\"Popups/Info\",\"DestroyOnHide\":true},{\"Key\":\"Broken\",\"ResourcePath\":\"Popups/None\"}]}",
                "Popups/Info.json", "{\"components\":[{\"$type\":\"QuameVio.BubbleShooter.ClosePopup\"}]}");
            NewPopupService.CreateInstance();
            var service = NewPopupService.Instance;
            var info = service.GetPopup<ClosePopup>("Info");
            Assert.Same(info, service.GetPopup<ClosePopup>("Info"));
            // A config whose resource path loads nothing gives null, and so does a key that is not
            // in the settings.
            Assert.Null(service.GetPopup<ClosePopup>("Broken"));
            Assert.Null(service.GetPopup<ClosePopup>("Unknown"));
            Assert.False(info.gameObject.activeSelf);
            // A popup is built inactive under the service's attach point.
            Assert.Same(service.attachPoint, info.transform.parent);

            var tip = service.GetPopup<ClosePopup>("Tip");
            service.OpenAndGoToFrontOfQueue(tip);
            service.OpenAndGoToFrontOfQueue(info);
            Assert.Same(info, service.activePopup);
            Assert.True(info.isOn && info.gameObject.activeSelf);

            // Tip has DestroyOnHide, so closing it here destroys it and the next GetPopup builds a
            // new one.
            service.OpenAndCloseOthers(info);
            Assert.False(tip.isOn);
            Assert.True(PlayerLoop.RunUntil(() => !tip, 10));
            Assert.NotSame(tip, service.GetPopup<ClosePopup>("Tip"));

            // Info has no DestroyOnHide, so it is only deactivated and survives.
            service.CloseAllPopups();
            Assert.Null(service.activePopup);
            Assert.True(PlayerLoop.RunUntil(() => !info.gameObject.activeSelf, 10));
            Assert.True(info);
        }

        [Fact]
        public void ToolTipComesFromTheServicePrefabDriftsUpAndFadesOverItsLifetimeAndIsCleanedAfter()
        {
            QuameVio.ToolTips.ToolTipService.CreateInstance();
            var service = QuameVio.ToolTips.ToolTipService.instance;
            var tip = service.GetToolTip<QuameVio.ToolTips.ToolTipText>("MaxSmurfText");
            Assert.Same(tip, service.GetToolTip<QuameVio.ToolTips.ToolTipText>("MaxSmurfText"));
            Assert.Same(service.TargetCanvas.transform, tip.transform.parent);

            // It opens at y 20. By the end of its lifetime it has risen to about 80 and faded to
            // alpha 0.
            service.OpenAt(tip, new Vector2(10f, 20f));
            var group = tip.GetComponent<CanvasGroup>();
            Assert.True(PlayerLoop.RunUntil(() => Time.time > tip.lastUse + 0.1f, 200));
            Assert.Equal(0f, group.alpha);
            Assert.InRange(tip.transform.position.y, 78f, 82f);

            // Cleaned tooltips are destroyed by the next frame.
            service.CleanToolTips();
            PlayerLoop.Frame();
            Assert.False(tip);
        }

        [Fact]
        public void ScreenFittingTakesTheTallLayoutFromAHeightOfOnePointEightWidths()
        {
            // 1920 / 1080 ≈ 1.78 keeps the normal layout, while 1800 / 1000 = 1.8 takes the tall
            // one, so the bound is inclusive.
            foreach (var (screen, tall) in new[] { ("1080x1920", false), ("1000x1800", true) })
            {
                Environment.SetEnvironmentVariable("UNITY_SCREEN", screen);
                var hud = SceneObject<PositionByModel>("Hud", "m_originalLocalPosition", Vector3.right, "m_newLocalPosition", 2f * Vector3.right);
                var camera = new GameObject("Camera").AddComponent<Camera>();
                Set(camera.gameObject.AddComponent<CameraViewportByModel>(), "m_newViewPort", new Rect(0f, 0.05f, 1f, 0.9f));
                PlayerLoop.Frame();

                Assert.Equal(tall ? 2f : 1f, hud.transform.localPosition.x);
                Assert.Equal(tall ? new Rect(0f, 0.05f, 1f, 0.9f) : new Rect(0f, 0f, 1f, 1f), camera.rect);
            }
        }

        [Fact]
        public void LegalButtonsOpenTheCountrysPageInTheEuAndTheDefaultElsewhere()
        {
            var console = Console.Out;
            var opened = new System.IO.StringWriter();
            // Opened URLs show up only as console lines. Console.Out is put back in finally so
            // that a failure does not leave it captured.
            Console.SetOut(opened);
            try
            {
                foreach (var country in new[] { "en-GB", "fr-FR", "nl-NL", "en-US" })
                {
                    SetRegion(country);
                    var terms = SceneObject<TermsOfUseButton>("Terms");
                    var privacy = new GameObject("Privacy");
                    privacy.SetActive(false);
                    privacy.AddComponent<UnityEngine.UI.Button>();
                    typeof(PrivacyPolicyButton).GetField("m_buttonText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .SetValue(privacy.AddComponent<PrivacyPolicyButton>(), privacy.AddComponent<UnityEngine.UI.Text>());
                    privacy.SetActive(true);
                    terms.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                    privacy.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                }
            }
            finally
            {
                Console.SetOut(console);
            }
            var urls = Array.FindAll(opened.ToString().Split('\n'), l => l.StartsWith("Application.OpenURL: ")).Select(l => l.Substring(21).Trim().Split('/')[2]);
            // nl-NL is in the EU but has no pages of its own, so it gets the UK ones; en-US gets
            // the defaults.
            Assert.Equal(new[] { "uk.filmstudio.example", "www.studio-uk.example", "fr.filmstudio.example", "www.studio-fr.example",
                "uk.filmstudio.example", "www.studio-uk.example", "www.filmstudio.example", "www.studio.example" }, urls);
        }

        [Fact]
        public void BuildGatesRemoveTheirObjectAndTheLevelEditorGateOnlyInTheLevelEditor()
        {
            var cheats = SceneObject<DestroyIfNotCheatBuild>("Cheats");
            var editorOnly = SceneObject<DestroyIfLevelEditor>("NotInEditor");
            // This is not a cheat build, so the cheat gate destroys its object.
            PlayerLoop.Frame();
            Assert.False(cheats);
            Assert.True(editorOnly);

            UnityEngine.SceneManagement.SceneManager.LoadScene("LevelEditor");
            PlayerLoop.Frame();
            editorOnly = SceneObject<DestroyIfLevelEditor>("NotInEditor");
            PlayerLoop.Frame();
            Assert.False(editorOnly);
        }
    }
}
