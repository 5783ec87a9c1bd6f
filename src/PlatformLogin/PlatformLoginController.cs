/*
 * Connects a login view to a login provider and raises LoggedIn with the user id on success. It
 * also keeps the login and autologin token in an encrypted file tied to the device. Init must run
 * first: it resolves both dependencies, subscribes to the view's click and fills the login field
 * from the save file. Each click goes through Login, which picks token or password login and
 * disables the button until a callback answers. Success callbacks save or delete the file before
 * notifying; error callbacks show a message and re-enable the button.
 */
using System;
using System.Collections.Generic;
using PlatformLogin.UI;
using UnityEngine;
using UnityEngine.Events;

namespace PlatformLogin
{
    public class PlatformLoginController : IDisposable
    {
        /// <summary>
        /// Shown in the password field. If the field still holds exactly this text on click, the
        /// user typed no password, so the saved token is used instead.
        /// </summary>
        private const string PasswordMock = "********";

        /// <summary>
        /// Has a key for every PlatformLoginErrorType value, so each lookup in HandleError finds
        /// one.
        /// </summary>
        private static readonly Dictionary<PlatformLoginErrorType, string> _errorMessages = new Dictionary<PlatformLoginErrorType, string>()
        {
            { PlatformLoginErrorType.InvalidCredentials, "Popups/login_invalid_credentials"},
            { PlatformLoginErrorType.AccountLocked, "Popups/login_account_locked"},
            { PlatformLoginErrorType.Unknown, "Popups/login_unknown_error"}
        };

        private IPlatformLoginView          view;
        private IPlatformLoginProvider      loginProvider;

        private string                  savePath;

        public event UnityAction<string> LoggedIn;

        public void Init()
        {
            var dependencyManager = DependencyManager.Instance;
            view = dependencyManager.Resolve<IPlatformLoginView>();
            loginProvider = dependencyManager.Resolve<IPlatformLoginProvider>();

            savePath = Application.persistentDataPath + "/loginsave.bin";

            view.Init(PasswordMock);
            view.LoginClicked += Login;

            try
            {
                // Read returns null when the file is missing, so TryRead is false and the field
                // stays empty. A file that fails to decrypt or to split into two parts throws, and
                // the catch deletes it.
                if (CreateSaveSystem().TryRead(out string data))
                {
                    PlatformLoginCredentials credentials = data;
                    view.FillAutologin(credentials.login);
                }
            }
            catch(Exception ex)
            {
                Debug.LogError(ex.Message);
                ForgetCredentials();
            }
        }

        /// <summary>
        /// Unsubscribes only if Init assigned the view.
        /// </summary>
        public void Dispose()
        {
            if (view != null)
            { 
                view.LoginClicked -= Login;
            }
        }

        private void Login(IPlatformLoginView sender)
        {
            if (!ValidateCredentials(sender))
            {
                return;
            }

            if (sender.AutologinIsOn)
            {
                bool autologin = false;
                PlatformLoginCredentials credentials = default;
                try
                {
                    autologin = CreateSaveSystem().TryRead(out string data);
                    if (autologin)
                    {
                        credentials = data;
                        // Token login is used only when the typed login matches the saved one and
                        // the password field still shows the mask. Otherwise the saved file is
                        // deleted and the typed password is sent.
                        if (sender.Login != credentials.login || sender.Password != PasswordMock)
                        {
                            autologin = false;
                            ForgetCredentials();
                        }
                    }
                }
                catch(Exception ex)
                {
                    Debug.LogError(ex.Message);
                    autologin = false;
                    RijndaelEncryptedFile.Delete(savePath);
                }

                if (autologin)
                {
                    // Success never re-enables the button; only HandleError turns it back on.
                    sender.SetLoginButtonEnabled(false);
                    loginProvider.Login(credentials.autologinToken, (result) => HandleLoginAndSaveAutologin(result, credentials.login),
                        (errType) => HandleErrorAndDeleteAutologin(sender, errType));
                }
                else
                {
                    string login    = sender.Login;
                    string password = sender.Password;

                    sender.SetLoginButtonEnabled(false);
                    loginProvider.Login(login, password, (result) => HandleLoginAndSaveAutologin(result, login),
                        (errType) => HandleError(sender, errType));
                }

            }
            else
            {
                string login    = sender.Login;
                string password = sender.Password;

                sender.SetLoginButtonEnabled(false);
                // With autologin off, a successful login deletes any saved token.
                loginProvider.Login(login, password, (result) => { ForgetCredentials(); NotifyLoggedIn(result); }, 
                    (errType) => HandleError(sender, errType));
            }
        }

        public void ForgetCredentials()
        {
            RijndaelEncryptedFile.Delete(savePath);
        }

        private void NotifyLoggedIn(IPlatformLoginResult result)
        {
            LoggedIn?.Invoke(result.UserId);
        }

        /// <summary>
        /// Overwrites the file with the login and this result's token, then notifies. A failed save
        /// is only logged, so the login still counts. With no token the file holds "login,", and
        /// the next read throws in the conversion, so the file is deleted.
        /// </summary>
        private void HandleLoginAndSaveAutologin(IPlatformLoginResult result, string login)
        {
            var credentials = new PlatformLoginCredentials
            {
                login = login,
                autologinToken = result.AutologinToken,
            };

            var file = CreateSaveSystem();
            try
            {
                file.Save(credentials);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }

            NotifyLoggedIn(result);
        }

        private void HandleError(IPlatformLoginView sender, PlatformLoginErrorType errType)
        {
            string msg = _errorMessages[errType];

            sender.SetMessage(msg);
            sender.SetLoginButtonEnabled(true);
        }

        private void HandleErrorAndDeleteAutologin(IPlatformLoginView sender, PlatformLoginErrorType errType)
        {
            ForgetCredentials();
            HandleError(sender, errType);
        }

        /// <summary>
        /// Both fields must be non-empty. For autologin, the masked password counts as filled.
        /// </summary>
        private bool ValidateCredentials(IPlatformLoginView sender)
        {
            return !string.IsNullOrEmpty(sender.Login) && !string.IsNullOrEmpty(sender.Password);
        }

        private RijndaelEncryptedFile CreateSaveSystem()
        {
            // The key comes from the device identifier, so the file reads back with the same key
            // only on the device that wrote it.
            string keyScrambler = SystemInfo.deviceUniqueIdentifier;
            return new RijndaelEncryptedFile(savePath, keyScrambler);
        }
    }
}
