/*
 * Drives the platform login screen through clicks and typing and checks the logged outcome, the
 * message label and an encrypted save file in a temporary folder. Each test instance gets its own
 * folder and a log listener, both removed in Dispose. Start reloads the scene and points
 * persistentDataPath at that folder before the frame in which the controller inits. Saves are read
 * and written with RijndaelEncryptedFile keyed by the device identifier, which also lets tests
 * plant stale or damaged saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Galradex.Tests
{
    public class PlatformLoginTests : IDisposable
    {
        /// <summary>
        /// A fresh temporary folder for each test instance, so save files never carry over between
        /// tests.
        /// </summary>
        readonly string m_dir = Directory.CreateTempSubdirectory("galradex-login").FullName;
        readonly List<string> m_logs = new List<string>();

        string SavePath => Path.Combine(m_dir, "loginsave.bin");

        public PlatformLoginTests() => Application.logMessageReceived += OnLog;

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Directory.Delete(m_dir, true);
        }

        void OnLog(string message, string stackTrace, LogType type) => m_logs.Add(message);

        /// <summary>Starts the game with the login screen; its controller inits in the first frame.</summary>
        void Start()
        {
            TestScene.Load(() => Scene.AddPlatformLogin(new GameObject("Canvas").transform));
            // Set after Load but before the first frame, so the controller finds saves in the test
            // folder when it inits.
            Application.persistentDataPath = m_dir;
            EngineHost.Frame();
        }

        static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

        /// <summary>
        /// Clicks the field first to focus it, so the typed text goes into that field.
        /// </summary>
        static void Type(string field, string text)
        {
            EngineHost.Click(GameObject.Find(field));
            EngineHost.Type(text);
            EngineHost.Frame();
        }

        /// <summary>Clicks Login and lets the sign-in service answer.</summary>
        static void Login(bool autologin = false)
        {
            if (autologin)
                EngineHost.Click(GameObject.Find("AutologinToggle"));
            EngineHost.Click(GameObject.Find("LoginButton"));
            EngineHost.Frame();
            EngineHost.Frame();
        }

        [Fact]
        public void PasswordLoginLogsInAndSavesNothing()
        {
            Start();
            Type("LoginField", "player");
            Type("PasswordField", "secret");
            Login();
            Assert.Contains("Platform login: user-1001 logged in.", m_logs);
            // Without the autologin toggle, nothing is written.
            Assert.False(File.Exists(SavePath));
        }

        [Fact]
        public void AutologinSavesEncryptedAndReusesTheTokenUntilTheLoginChanges()
        {
            Start();
            Type("LoginField", "player");
            Type("PasswordField", "secret");
            Login(autologin: true);
            Assert.Contains("Platform login: user-1001 logged in.", m_logs);
            // The file holds no plain login, yet decrypting it with the device identifier gives
            // the login followed by a comma and the token.
            Assert.DoesNotContain("player", File.ReadAllText(SavePath));
            Assert.StartsWith("player,", new RijndaelEncryptedFile(SavePath, SystemInfo.deviceUniqueIdentifier).Read());

            m_logs.Clear();
            Start();
            // Restarting restores the login, masks the saved password as eight asterisks and ticks
            // the toggle. Logging in then uses the saved token and keeps the file.
            Assert.Equal("player", Find<TMP_InputField>("LoginField").text);
            Assert.Equal("********", Find<TMP_InputField>("PasswordField").text);
            Assert.True(Find<Toggle>("AutologinToggle").isOn);
            Login();
            Assert.Contains("Platform login: user-1001 logged in.", m_logs);
            Assert.True(File.Exists(SavePath));

            Start();
            // Editing the login field drops the saved token, so the login fails and the save is
            // deleted.
            Type("LoginField", "2");
            Login();
            Assert.False(File.Exists(SavePath));
            Assert.Equal("Popups/login_invalid_credentials", Find<TMP_Text>("LoginMessage").text);
        }

        [Fact]
        public void ErrorsShowTheirMessageAndEnableLoginAgain()
        {
            Start();
            Login();
            // Logging in with empty fields leaves the message unset and the button usable.
            Assert.Null(Find<TMP_Text>("LoginMessage").text);
            Assert.True(Find<Button>("LoginButton").interactable);

            Type("LoginField", "player");
            Type("PasswordField", "wrong");
            Login();
            Assert.Equal("Popups/login_invalid_credentials", Find<TMP_Text>("LoginMessage").text);
            Assert.True(Find<Button>("LoginButton").interactable);

            Start();
            Type("LoginField", "banned");
            Type("PasswordField", "secret");
            Login();
            Assert.Equal("Popups/login_account_locked", Find<TMP_Text>("LoginMessage").text);
            Assert.True(Find<Button>("LoginButton").interactable);

            // A saved token the service refuses is forgotten; a damaged save is deleted and logged.
            new RijndaelEncryptedFile(SavePath, SystemInfo.deviceUniqueIdentifier).Save("player,stale");
            Start();
            Login();
            Assert.Equal("Popups/login_invalid_credentials", Find<TMP_Text>("LoginMessage").text);
            Assert.False(File.Exists(SavePath));

            File.WriteAllText(SavePath, "damaged");
            m_logs.Clear();
            Start();
            Assert.False(File.Exists(SavePath));
            Assert.NotEmpty(m_logs);
        }

        [Fact]
        public void EncryptedFileRoundTripsAndRefusesAnotherKey()
        {
            new RijndaelEncryptedFile(SavePath, "device-a").Save("player,token");
            Assert.True(new RijndaelEncryptedFile(SavePath, "device-a").TryRead(out string data));
            Assert.Equal("player,token", data);
            // Reading with a different key throws a CryptographicException rather than returning
            // garbled text.
            Assert.ThrowsAny<CryptographicException>(() => new RijndaelEncryptedFile(SavePath, "device-b").Read());
        }
    }
}
