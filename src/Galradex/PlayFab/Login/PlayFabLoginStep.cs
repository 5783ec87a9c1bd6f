/*
 * Logs a player into PlayFab with a custom ID from the step input, then fetches combined player
 * info and passes the merged result to a pluggable processor that must report to the observer.
 * Init has to run before subscribing, because it stores the input that SubscribeCore later reads.
 * The two API calls are chained: the login callback records the entity in the static
 * PlayFabLoginData and then requests the combined info. That callback attaches the payload to the
 * login result, records the first login date and calls the processor. Errors from either call go
 * to ErrorHandler.
 */
using System;
using System.Threading;
using Galradex.Login;
using Galradex.Networking.Core;
using Galradex.PlayFab.Core;
using PlayFab;
using PlayFab.ClientModels;

namespace Galradex.PlayFab.Login
{
  public interface IPlayFabLoginResultProcessor
  {
    /// <summary>
    /// loginResult is the login response with the combined info payload already attached.
    /// </summary>
    void Process(ILoginStepInput prevStepResult, object loginResult, IObserver<ILoginStepResult> observer);
  }

  public class PlayFabLoginStep : LoginStepBase
  {
    /// <summary>
    /// Sent as the request's CreateAccount flag and defaults to true.
    /// </summary>
    public bool CreateAccount { get; set; } = true;

    private readonly IPlayFabLoginResultProcessor m_processResultStrategy;
    private readonly GetPlayerCombinedInfoRequestParams m_getInfoParams;

    private ILoginStepInput m_input;

    public PlayFabLoginStep(IPlayFabLoginResultProcessor processResultStrategy, GetPlayerCombinedInfoRequestParams getInfoParams)
    {
      Verify<ArgumentNullException>.IsNotNull(processResultStrategy, nameof(processResultStrategy));
      Verify<ArgumentNullException>.IsNotNull(getInfoParams, nameof(getInfoParams));
      m_processResultStrategy = processResultStrategy;
      m_getInfoParams = getInfoParams;
    }

    public override IRequestBase<ILoginStepResult> Init(IRequestInput input)
    {
      Verify<ArgumentNullException>.IsNotNull(input, "input");

      // The cast throws if the input is not an ILoginStepInput, and a later Init call replaces the
      // stored input.
      m_input = (ILoginStepInput)input;
      return this;
    }

    protected override void SubscribeCore(IObserver<ILoginStepResult> observer, CancellationToken cancelToken)
    {
      // The input must also implement IIdentifiable<string>, and its Id is sent as the CustomId.
      var identity = (IIdentifiable<string>)m_input;
      PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest
      {
        TitleId = PlayFabSettings.TitleId,
        CustomId = identity.Id,
        CreateAccount = CreateAccount
      }, result =>
      {
        // A disposed subscription ends the step as cancelled at either answer.
        if (cancelToken.IsCancellationRequested) { observer.OnError(new OperationCanceledException(cancelToken)); return; }
        // This static state is set before the info request, so it stays set even if that request
        // fails or is cancelled.
        PlayFabLoginData.Entity = result.EntityToken.Entity;
        PlayFabClientAPI.GetPlayerCombinedInfo(new GetPlayerCombinedInfoRequest
        {
          InfoRequestParameters = m_getInfoParams
        }, combinedInfoResult =>
        {
          if (cancelToken.IsCancellationRequested) { observer.OnError(new OperationCanceledException(cancelToken)); return; }
          // The payload is copied onto the login result so the processor gets both responses in
          // one object.
          result.InfoResultPayload = combinedInfoResult.InfoResultPayload;

					// When AccountInfo is null, the default DateTimeOffset is stored instead.
					PlayFabLoginData.FirstLoginDate = result.InfoResultPayload.AccountInfo?.TitleInfo.FirstLogin ?? new DateTimeOffset();

          var obligatoryObserver = new ObligatoryObserver<ILoginStepResult>(observer);
          m_processResultStrategy.Process(m_input, result, obligatoryObserver);
          // Process must call OnNext or OnError on the wrapper before returning; calling it
          // later from an async callback still raises this error, because the flags are checked
          // right after Process returns.
          if (!obligatoryObserver.CalledOnNext && !obligatoryObserver.CalledOnError)
            observer.OnError(new InvalidOperationException($"{m_processResultStrategy.GetType().Name} did not call OnNext on the passed observer"));
        }, error => ErrorHandler.Handle(error, observer));
      }, error => ErrorHandler.Handle(error, observer));
    }


    /// <summary>
    /// Wraps an observer, passes every call through unchanged, and records whether OnNext or
    /// OnError was ever called.
    /// </summary>
    private class ObligatoryObserver<T> : IObserver<T>
    {
      private readonly IObserver<T> m_inner;

      public ObligatoryObserver(IObserver<T> inner)
      {
        m_inner = inner;
      }

      public void OnCompleted()
      {
        m_inner.OnCompleted();
      }

      public void OnError(Exception error)
      {
        CalledOnError = true;
        m_inner.OnError(error);
      }

      public void OnNext(T value)
      {
        CalledOnNext = true;
        m_inner.OnNext(value);
      }

      public bool CalledOnNext { get; private set; }

      public bool CalledOnError { get; private set; }
    }
  }
}
