/*
 * Keeps static per-language string tables built from localization CSV files and serves translated
 * text and culture-formatted numbers from them. CreateInstance must run first. It picks a starting
 * language from the device, loads two CSV files (a previously downloaded copy if one exists,
 * otherwise the bundled resource), and then asks the download manager for newer copies, merging
 * each one that arrives. Each CSV's header row names a language per column. Every later row maps a
 * key in column 0 to that language's text. LanguageChangeEvent fires after each successful parse
 * and on each real language change.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using QuameVio.ServerService;


namespace QuameVio.Frameworks.Localization
{
    public class Localization
    {
        /// <summary>
        /// Current language name. It is matched against the CSV header columns and, in
        /// GetLanguageEnum, against the Language member names.
        /// </summary>
        private static string                                                       s_language         = "English";
        /// <summary>
        /// Language name (from a header column) to a table of key to text. ParseHeaderRow creates
        /// each inner table the first time its column name is seen.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>>              localizationTable;
        /// <summary>
        /// Becomes true once both initial files have been loaded. Until then the public getters
        /// return empty, null or false. It also decides whether a repeated key overwrites the
        /// stored text or is logged and skipped.
        /// </summary>
        private static bool                                                        isInitialized      = false;
        public const   string                                                      keyNotFoundString  = "";
        private static DownloadManager                                             s_downloadManager;
        /// <summary>
        /// Header row of the most recently parsed CSV. Column 0 is the key column, so
        /// GetActiveLanguages reports only that last file's languages.
        /// </summary>
        private static string[]                                                    s_headerLine;
        /// <summary>
        /// These names carry the .csv extension and are used with the download manager. The bundled
        /// fallback uses the extensionless constants instead, because Resources.Load takes names
        /// without an extension.
        /// </summary>
        private static string                                                      s_gameFilename     = CSV_FILENAME_GAME     + ".csv";
        private static string                                                      s_cinemaFilename = CSV_FILENAME_CINEMA + ".csv";
        private const  string                                                      CSV_FILENAME_GAME           = "Localization";
        private const  string                                                      CSV_FILENAME_CINEMA         = "ApprovalLocalization";
        private const  string                                                      EXTENSION_ON_CDN            = ".csv";
        /// <summary>
        /// Raised after every successful CSV parse and after SetLanguage actually changes the
        /// language, so listeners can re-fetch their text.
        /// </summary>
        public static  event System.Action                                         LanguageChangeEvent;

        /// <summary>
        /// Members after Dutch take implicit values, so LATAM is 6 and UNDEFINED is 9. Names must
        /// match the CSV header columns exactly, since SetLanguage(Language) passes the member name
        /// through.
        /// </summary>
        public enum Language 
        { 
            English = 0, 
            French = 1, 
            Italian = 2, 
            German = 3, 
            Spanish = 4, 
            Dutch = 5 ,
            LATAM,
            Portuguese,
            Meow,
            UNDEFINED // always the last line to show how many languages there are
        };

        /// <summary>
        /// The download manager must be supplied here, because Initialize and every load path
        /// dereference s_downloadManager.
        /// </summary>
        public static void CreateInstance(DownloadManager downloadManager ) {
            s_downloadManager = downloadManager;
            Initialize();
        }

        /// <summary>
        /// Order matters. The language is set before any table exists, so listeners of that first
        /// event see GetText return empty. Files are then loaded, and only after that can the
        /// language be checked against the header columns. A device language such as French maps by
        /// its SystemLanguage name to "French". A name that no column carries, such as Japanese, is
        /// replaced by English in CheckWeActuallyHaveKeysForOurLanguage.
        /// </summary>
        private static void Initialize()
        {
            string temp;
            SystemLanguage phoneStartingLanguage = Application.systemLanguage;
            temp = phoneStartingLanguage.ToString();
            if (Application.systemLanguage == SystemLanguage.Unknown)
                temp = Language.English.ToString();
            SetLanguage(temp);

            localizationTable = new Dictionary<string, Dictionary<string, string>>();
            LoadLocalizationFromCSV();
            CheckWeActuallyHaveKeysForOurLanguage();
            // If the download manager is not ready yet, the refresh is deferred until its
            // InitializedEvent fires.
            if ( s_downloadManager.isInitialized == true ) {
                TryDownloadFromCDN();
            } else {
                s_downloadManager.InitializedEvent += HandleDownloadManagerInitializedEvent;
            }
        }

        private static void HandleDownloadManagerInitializedEvent() {
            TryDownloadFromCDN();
        }

        /// <summary>
        /// Requests only the files the manager does not report as downloaded and up to date. The
        /// result handler is attached before the requests, so a fast result is not missed.
        /// </summary>
        private static void TryDownloadFromCDN() {
            s_downloadManager.DownloadResultEvent += HandleDownloadEvent;
            if ( s_downloadManager.IsDownloadedAndUpToDate(s_gameFilename) == false ) {
                s_downloadManager.Download(s_gameFilename, DownloadPriority.Normal);
            }
            if ( s_downloadManager.IsDownloadedAndUpToDate(s_cinemaFilename) == false ) {
                s_downloadManager.Download(s_cinemaFilename, DownloadPriority.Normal);
            }
        }

        /// <summary>
        /// Receives results for every download the manager performs. Failures and unrelated files
        /// are ignored. Because isInitialized is already true by this point, a merged file
        /// overwrites existing text for keys it repeats.
        /// </summary>
        private static void HandleDownloadEvent(string fileName, bool isSuccessful) {
            if ( isSuccessful == false ) {
                return;
            }
            if ( fileName != s_gameFilename && fileName != s_cinemaFilename ) {
                return;
            }
            string filePath = s_downloadManager.GetDownloadedFilePath(fileName);
            AddKeysFromLocalFile(filePath);
        }

        /// <summary>
        /// The game file is parsed before the cinema file, and isInitialized is still false during
        /// both. A key in the cinema file that already has text from the game file is therefore
        /// logged as a repeat, and the game file's text is kept.
        /// </summary>
        private static void LoadLocalizationFromCSV() {
            if ( s_downloadManager.IsDownloaded(s_gameFilename) == true ) {
                string filePath = s_downloadManager.GetDownloadedFilePath(s_gameFilename);
                AddKeysFromLocalFile(filePath);
            } else {
                AddKeysFromResourceFile(CSV_FILENAME_GAME);
            }
            if ( s_downloadManager.IsDownloaded(s_cinemaFilename) == true ) {
                string filePath = s_downloadManager.GetDownloadedFilePath(s_cinemaFilename);
                AddKeysFromLocalFile(filePath);
            } else {
                AddKeysFromResourceFile(CSV_FILENAME_CINEMA);
            }
            isInitialized = true;
        }

        /// <summary>
        /// Falls back to English when the current language has no column in the last parsed header.
        /// With no header at all, the list is empty and English is chosen.
        /// </summary>
        private static void CheckWeActuallyHaveKeysForOurLanguage() {
            string language = s_language;
            List<string> languages = GetActiveLanguages();
            if ( languages.Contains(language) == false ) {
                SetLanguage(Language.English);
            }
        }

        /// <summary>
        /// A KeyNotFoundException thrown during parsing is logged, and no change event is raised
        /// for that file. Other exceptions reach the caller. Rows already handed to MyReader before
        /// the failure stay in the table.
        /// </summary>
        private static void ParseCSV(string csv) {
            fgCSVReader.ReadLineDelegate lineReadDel = MyReader;
            try {
                fgCSVReader.LoadFromString(csv, lineReadDel);
            } catch (System.Collections.Generic.KeyNotFoundException keyException) {
                LogIt.Error(CSV_FILENAME_GAME, "Got " + keyException + ": " + keyException.Message + " lineReadDel: " + lineReadDel + ". csv: " + csv);
                return;
            }
            if ( LanguageChangeEvent != null ) {
                LanguageChangeEvent();
            }
        }

        /// <summary>
        /// Returns false when no resource with that name exists; both callers ignore the result.
        /// </summary>
        private static bool AddKeysFromResourceFile(string fileNameNoExt) {
            TextAsset textAsset = Resources.Load<TextAsset>(fileNameNoExt);
            if ( textAsset != null ) {
                ParseCSV(textAsset.text);
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the file exists, reads as non-empty text and parses without a
        /// KeyNotFoundException. A null or empty path, a missing file, a read failure or empty
        /// content returns false after logging. The outer catch turns any other exception,
        /// including ones ParseCSV lets through, into a logged false.
        /// </summary>
        private static bool AddKeysFromLocalFile(string fullFilePath) {
            try {
                if ( string.IsNullOrEmpty(fullFilePath) == true ) {
                    LogIt.Error(CSV_FILENAME_GAME, "AddKeysFroMLocalFile received a null or empty fullFilePath");
                    return false;
                }

                bool doesFileExist = false;

                try {
                    doesFileExist = File.Exists(fullFilePath);
                } catch (System.Exception existsEx) {
                    LogIt.Error(CSV_FILENAME_GAME, "AddKeysFromLocalFile ran File.Exists and received " + existsEx + ": " + existsEx.Message );
                    doesFileExist = false;
                }
                if( doesFileExist == true ) {
                    string fileText = null;
                    try {
                        fileText = File.ReadAllText(fullFilePath);
                    } catch (System.Exception readTextEx) {
                        LogIt.Error(CSV_FILENAME_GAME, "Got " + readTextEx + ": " + readTextEx.Message);
                    }
                    if ( string.IsNullOrEmpty(fileText) ) {
                        LogIt.Error(CSV_FILENAME_GAME, "Failed to load and parse localization file - " + fullFilePath);
                        return false;
                    }

                    try {
                        ParseCSV(fileText);
                    } catch (System.Collections.Generic.KeyNotFoundException keyException) {
                        LogIt.Error(CSV_FILENAME_GAME, "keyException " + keyException + ": " + keyException.Message);
                        return false;
                    }
                    return true;
                } else {
                    string fileName = Path.GetFileName(fullFilePath);
                    LogIt.Error(CSV_FILENAME_GAME, "Localization thinks a file " + fileName + " should exist but we cannot find it.");
                    return false;
                }
            } catch( System.Exception mainEx) {
                LogIt.Error(CSV_FILENAME_GAME, "AddKeysFromLocalFile received " + mainEx + ": " + mainEx.Message);
                return false;
            }
        }

        /// <summary>
        /// Called once per CSV row. Row 0 is treated as the header and rebuilds s_headerLine. Each
        /// later row stores column i's text under the language named by header column i. Cells
        /// beyond the header's width are ignored, as are columns with a blank header. Empty cells
        /// never overwrite or erase text, so a later file can leave gaps without wiping earlier
        /// values.
        /// </summary>
        private static void MyReader(int lineIndex, List<string> line)
        {
            if (line == null || line.Count <= 0)
            {
                LogIt.Error(CSV_FILENAME_GAME, "MyReader is missing line");
                return;
            }

            if (lineIndex == 0)
            {
                ParseHeaderRow(line);
                return;
            }

            string key = line[0];
            // Rows without a key are skipped. A warning is logged only if some other cell has
            // content, so fully blank rows pass silently.
            if (string.IsNullOrEmpty(key) == true)
            {
                string debugString = string.Empty;
                bool allEmpty = true;
                for (int i = 0; i < line.Count; ++i)
                {
                    if (string.IsNullOrEmpty(line[i]) == false)
                    {
                        allEmpty = false;
                    }
                    debugString += line[i];
                    if (  i < line.Count - 1 )
                    {
                        debugString += ", ";
                    }
                }

                if (allEmpty == false)
                {
                    LogIt.Warn(CSV_FILENAME_GAME, "null or empty key on line " + lineIndex + " with value " + debugString);
                }

                return;
            }

            if (line.Count > 1)
            {
                for (int i = 1; i < line.Count; ++i)
                {
                    if (i < s_headerLine.Length)
                    {
                        try
                        {
                            string languageKey = s_headerLine[i];
                            if (string.IsNullOrEmpty(languageKey) == true )
                            {
                                LogIt.Warn(CSV_FILENAME_GAME, "Received an empty or null language on lineIndex " + lineIndex + ", col " + i + ". There is probably a blank spot in the column where the language id should be.");
                                continue;
                            }

                            Dictionary<string, string> languageTable;
                            if ( localizationTable.TryGetValue(languageKey, out languageTable ) == false )
                            {
                                LogIt.Error(CSV_FILENAME_GAME, "Could not find a Localization Key and Value dictionary for language " + languageKey);
                                continue;
                            }

                            string text = line[i];

                            // A non-empty cell for a key the language already has either replaces
                            // the old text (during later downloads) or is rejected with an error
                            // (during the initial loads).
                            if (string.IsNullOrEmpty(text) == false && languageTable.ContainsKey(key))
                            {
                                // Key collision is allowed only when adding keys after initialization
                                if (isInitialized)
                                {
                                    languageTable[key] = text;
                                }
                                else
                                {
                                    LogIt.Error(CSV_FILENAME_GAME, "Repeat key found in localization doc - " + key);
                                }
                            }
                            else if (string.IsNullOrEmpty(text) == false)
                            {
                                languageTable[key] = text;
                            }

                        }
                        catch ( System.Collections.Generic.KeyNotFoundException keyException )
                        {
                            LogIt.Error(CSV_FILENAME_GAME, "On key " + key + " on col " + i + ", MyReader received a " + keyException + ": " + keyException.Message + " ");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the header used for the following rows of this file. New language names get an
        /// empty table; known names keep their existing entries, so files merge rather than reset.
        /// </summary>
        private static void ParseHeaderRow(List<string> headerLine) {
            if (headerLine == null || headerLine.Count <= 0)
            {
                LogIt.Error(CSV_FILENAME_GAME, "No header row to parse");
                return;
            }

            s_headerLine = headerLine.ToArray();
            for (int i = 1, count = headerLine.Count; i < count; ++i)
            {
                if (string.IsNullOrEmpty(headerLine[i]))
                {
                    LogIt.Warn(CSV_FILENAME_GAME, "A localization file had a null or empty headerline with index "
                        + i + ". There is probably a blank spot where a language id is supposed to be." );
                }
                else if (localizationTable != null && localizationTable.ContainsKey(headerLine[i]) == false)
                {
                    localizationTable.Add(headerLine[i], new Dictionary<string, string>());
                }
            }
        }

        /// <summary>
        /// The fallback for an unknown id is a space followed by the id, so "Title" comes back as "
        /// Title". The presence checks use the current language even when selectedLanguage is
        /// given, so an id the current language lacks falls back even if the selected language has
        /// it. Literal backslash-n sequences from the CSV are turned into real newlines.
        /// </summary>
        public static string GetText(string id, [CanBeNull] string selectedLanguage = null)
        {
            if (!isInitialized) { return string.Empty; }

            if (string.IsNullOrEmpty(id))
            {
                return string.Empty;
            }

            string text;
            if (!localizationTable.ContainsKey(s_language))
            {
                return " " + id;
            }
            if (!localizationTable[s_language].ContainsKey(id))
            {
                return " " + id;
            }

            string language = s_language;
            if ( selectedLanguage != null ) {
                language = selectedLanguage.ToString();
            }

            Dictionary<string, string> languageTable;
            if (!localizationTable.TryGetValue(language, out languageTable) || !languageTable.TryGetValue(id, out text))
            {
                return " " + id;
            }

            text = text.Replace("\\n", "\n");

            return text;
        }

        /// <summary>
        /// Amounts of 100000 or more are divided by 1000 up to three times, taking the suffix K, M
        /// or B. Digits are then trimmed so the result stays short. With a comma-and-period
        /// culture, 250000 becomes "250.00K" and 5000000 becomes 5000 then "5,000.00", trimmed by
        /// one to "5,000.0K". 50000000 gives "50,000.00", trimmed by three to "50,000K". Negative
        /// amounts and anything below 100000 go to ConvertInt unchanged.
        /// </summary>
        public static string ConvertLargeInt(int amount)
        {
            if (!isInitialized) { return null; }

            string key = "Numerical";

            // On a missing language table these return " " plus the language name, not " " plus
            // the key.
            if (!localizationTable.ContainsKey(s_language))
                return " " + s_language;

            if (!localizationTable[s_language].ContainsKey(key))
                return " " + key;


            string prefix = string.Empty;
            float callAmount = amount;

            if (callAmount >= 100000) { callAmount /= 1000; prefix = "K"; }
            if (callAmount >= 100000) { callAmount /= 1000; prefix = "M"; }
            if (callAmount >= 100000) { callAmount /= 1000; prefix = "B"; }
            if (string.IsNullOrEmpty(prefix))
            {
                return ConvertInt(amount);
            }

            string value = ConvertFloat(callAmount, "N2");
            if (callAmount >= 1000) { value = value.Substring(0, value.Length - 1); }
            if (callAmount >= 10000) { value = value.Substring(0, value.Length - 2); }

            return value + prefix;
        }


        /// <summary>
        /// The "Numerical" row holds a culture name for each language column. That name is handed
        /// to CultureInfo.CreateSpecificCulture, so N0 prints the amount with that culture's
        /// grouping separator and no decimals.
        /// </summary>
        public static string ConvertInt(int amount)
        {
            if (!isInitialized) { return null; }

            string key = "Numerical";

            if( localizationTable.ContainsKey(s_language) == false )
                return " " + s_language;

            if (!localizationTable[s_language].ContainsKey(key))
                return " " + key;

            return amount.ToString("N0", CultureInfo.CreateSpecificCulture(localizationTable[s_language][key]));
        }

        /// <summary>
        /// Formats with the caller's format string using the same per-language culture as
        /// ConvertInt. ConvertLargeInt relies on this with "N2" for its two decimals.
        /// </summary>
        public static string ConvertFloat(float amount, string format)
        {
            if (!isInitialized) { return null; }

            string key = "Numerical";

            if (!localizationTable.ContainsKey(s_language))
                return " " + s_language;

            if (!localizationTable[s_language].ContainsKey(key))
                return " " + key;

            return amount.ToString(format, CultureInfo.CreateSpecificCulture(localizationTable[s_language][key]));
        }

        /// <summary>
        /// Setting the current name again does nothing and raises no event. Any other string is
        /// accepted even if no CSV column carries it; GetText then returns the space-plus-id
        /// fallback. For Spanish, a five-character device locale naming one of the listed Latin
        /// American regions, in either underscore or hyphen form, switches the choice to LATAM.
        /// Other Spanish locales stay Spanish, and a locale of any other length is logged and also
        /// stays Spanish.
        /// </summary>
        public static void SetLanguage(string newLanguage) {

            if ( newLanguage == s_language ) {
                return;
            }

            if ( newLanguage == Language.Spanish.ToString() ) { // what we selected is spanish. Let's look for latin american spanish.
                string localeName = LocaleGetter.GetLocale();
                localeName = localeName.ToLower();
                if ( string.IsNullOrEmpty(localeName) == false ) {
                    if ( localeName.Length != 5 ) {
                        LogIt.Error(CSV_FILENAME_GAME, "locale name does not have a length of five. It has a length of " + localeName.Length );
                    } else {
                        // Special case of es-mx and es_mx.
                        if (localeName == "es_mx" || localeName == "es-mx"
                            || localeName == "es_ve" || localeName == "es-ve"
                            || localeName == "es_pe" || localeName == "es-pe"
                            || localeName == "es_cl" || localeName == "es-cl"
                            || localeName == "es_ar" || localeName == "es-ar"
                            || localeName == "es_bo" || localeName == "es-bo"
                            || localeName == "es_uy" || localeName == "es-uy"
                            || localeName == "es_py" || localeName == "es-py"
                            || localeName == "es_pa" || localeName == "es-pa"
                            || localeName == "es_ni" || localeName == "es-ni"
                            || localeName == "es_sv" || localeName == "es-sv"
                            || localeName == "es_ec" || localeName == "es-ec"
                            || localeName == "es_cu" || localeName == "es-cu"
                            || localeName == "es_cr" || localeName == "es-cr"
                            || localeName == "es_co" || localeName == "es-co"
                            || localeName == "es_do" || localeName == "es-do"
                            || localeName == "es_gt" || localeName == "es-gt"
                            || localeName == "es_hn" || localeName == "es-hn"
                            || localeName == "es_pr" || localeName == "es-pr"
                            || localeName == "es_us" || localeName == "es-us"
                            ) {
                            newLanguage = Language.LATAM.ToString();
                        }
                    }
                }
            }
            LogIt.Log("Localization::SetLanguage(" + newLanguage + ")");
            s_language = newLanguage;
            if ( LanguageChangeEvent != null ) {
                LanguageChangeEvent();
            }
        }

        /// <summary>
        /// Passes the member name, so Language.LATAM sets "LATAM".
        /// </summary>
        public static void SetLanguage(Language language)
        {
            SetLanguage(language.ToString());
        }

        public static string GetLanguage() {
            return s_language;
        }

        /// <summary>
        /// Enum.Parse matches the member names case-sensitively. A language set by string that is
        /// not a member, such as a header column outside the enum, is logged and reported as
        /// English, and so is an empty name.
        /// </summary>
        public static Language GetLanguageEnum()
        {
            try
            {
                if (string.IsNullOrEmpty(s_language))
                {
                    LogIt.Error(CSV_FILENAME_GAME, "null or empty s_language");
                    return Language.English;
                }

                return (Language)System.Enum.Parse(typeof(Language), s_language);
            }
            catch ( System.Exception ex )
            {
                LogIt.Error(CSV_FILENAME_GAME, "Received " + ex + ": " + ex.Message );
                return Language.English;
            }
        }

        /// <summary>
        /// Returns a new list each call, so callers can change it without touching s_headerLine.
        /// </summary>
        public static List<string> GetActiveLanguages()
        {
            if (s_headerLine == null) {
                LogIt.Error(CSV_FILENAME_GAME,"Cannot get languages. null s_headerLine.");
                return new List<string>();
            }
        
            List<string> languages = new List<string>(s_headerLine);
            if(languages.Count > 0)
                languages.RemoveAt(0); // remove the key field

            return languages;
        }

        //Checks if the text ID exists for the current language
        public static bool HasTextId(string id)
        {
            if (!isInitialized) { return false; }

            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            if (!localizationTable.ContainsKey(s_language))
            {
                return false;
            }
            if (!localizationTable[s_language].ContainsKey(id))
            {
                return false;
            }
            return true;
        }
    }
}
