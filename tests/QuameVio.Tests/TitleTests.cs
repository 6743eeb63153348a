using QuameVio.BubbleShooter;
using QuameVio.Frameworks;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The title scene as it holds its controller, with the first scene's service loader starting Facebook.</summary>
    public class TitleTests : GameplayTest
    {
        static GameObject Child(string name) { return new GameObject(name); }

        Button m_play, m_facebook;
        GameObject m_loading;
        Servers.StandInServers m_titleServers;

        /// <summary>
        /// m_titleServers is still null when a test fails before Title() ran.
        /// </summary>
        public override void Dispose()
        {
            m_titleServers?.Dispose();
            base.Dispose();
        }

        /// <summary>The program started without an age, the first scene's service loader, then the title scene; runs
        /// until the age gate opens and returns it.</summary>
        AgeGatePopup Title()
        {
            UseCdnIdentifier();
            m_titleServers = Servers();
            // Registered before StartProgram so that the service loader is built as the first
            // scene loads.
            QuameVio.Start.FirstScene.BuildWhenLoaded();
            StartProgram();
            SceneManager.LoadScene("SmurfsTitle");
            PlayerLoop.Frame();
            m_play = Child("Play").AddComponent<Button>();
            m_facebook = Child("Facebook").AddComponent<Button>();
            m_loading = Child("Loading");
            var title = new GameObject("Title");
            // The object is inactive while its fields are set, so Unity holds back Awake and
            // OnEnable until the controller has its buttons wired.
            title.SetActive(false);
            var controller = title.AddComponent<TitleScreenController>();
            Set(controller, "m_playButton", m_play);
            Set(controller, "m_facebookButton", m_facebook);
            Set(controller, "m_loadingIndicator", m_loading);
            Set(controller, "spaSplash", Child("Splash"));
            title.SetActive(true);
            // The age gate opens for a player with no age; the play button stays hidden until the
            // gate is answered.
            Assert.True(PlayerLoop.RunUntil(() => NewPopupService.Instance.activePopup is AgeGatePopup, 10));
            return (AgeGatePopup)NewPopupService.Instance.activePopup;
        }

        static Button Ok(AgeGatePopup gate) { return (Button)Get(gate, "m_okayButton"); }

        [Fact]
        public void TheTitleAsksANewPlayersAgeShowsFacebookOnlyFromThirteenAndPlaysTheIntroFirst()
        {
            var gate = Title();
            Assert.False(m_play.gameObject.activeSelf);
            Assert.True(m_loading.activeSelf);
            // A leading 0 is dropped and leaves OK off. After 0, 1, 2, 7 the field holds "12", so
            // it keeps no more than two digits.
            gate.AddNumber(0);
            Assert.False(Ok(gate).interactable);
            gate.AddNumber(1);
            gate.AddNumber(2);
            gate.AddNumber(7);
            Assert.Equal("12", ((InputField)Get(gate, "m_ageInput")).text);
            Ok(gate).onClick.Invoke();
            // At 12 the player counts as a minor, so Facebook stays hidden below.
            Assert.True(CoppaCompliance.AgeSet && CoppaCompliance.IsMinor);
            Assert.True(PlayerLoop.RunUntil(() => m_play.gameObject.activeSelf, 300));
            Assert.False(m_facebook.gameObject.activeSelf);
            Assert.False(m_loading.activeSelf);
            Assert.Null(NewPopupService.Instance.activePopup);

            m_play.onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "IntroCutscene", 300));
        }

        [Fact]
        public void InTheEuAPlayerWithoutAConsentAgeIsAskedAgainAndAnAdultGetsTheLegalNoticeAndFacebook()
        {
            SetRegion("fr-FR");
            // In the EU a COPPA age alone is not enough: the GDPR age is asked for again.
            CoppaCompliance.SetAge(30);
            var gate = Title();
            gate.AddNumber(3);
            gate.AddNumber(0);
            Ok(gate).onClick.Invoke();
            // At 30 the player is a GDPR adult, so the legal notice opens before play.
            Assert.True(GDPRCompliance.AgeSet && !GDPRCompliance.IsMinor);
            var legal = Assert.IsType<ClosePopup>(NewPopupService.Instance.activePopup);
            ((Button)Get(legal, "closeButton")).onClick.Invoke();
            Assert.Null(NewPopupService.Instance.activePopup);
            Assert.True(PlayerLoop.RunUntil(() => m_play.gameObject.activeSelf, 300));
            Assert.True(m_facebook.gameObject.activeSelf);
        }
    }
}
