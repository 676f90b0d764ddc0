/*
 * Tests Zallezo and AutoTranslate together on the engine classes the example uses. Each test gets
 * a new temporary persistentDataPath and captures console output in log to check log lines;
 * Dispose destroys every GameObject left over and deletes that folder. Start sets the UI culture,
 * which these tests use as the device language, and calls Init with Name=Value settings, while
 * AddText builds a Text with an AutoTranslate the way the example does. Tests run one at a time
 * because Zallezo, the culture, the console and the list of GameObjects are all shared static
 * state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BranoVex;
using BranoVex.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zallezo.Tests
{
    /// <summary>Zallezo and AutoTranslate as the example joins them, on the example's Resources, a fresh persistentDataPath each.</summary>
    public partial class ZallezoTests : IDisposable
    {
        private readonly StringWriter log = new StringWriter();

        public ZallezoTests()
        {
            // A fresh folder per test, so what one test stores there does not reach the next.
            Application.persistentDataPath = Directory.CreateTempSubdirectory("zallezo-").FullName;
            Console.SetOut(log);
        }

        public void Dispose()
        {
            // Destroying each GameObject takes it out of the shared list, so FindObjectsOfTypeAll
            // in later tests, and with it SetLanguage and Update, reach no AutoTranslate of this
            // test.
            foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
                UnityEngine.Object.DestroyImmediate(go);
            Directory.Delete(Application.persistentDataPath, true);
        }

        internal static void Start(string culture, params string[] settings)
        {
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (string setting in settings)
                dict[setting.Split('=')[0]] = setting.Split('=')[1];
            BranoVex.Zallezo.Init(dict);
        }

        internal static Text AddText(string id, string text)
        {
            GameObject go = new GameObject(id);
            // Activated only after the ID is set, since AddComponent on an active object runs
            // Awake and OnEnable at once.
            go.SetActive(false);
            Text uiText = go.AddComponent<Text>();
            uiText.text = text;
            go.AddComponent<AutoTranslate>().Zallezo_ID = id;
            go.SetActive(true);
            return uiText;
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void TextsShowTheDeviceLanguageThenTheBaseLanguageThenTheirOwnText(string useMemDB)
        {
            Start("de-DE", "ZallezoUseMemDB=" + useMemDB);

            // Languages are tried in the order de-DE, de, then the base language: title is found
            // in German, only_en only in English, the base language, and unknown nowhere, so it
            // keeps its own text.
            Assert.Equal("Willkommen", AddText("title", "Hello").text);
            Assert.Equal("Only in English", AddText("only_en", "Hello").text);
            Assert.Equal("Hello", AddText("unknown", "Hello").text);
        }

        [Fact]
        public void QuantityStringsFollowThePluralRuleOfTheLanguage()
        {
            Start("en-US");
            Assert.Equal("One apple", BranoVex.Zallezo.GetQuantityString("apples", 1, "x"));
            Assert.Equal("Many apples", BranoVex.Zallezo.GetQuantityString("apples", 0, "x"));

            // The form depends on more than the last digit and on the language part of the tag,
            // ru-RU counting as ru: in Russian 21 takes one, while 12 takes many although it ends
            // in 2.
            Assert.Equal("apples[one]", ALPluralUtil.KeyForQuantity("apples", 21, "ru"));
            Assert.Equal("apples[few]", ALPluralUtil.KeyForQuantity("apples", 3, "ru-RU"));
            Assert.Equal("apples[many]", ALPluralUtil.KeyForQuantity("apples", 12, "ru"));
            Assert.Equal("apples[zero]", ALPluralUtil.KeyForQuantity("apples", 0, "ar"));
            Assert.Equal("apples[two]", ALPluralUtil.KeyForQuantity("apples", 2, "ar"));
            // 105 takes few because 105 mod 100 is 5, within 3 to 10, while 100, with remainder 0,
            // falls to other.
            Assert.Equal("apples[few]", ALPluralUtil.KeyForQuantity("apples", 105, "ar"));
            Assert.Equal("apples[many]", ALPluralUtil.KeyForQuantity("apples", 11, "ar"));
            Assert.Equal("apples[other]", ALPluralUtil.KeyForQuantity("apples", 100, "ar"));
            Assert.Equal("apples[few]", ALPluralUtil.KeyForQuantity("apples", 22, "pl"));
            Assert.Equal("apples[many]", ALPluralUtil.KeyForQuantity("apples", 12, "pl"));
            Assert.Equal("apples[other]", ALPluralUtil.KeyForQuantity("apples", 0, "he"));
            Assert.Equal("apples[other]", ALPluralUtil.KeyForQuantity("apples", 5, "lv"));
        }

        [Fact]
        public void ChosenLanguageTranslatesAllTextsAndIsKeptAcrossLaunches()
        {
            Start("en-US");
            Text title = AddText("title", "Hello");

            // DE is turned into de before the check; fr is refused because the bundled data has no
            // French database, and the title is left in German.
            Assert.True(BranoVex.Zallezo.SetLanguage("DE"));
            Assert.Equal("Willkommen", title.text);
            Assert.False(BranoVex.Zallezo.SetLanguage("fr"));
            Assert.Equal("Willkommen", title.text);

            // A new Init on an English device still gives German, so the chosen language was read
            // back from storage, and it holds for quantity strings too.
            Start("en-US");
            Assert.Equal("Willkommen", BranoVex.Zallezo.GetString("title", "Hello"));
            Assert.Equal("Ein Apfel", BranoVex.Zallezo.GetQuantityString("apples", 1, "x"));
        }

        [Fact]
        public void StoredInfoOfAnotherAppIsIgnored()
        {
            Start("en-US");
            BranoVex.Zallezo.SetLanguage("de");
            // Puts another app's ID under AL2, so the next Init discards the stored info, German
            // choice included, and logs the foreign ID.
            PlayerPrefs.SetString("AL2", "other-app");

            Start("en-US");

            Assert.Equal("Welcome", BranoVex.Zallezo.GetString("title", "Hello"));
            Assert.Contains("Stored: other-app", log.ToString());
        }

        [Fact]
        public void DraftModeTurnedOffIsStoredOff()
        {
            IALConfig config = new ALConfigUnity(new Dictionary<string, string>());
            config.SetDelegate<ALConfigUnity.ExecuteOnMainthreadDelegateType>(action => action());
            ALAppInfo info = new ALAppInfo { AppId = "example-app", DraftModeEnabled = true, DraftModeActive = true };
            config.StoreCurrentAppInfo(info);
            // Storing the same app again with draft mode off must replace the earlier true, as a
            // fresh load shows.
            info.DraftModeActive = false;
            config.StoreCurrentAppInfo(info);

            Assert.False(config.LoadCurrentAppInfo(new ALAppInfo { AppId = "example-app" }).DraftModeActive);
        }

        [Fact]
        public void EmptyIdLeavesTheTextAndWarns()
        {
            Start("de-DE");
            Assert.Equal("Hello", AddText("", "Hello").text);
            Assert.Contains("Zallezo - WARN: Please specify an Zallezo_ID", log.ToString());
        }

        [Fact]
        public void DebugLinesPrintAtLevelDebugOnly()
        {
            Start("en-US");
            BranoVex.Zallezo.GetString("title", "Hello");
            // At the default level no DEBUG line is printed; with level D, Init alone writes one.
            Assert.DoesNotContain("DEBUG", log.ToString());

            Start("en-US", "ZallezoLogLevel=D");
            Assert.Contains("Zallezo - DEBUG: new ALDatabase", log.ToString());
        }

        [Fact]
        public void EditorHelpersAddAndRemoveAutoTranslate()
        {
            Start("en-US");
            GameObject label = new GameObject("Main Menu");
            label.AddComponent<Text>();
            GameObject hidden = new GameObject("Hidden");
            hidden.AddComponent<Text>().hideFlags = HideFlags.HideAndDontSave;
            GameObject input = new GameObject("Input");
            GameObject inputText = new GameObject("InputText");
            // A Text that serves as an InputField's textComponent gets no AutoTranslate, and
            // AddAutoTranslateValidation refuses it too.
            inputText.transform.parent = input.transform;
            input.AddComponent<InputField>().textComponent = inputText.AddComponent<Text>();
            GameObject mesh = new GameObject("Mesh");
            mesh.AddComponent<TextMesh>();
            // Two objects with the same name under the same parent must still get different IDs.
            GameObject[] items = { new GameObject("Item"), new GameObject("Item") };
            foreach (GameObject item in items)
            {
                item.transform.parent = label.transform;
                item.AddComponent<Text>();
            }
            // default leaves scene without a name, so IsValid is false as for a prefab asset, and
            // such an object gets no AutoTranslate.
            GameObject prefab = new GameObject("Prefab") { scene = default };
            prefab.AddComponent<Text>();

            AutoTranslate.AddAutoTranslateToAll();

            // IDs join the scene name, the object name without spaces and a number, such as
            // Scene.MainMenu followed by digits.
            Assert.Matches(@"^Scene\.MainMenu\.\d+$", label.GetComponent<AutoTranslate>().Zallezo_ID);
            Assert.NotNull(mesh.GetComponent<AutoTranslate>());
            Assert.Null(hidden.GetComponent<AutoTranslate>());
            Assert.Null(inputText.GetComponent<AutoTranslate>());
            Assert.NotEqual(items[0].GetComponent<AutoTranslate>().Zallezo_ID, items[1].GetComponent<AutoTranslate>().Zallezo_ID);
            Assert.Null(prefab.GetComponent<AutoTranslate>());
            Assert.False(AutoTranslate.AddAutoTranslateValidation(inputText));
            Assert.True(AutoTranslate.AddAutoTranslateValidation(mesh));

            AutoTranslate.RemoveAutoTranslateFromAll();
            Assert.Empty(Resources.FindObjectsOfTypeAll<AutoTranslate>());
        }

        [Fact]
        public void LanguagesTakeZallezoIsoFormat()
        {
            ALDeviceUtilUnity deviceUtil = new ALDeviceUtilUnity();
            // Underscores become hyphens, the language part is lower-cased, a two-letter region
            // upper-cased and a four-letter script capitalized; the settings apply the same to
            // each comma-separated language and drop the space after the comma.
            Assert.Equal("en-GB", deviceUtil.GetZallezoIsoFormat("en_gb"));
            Assert.Equal("zh-Hant", deviceUtil.GetZallezoIsoFormat("zh_hant"));
            Assert.Equal("de", deviceUtil.GetZallezoIsoFormat("DE"));

            IALConfig config = new ALConfigUnity(new Dictionary<string, string> { { "ZallezoUpdateLanguages", "en_gb, zh_HANT" } });
            Assert.Equal(new[] { "en-GB", "zh-Hant" }, config.Settings.UpdateLanguages);
        }
    }
}
