using System;
using QuameVio.Frameworks.Localization;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The localized texts as the program loads them from the bundled table (a CSV file).</summary>
    public class TextTests : MetaTest
    {
        [Fact]
        public void AQuotedTextKeepsItsCommasQuotesAndLineBreaksAndTheNextRowsStillLoad()
        {
            // A quoted field keeps a doubled quote as one quote, its comma and a bare \n; only
            // \r\n ends a row, so the Play row after it still loads.
            ResourcesFolder("Localization.csv", "KEY,English,French\r\nNumerical,en-US,fr-FR\r\n"
                + "Greeting,\"Say \"\"hi\"\", friend\nnow\",\"Salut, ami\"\r\nPlay,Play,Jouer\r\n");
            StartProgram();
            Localization.SetLanguage(Localization.Language.English);
            Assert.Equal("Say \"hi\", friend\nnow", Localization.GetText("Greeting"));
            Assert.Equal("Play", Localization.GetText("Play"));
            Localization.SetLanguage(Localization.Language.French);
            Assert.Equal("Salut, ami", Localization.GetText("Greeting"));
        }
    }
}
