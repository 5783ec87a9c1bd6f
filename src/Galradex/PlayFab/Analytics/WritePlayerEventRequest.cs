/*
 * Sends one named player event with a key-value body through the PlayFab client API and reports
 * success as a single empty result followed by completion. Init checks the argument type and
 * stores it, and SubscribeCore reads it back when subscribed, so Init must run first. PlayFab
 * errors go to ErrorHandler with the same observer.
 */
using Galradex.Networking;
using Galradex.Networking.Core;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System;
using System.Threading;
using Galradex.PlayFab.Core;

namespace Galradex.PlayFab.Analytics
{
	/// <summary>
	/// Writes a player event to PlayFab.
	/// </summary>
	public class WritePlayerEventRequest : RequestBase<SimpleRequestResult>
	{
		public class WritePlayerEventArg : IRequestInput
		{
			public Dictionary<string, object> Body { get; set; }

			public string EventName { get; set; }
		}

		private IRequestInput m_input;

		public WritePlayerEventRequest() : base(null)
		{
		}

		public override IRequestBase<SimpleRequestResult> Init(IRequestInput input)
		{
			// Any other IRequestInput type fails here with ArgumentException, so the cast in
			// SubscribeCore can rely on the stored input being a WritePlayerEventArg.
			Verify<ArgumentException>.IsTrue(input is WritePlayerEventArg, $"input should be of type {nameof(WritePlayerEventArg)} but was {input.GetType().Name}");

			m_input = input;
			return this;
		}

		protected override void SubscribeCore(IObserver<SimpleRequestResult> observer, CancellationToken cancelToken)
		{
			var arg = (WritePlayerEventArg) m_input;

			PlayFabClientAPI.WritePlayerEvent(new WriteClientPlayerEventRequest
			{
				Body = arg.Body,
				EventName = arg.EventName
			},
			result =>
			{
				observer.OnNext(new SimpleRequestResult());
				observer.OnCompleted();
			},
			error => ErrorHandler.Handle<SimpleRequestResult>(error, observer));
		}


	}
}
