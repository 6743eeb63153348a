using System.Globalization;
using QuameVio.Frameworks.Localization;
using QuameVio.ServerService;
using Servers;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    public class LocalizationTests : EngineTest
    {
        readonly CultureInfo m_culture = CultureInfo.CurrentUICulture;

        void StartOnDevice(string culture)
        {
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            DownloadManager.CreateInstance();
            Localization.CreateInstance(DownloadManager.Instance);
        }

        [Fact]
        public void LocalizationLoadsTheBundledTextThenMergesTheCdnCopyOverIt()
        {
            UseCdnIdentifier();
            CdnFolder("Localization.csv", "KEY,English,French\nPlay,Play now,\nTitle_New,Fresh,Frais\n");
            using (Servers())
            {
                StartOnDevice("en-US");
                Assert.Equal("Play", Localization.GetText("Play"));
                int changes = 0;
                System.Action changed = () => changes++;
                Localization.LanguageChangeEvent += changed;
                try
                {
                    RunDownloads();
                }
                finally
                {
                    Localization.LanguageChangeEvent -= changed;
                }

                Assert.Equal(1, changes);
                Assert.Equal("Play now", Localization.GetText("Play"));
                Assert.Equal("Fresh", Localization.GetText("Title_New"));
                Assert.Equal("Jouer", Localization.GetText("Play", "French"));
            }
        }

        [Fact]
        public void LocalizationFallsBackToEnglishAndMarksMissingKeysAndFormatsNumbersByLanguage()
        {
            try
            {
                StartOnDevice("ja-JP");
                Assert.Equal("English", Localization.GetLanguage());
                Assert.Equal(" No_Such_Key", Localization.GetText("No_Such_Key"));
                Assert.Equal("1,234", Localization.ConvertLargeInt(1234));
                Assert.Equal("123.46K", Localization.ConvertLargeInt(123456));
                Assert.Equal("50,000K", Localization.ConvertLargeInt(50000000));

                PlayerLoop.Reset();
                StartOnDevice("fr-FR");
                Assert.Equal(Localization.Language.French, Localization.GetLanguageEnum());
                Assert.Equal("Jouer", Localization.GetText("Play"));
                Assert.Equal("123,46K", Localization.ConvertLargeInt(123456));
            }
            finally
            {
                CultureInfo.CurrentUICulture = m_culture;
            }
        }

        public override void Dispose()
        {
            CultureInfo.CurrentUICulture = m_culture;
            base.Dispose();
        }
    }
}
