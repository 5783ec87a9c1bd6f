/*
 * Fetches the server's UTC time through the PlayFab client API and pairs it with the local
 * realtime clock read when the reply arrives. Replies that take three seconds or more are reported
 * as a connection failure instead.
 */
using Galradex.Networking;
using Galradex.Networking.Core;
using System;
using Galradex.Networking.Error;
using PlayFab;
using UnityEngine;
using PlayFabGetTimeResult = PlayFab.ClientModels.GetTimeResult;
using PlayFabGetTimeRequest = PlayFab.ClientModels.GetTimeRequest;
using System.Threading;
using Galradex.PlayFab.Core;

namespace Galradex.PlayFab.Requests
{
	[Serializable]
	public class GetTimeRequestResult : SimpleRequestResult
	{
		public DateTimeOffset TimeUtc { get; set; }
		/// <summary>
		/// Use if local time is needed. Using DateTime will Mono -> .NET data marshaling, SLOW (don't do in update loops)
		/// </summary>
		public float TimeInGame { get; set; }
	}

	public class GetTimeRequest : RequestBase<GetTimeRequestResult>
	{
		public GetTimeRequest() : base(null)
		{
		}

		/// <summary>
		/// Takes no input; the argument is ignored and each call sends an empty time request.
		/// </summary>
		public override IRequestBase<GetTimeRequestResult> Init(IRequestInput _)
		{
			return this;
		}

		protected override void SubscribeCore(IObserver<GetTimeRequestResult> observer, CancellationToken cancelToken)
		{
			var arg = new PlayFabGetTimeRequest();

			var prevTime = UnityEngine.Time.realtimeSinceStartup;
			PlayFabClientAPI.GetTime(arg, 
				result =>
				{
					var serverTimeInGame = UnityEngine.Time.realtimeSinceStartup;
					// A slow round trip makes the time stale. Example: sent at 10.0, reply at 13.2
					// gives 3.2, which is at least 3 and so raises ConnectionException.
					if (serverTimeInGame - prevTime >= 3)
					{
						observer.OnError(new ConnectionException());
					}
					else
					{
						observer.OnNext(new GetTimeRequestResult {TimeUtc = result.Time, TimeInGame = serverTimeInGame});
						observer.OnCompleted();
					}
				}, 
				error =>
				{
					ErrorHandler.Handle<GetTimeRequestResult>(error, observer);
				});
		}
	}
}
