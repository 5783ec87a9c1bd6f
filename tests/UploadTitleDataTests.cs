using System;
using System.Collections.Generic;
using System.IO;
using PlayFab;
using TMPro;
using UnityEngine;
using Xunit;

namespace Galradex.Tests
{
    /// <summary>
    /// Each test gets its own temporary folder, which is deleted in Dispose along with the log
    /// handler.
    /// </summary>
    public class UploadTitleDataTests : IDisposable
    {
        readonly string m_dir = Directory.CreateTempSubdirectory("galradex-upload").FullName;
        readonly List<string> m_errors = new List<string>();

        string KeysPath => Path.Combine(m_dir, "keys.dat");

        public UploadTitleDataTests()
        {
            Directory.CreateDirectory(Path.Combine(m_dir, "TitleData"));
            // Each file becomes one title-data key named after the file without its extension,
            // here Settings and Motd.
            File.WriteAllText(Path.Combine(m_dir, "TitleData", "Settings.json"), "{\"maxEnergy\":30}");
            File.WriteAllText(Path.Combine(m_dir, "TitleData", "Motd.txt"), "Hello");
            // The admin title data is static, so it is emptied for every test.
            PlayFabAdminAPI.TitleData.Clear();
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Directory.Delete(m_dir, true);
        }

        void OnLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Error)
                m_errors.Add(message);
        }

        /// <summary>Starts the game with the panel reading its keys and title data from the temp folder.</summary>
        void Start()
        {
            TestScene.Load(() =>
            {
                // The data path is set before the panel is added so that the panel reads its keys
                // and title data from the temporary folder.
                Application.dataPath = m_dir;
                Scene.AddUploadTitleData(new GameObject("Canvas").transform);
            });
            EngineHost.Frame();
        }

        static bool Shown(string name) => GameObject.Find(name) != null;

        static void Click(string name)
        {
            EngineHost.Click(GameObject.Find(name));
            EngineHost.Frame();
        }

        static void SaveKeys(params string[] keys)
        {
            // Fills as many fields as keys are given, in the order dev, stable, live.
            var fields = new[] { "KeyDevIF", "KeyStableIF", "KeyLiveIF" };
            for (int i = 0; i < keys.Length; i++)
                GameObject.Find(fields[i]).GetComponent<TMP_InputField>().text = keys[i];
            Click("SaveKeysButton");
        }

        [Fact]
        public void SavedKeysUploadTheTitleDataFiles()
        {
            Start();
            Assert.True(Shown("Panel_Keys"));
            SaveKeys("dev-secret", "stable-secret", "live-secret");
            Assert.True(File.Exists(KeysPath));
            Assert.True(Shown("Buttons"));

            Click("UploadDevButton");
            // Right after the click only one file has been sent. The second waits for the first
            // answer.
            Assert.Single(PlayFabAdminAPI.TitleData["GDX-DEV"]); // the next file waits for this answer
            Assert.True(TestScene.RunUntil(() => PlayFabAdminAPI.TitleData.TryGetValue("GDX-DEV", out var data) && data.Count == 2));
            Assert.Equal("{\"maxEnergy\":30}", PlayFabAdminAPI.TitleData["GDX-DEV"]["Settings"]);
            Assert.Equal("Hello", PlayFabAdminAPI.TitleData["GDX-DEV"]["Motd"]);
            // Only the dev title is written.
            Assert.Single(PlayFabAdminAPI.TitleData);
        }

        [Fact]
        public void KeysAreKeptOnlyWhenAllThreeAreGivenAndReadable()
        {
            Start();
            // An empty stable key means nothing is saved and the keys panel stays open.
            SaveKeys("dev-secret", "", "live-secret");
            Assert.False(File.Exists(KeysPath));
            Assert.True(Shown("Panel_Keys"));
            SaveKeys("dev-secret", "stable-secret", "live-secret");

            // Starting again reads the saved file and goes straight to the upload buttons.
            Start();
            Assert.True(Shown("Buttons"));
            Assert.False(Shown("Panel_Keys"));
            Click("UploadStableButton");
            Assert.True(TestScene.RunUntil(() => PlayFabAdminAPI.TitleData.ContainsKey("GDX-STABLE") && PlayFabAdminAPI.TitleData["GDX-STABLE"].Count == 2));

            // A keys file that can't be read is deleted, and the keys panel is shown again.
            File.WriteAllBytes(KeysPath, new byte[] { 200 });
            Start();
            Assert.False(File.Exists(KeysPath));
            Assert.True(Shown("Panel_Keys"));
            Assert.False(Shown("Panel_Buttons"));
        }

        [Fact]
        public void AWrongKeyIsRefusedAndLogged()
        {
            Start();
            SaveKeys("dev-secret", "stable-secret", "not-the-live-key");
            Click("UploadLiveButton");
            // Two errors are logged, both naming GDX-LIVE, and no data is stored for that title.
            Assert.True(TestScene.RunUntil(() => m_errors.Count == 2));
            Assert.All(m_errors, e => Assert.Contains("Wrong secret key for title GDX-LIVE", e));
            Assert.False(PlayFabAdminAPI.TitleData.ContainsKey("GDX-LIVE"));
        }
    }
}
