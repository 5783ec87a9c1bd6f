/*
 * Fetches the title news through the PlayFab client API and hands the SDK result back inside a
 * GetTitleNewsResult, followed by completion. The request takes no input, and failures go to
 * ErrorHandler.
 */
using Galradex.Networking;
using Galradex.Networking.Core;
using PlayFab;
using System;
using System.Threading;
using PlayFabGetTitleNewsResult = PlayFab.ClientModels.GetTitleNewsResult;
using PlayFabGetTitleNewsRequest = PlayFab.ClientModels.GetTitleNewsRequest;
using Galradex.PlayFab.Core;

namespace Galradex.PlayFab.Requests
{
	/// <summary>
	/// Gets the title news.
	/// </summary>
	public class GetTitleNewsResult : SimpleRequestResult
	{
		/// <summary>
		/// The SDK's own response object, exactly as received from the news call.
		/// </summary>
		public PlayFabGetTitleNewsResult Result { get; set; }
	}

	public class GetTitleNewsRequest : RequestBase<GetTitleNewsResult>
	{
		public GetTitleNewsRequest() : base(null)
		{
		}

		/// <summary>
		/// Any input is ignored; each call sends an empty news request.
		/// </summary>
		public override IRequestBase<GetTitleNewsResult> Init(IRequestInput _)
		{
			return this;
		}

		protected override void SubscribeCore(IObserver<GetTitleNewsResult> observer, CancellationToken cancelToken)
		{
			var arg = new PlayFabGetTitleNewsRequest();

			PlayFabClientAPI.GetTitleNews(arg,
				result =>
				{
					observer.OnNext(new GetTitleNewsResult {Result = result});
					observer.OnCompleted();
				},
				error =>
				{
					ErrorHandler.Handle<GetTitleNewsResult>(error, observer);
				});
		}
	}
}
