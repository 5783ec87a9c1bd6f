using System;
using Galradex.Login;
using Galradex.Networking.Core;
using Galradex.PlayFab.Core;
using PlayFab.ClientModels;

namespace Galradex.PlayFab.Login
{
  /// <summary>
  /// The login's result as a login step's result.
  /// </summary>
  public class PlayFabLoginStepResult : SimpleRequestResult, ILoginStepResult
  {
    public LoginResult LoginResult { get; set; }
  }

  /// <summary>
  /// Keeps the PlayFab session in PlayFabLoginData and passes the login's result on as the step's
  /// result.
  /// </summary>
  public class PlayFabLoginResultProcessor : IPlayFabLoginResultProcessor
  {
    public void Process(ILoginStepInput prevStepResult, object loginResult, IObserver<ILoginStepResult> observer)
    {
      var result = (LoginResult)loginResult;
      PlayFabLoginData.PlayFabId = result.PlayFabId;
      PlayFabLoginData.SessionTicket = result.SessionTicket;
      observer.OnNext(new PlayFabLoginStepResult { LoginResult = result });
      observer.OnCompleted();
    }
  }
}
