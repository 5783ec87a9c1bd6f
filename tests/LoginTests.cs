/*
 * Runs logins through the provider resolved after the app bootstrap, with the Lansavia user,
 * profile answers and PlayFab accounts set up through LansaviaPlatform and PlayFabTitle. Start
 * resets that state and the scene. Login subscribes with a Run that records every notification,
 * then advances frames until the login completes, fails or runs out of frames. The checks cover
 * the stored ids and session data, error reporting and retry, cancellation by disposing, and
 * argument checks on the compound provider. Start and Login are internal so that purchase tests
 * can sign in the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Galradex.Lansavia.Core;
using Galradex.Lansavia.Login;
using Galradex.Login;
using Galradex.PlayFab.Core;
using Galradex.PlayFab.Login;
using Galradex.Rx;
using Lansavia.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

namespace Galradex.Tests
{
    public class LoginTests
    {
        /// <summary>What one login sends its subscriber.</summary>
        internal class Run
        {
            public readonly List<ILoginStepResult> Results = new List<ILoginStepResult>();
            public Exception Error;
            public bool Completed;
            public IDisposable Subscription;
        }

        /// <summary>A fresh session and PlayFab title, with the user signed in to Lansavia.</summary>
        internal static ILoginProvider Start(string userId)
        {
            PlayFabTitle.Current = new PlayFabTitle();
            LansaviaPlatform.User = new Person { id = userId, nickname = "Rin", languagesSpoken = "ja", grade = "2" };
            // CoreData.UserId is static and is filled in by the login, so it is cleared here;
            // tests read a non-null value as proof that the Lansavia step finished.
            CoreData.UserId = null;
            TestScene.Load(() => Scene.AddAppBootstrap());
            return DependencyManager.Instance.Resolve<ILoginProvider>();
        }

        internal static Run Login(ILoginProvider provider, int maxFrames = 10)
        {
            var run = new Run();
            // Login is called with no input. OnNext, OnError and OnCompleted land in the Run, and
            // the subscription is kept so that a test can dispose it mid-login.
            run.Subscription = provider.Login(null).Subscribe(run.Results.Add, e => run.Error = e, () => run.Completed = true);
            // With maxFrames set to 0, the run comes back before the login has set
            // CoreData.UserId, which the cancellation test relies on.
            TestScene.RunUntil(() => run.Completed || run.Error != null, maxFrames);
            return run;
        }

        [Fact]
        public void LoginSignsInToPlayFabUnderTheLansaviaId()
        {
            var provider = Start("u-100");
            var first = Login(provider);

            // Only the last step's result is published, once, before completion.
            var result = Assert.IsType<PlayFabLoginStepResult>(Assert.Single(first.Results)).LoginResult;
            Assert.True(first.Completed);
            // The Lansavia step stores the user id, and the PlayFab account is keyed by that id.
            // The account's id, ticket, entity and creation date appear both in the result and in
            // the static PlayFabLoginData.
            Assert.Equal("u-100", CoreData.UserId);
            var account = PlayFabTitle.Current.Accounts["u-100"];
            Assert.Equal((account.PlayFabId, account.SessionTicket), (result.PlayFabId, result.SessionTicket));
            Assert.Equal((result.PlayFabId, result.SessionTicket), (PlayFabLoginData.PlayFabId, PlayFabLoginData.SessionTicket));
            Assert.Equal(account.EntityId, PlayFabLoginData.Entity.Id);
            Assert.Equal(new DateTimeOffset(account.Created), PlayFabLoginData.FirstLoginDate);

            // A second login with the same id finds the existing account: it is not newly created,
            // it has the same PlayFab id, and there is still a single account.
            var second = Login(provider);
            var again = ((PlayFabLoginStepResult)Assert.Single(second.Results)).LoginResult;
            Assert.False(again.NewlyCreated);
            Assert.Equal(result.PlayFabId, again.PlayFabId);
            Assert.Single(PlayFabTitle.Current.Accounts);
        }

        [Fact]
        public void LansaviaErrorStopsTheChainAndNoAnswerIsRetried()
        {
            var provider = Start("u-100");
            LansaviaPlatform.NextProfileAnswer = new RawResult { statusCode = 403, body = Encoding.UTF8.GetBytes("Account suspended") };
            var failed = Login(provider);
            // A failing status becomes an error whose message carries the status code and the body
            // as text; no result is sent.
            Assert.Equal("Lansavia API Error\nStatus Code: 403\nMessage: Account suspended", failed.Error.Message);
            // The error ends the chain: the PlayFab step never runs.
            TestScene.RunUntil(() => false, 10);
            Assert.Empty(failed.Results);
            Assert.Empty(PlayFabTitle.Current.Accounts);

            // Status 0 is a ConnectionException: the retry controller runs the step again after 1 s.
            provider = Start("u-100");
            LansaviaPlatform.NextProfileAnswer = new RawResult { statusCode = 0 };
            var started = Time.realtimeSinceStartup;
            // The 120 frames leave room for the one-second wait before the retry, which the
            // elapsed real time confirms.
            var retried = Login(provider, 120);
            Assert.True(retried.Completed);
            Assert.Null(retried.Error);
            Assert.True(Time.realtimeSinceStartup - started >= 1f);
            Assert.True(PlayFabTitle.Current.Accounts.ContainsKey("u-100"));
        }

        [Fact]
        public void PlayFabStepFailsOnAnUnknownIdOrARefusedResult()
        {
            // Start is used here only to reset state for u-404. The provider is built by hand with
            // account creation turned off, so the unknown id fails.
            Start("u-404");
            var provider = new CompoundLoginProvider(new LansaviaAndroidLoginStep(),
                new PlayFabLoginStep(new PlayFabLoginResultProcessor(), new GetPlayerCombinedInfoRequestParams()) { CreateAccount = false });

            var run = Login(provider);

            // The PlayFab failure arrives as a PlayFabException naming AccountNotFound, and no
            // account is made.
            Assert.Contains("AccountNotFound", Assert.IsType<PlayFabException>(run.Error).Message);
            Assert.Empty(PlayFabTitle.Current.Accounts);

            // A result processor's own error is the only error the step sends.
            var refused = new Refusal();
            // Init is given the Lansavia user data directly, so only the PlayFab step runs, and it
            // reports to Refusal.
            new PlayFabLoginStep(refused, new GetPlayerCombinedInfoRequestParams()).Init(new LansaviaUserData { Id = "u-404" }).Subscribe(refused);
            TestScene.RunUntil(() => false, 10);
            Assert.Equal("refused", Assert.Single(refused.Errors).Message);
        }

        /// <summary>Refuses every login result, and records what the step sends on.</summary>
        class Refusal : IPlayFabLoginResultProcessor, IObserver<ILoginStepResult>
        {
            public readonly List<Exception> Errors = new List<Exception>();
            /// <summary>
            /// Sends its own error instead of a result. The test expects the step to pass this
            /// error on unchanged and only once.
            /// </summary>
            public void Process(ILoginStepInput prevStepResult, object loginResult, IObserver<ILoginStepResult> observer) => observer.OnError(new Exception("refused"));
            public void OnNext(ILoginStepResult value) { }
            public void OnError(Exception error) => Errors.Add(error);
            public void OnCompleted() { }
        }

        [Fact]
        public void DisposingCancelsTheRunningStep()
        {
            var provider = Start("u-100");
            // Disposing before any frame runs stops the login before the Lansavia step stores the
            // user id.
            Login(provider, 0).Subscription.Dispose();
            TestScene.RunUntil(() => false, 10);
            Assert.Null(CoreData.UserId);

            var run = Login(provider, 0);
            // Waits until the Lansavia step has stored the id, so the dispose lands during the
            // PlayFab step; after that, nothing is sent at all.
            TestScene.RunUntil(() => CoreData.UserId != null);
            run.Subscription.Dispose();
            TestScene.RunUntil(() => false, 10);
            Assert.Empty(run.Results);
            Assert.False(run.Completed);
            Assert.Null(run.Error);

            // A cancelled step is free again: the next login runs through.
            Assert.True(Login(provider).Completed);
        }

        [Fact]
        public void StepArraysMustHoldSteps()
        {
            TestScene.Load(() => Scene.AddAppBootstrap());
            // A null array throws ArgumentNullException, while an empty array or a null element
            // throws ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new CompoundLoginProvider(null));
            Assert.Throws<ArgumentException>(() => new CompoundLoginProvider());
            Assert.Throws<ArgumentException>(() => new CompoundLoginProvider(new LansaviaAndroidLoginStep(), null));
        }
    }
}
