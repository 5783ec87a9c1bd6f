using System;
using Galradex.Networking;
using Galradex.Networking.Core;
using Galradex.Rx;
using System.Threading;
using UnityEngine;

namespace Galradex.PlayFab.Requests
{
	/// <summary>
	/// Calls the appropriate CloudScript to generate a session id for transactions.
	/// </summary>
	public class GenerateSessionIdRequest : RequestBase<SimpleRequestResult>
	{
		[Serializable]
		public class GenerateSessionIdRequestResult : CloudScriptRequestResult
		{
			public string SessionId;
		}

		public GenerateSessionIdRequest() : base(null)
		{
		}

		public override IRequestBase<SimpleRequestResult> Init(IRequestInput input)
		{
			return this;
		}

		protected override void SubscribeCore(IObserver<SimpleRequestResult> observer, CancellationToken cancelToken)
		{
			IRequestBase<GenerateSessionIdRequestResult> request = new CloudScriptRequest<GenerateSessionIdRequestResult>("GenerateSessionId");
			// No UI block; fade and default error handling stay on.
			request = new RequestWrapper<GenerateSessionIdRequestResult>(request, false, true, true);
			request.Init(new CloudScriptRequestInput());
			// An error from the wrapped request is passed on to this observer.
			request.Subscribe(result =>
			{
				//HACK Set the SessionId here
				SessionData.SessionId = result.SessionId;
				Debug.Log($"SessionId set to: {SessionData.SessionId} ({result.SessionId})");
				observer.OnNext(new SimpleRequestResult());
				observer.OnCompleted();
			}, observer.OnError);
		}
	}
}
