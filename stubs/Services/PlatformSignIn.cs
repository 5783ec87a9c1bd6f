// Stand-in for the platform's sign-in service, as its plug-in's IPlatformLoginProvider: plain
// in-memory accounts (login, password, user id, locked). A login answers on a later frame; it issues
// an autologin token derived from the user id and password, so a saved token holds across restarts
// until the password changes.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using PlatformLogin;
using UnityEngine;
using UnityEngine.Events;

public class PlatformSignIn : IPlatformLoginProvider
{
    public class Account { public string Login, Password, UserId; public bool Locked; }

    public readonly List<Account> Accounts = new List<Account>();

    public event UnityAction<string> LoggedIn;

    public void Login(string login, string password, PlatformLoginCallback loginCallback, PlatformLoginErrorCallback errorCallback)
        => Answer(Accounts.Find(a => a.Login == login && a.Password == password), loginCallback, errorCallback);

    public void Login(string autologinToken, PlatformLoginCallback loginCallback, PlatformLoginErrorCallback errorCallback)
        => Answer(Accounts.Find(a => Token(a) == autologinToken), loginCallback, errorCallback);

    void Answer(Account account, PlatformLoginCallback loginCallback, PlatformLoginErrorCallback errorCallback) => EngineHost.Post(() =>
    {
        if (account == null)
            errorCallback(PlatformLoginErrorType.InvalidCredentials);
        else if (account.Locked)
            errorCallback(PlatformLoginErrorType.AccountLocked);
        else
        {
            LoggedIn?.Invoke(account.UserId);
            loginCallback(new PlatformLoginResultSimple(account.UserId, Token(account)));
        }
    });

    static string Token(Account account)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(account.UserId + "\n" + account.Password)));
}
