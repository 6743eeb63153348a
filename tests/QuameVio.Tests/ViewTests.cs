using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>Services and components that show things: their state, since nothing is drawn.</summary>
    public class ViewTests : EngineTest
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
            Assert.Null(service.GetPopup<ClosePopup>("Broken"));
            Assert.Null(service.GetPopup<ClosePopup>("Unknown"));
            Assert.False(info.gameObject.activeSelf);
            Assert.Same(service.attachPoint, info.transform.parent);

            var tip = service.GetPopup<ClosePopup>("Tip");
            service.OpenAndGoToFrontOfQueue(tip);
            service.OpenAndGoToFrontOfQueue(info);
            Assert.Same(info, service.activePopup);
            Assert.True(info.isOn && info.gameObject.activeSelf);

            service.OpenAndCloseOthers(info);
            Assert.False(tip.isOn);
            Assert.True(PlayerLoop.RunUntil(() => !tip, 10));
            Assert.NotSame(tip, service.GetPopup<ClosePopup>("Tip"));

            service.CloseAllPopups();
            Assert.Null(service.activePopup);
            Assert.True(PlayerLoop.RunUntil(() => !info.gameObject.activeSelf, 10));
            Assert.True(info);
        }
    }
}
