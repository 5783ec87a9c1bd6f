/*
 * Sends one custom event to PlayStream through the PlayFab Events API and reports success as one
 * empty result followed by completion. Init checks and stores a WriteTelemetryEventArg. On
 * subscribe, its body is serialized to JSON with the shared serializer and sent under a fixed
 * namespace for the entity read from PlayFabLoginData. PlayFab errors are passed to ErrorHandler.
 */
using Galradex.Networking;
using Galradex.Networking.Core;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.EventsModels;
using System.Collections.Generic;
using System;
using System.Threading;
using Galradex.PlayFab.Core;
using Galradex.PlayFab.Requests;

namespace Galradex.PlayFab.Analytics
{
	/// <summary>
	/// Writes a telemetry event to PlayStream using the Events API.
	/// </summary>
	public class WriteTelemetryEventRequest : RequestBase<SimpleRequestResult>
	{
		public class WriteTelemetryEventArg : IRequestInput
		{
			public Dictionary<string, object> Body { get; set; }

			public string EventName { get; set; }
		}

		private IRequestInput m_input;

		public WriteTelemetryEventRequest() : base(null)
		{
		}

		public override IRequestBase<SimpleRequestResult> Init(IRequestInput input)
		{
			Verify<ArgumentException>.IsTrue(input is WriteTelemetryEventArg, $"input should be of type {nameof(WriteTelemetryEventArg)} but was {input.GetType().Name}");

			m_input = input;
			return this;
		}

		protected override void SubscribeCore(IObserver<SimpleRequestResult> observer, CancellationToken cancelToken)
		{
			var arg = (WriteTelemetryEventArg) m_input;

			var clientEventRequest = new WriteClientPlayerEventRequest()
			{
				Body = arg.Body,
				EventName = arg.EventName
			};

			// The body travels as a JSON string, so this depends on
			// CloudScriptRequestSettings.Serializer having been set before the request is
			// subscribed.
			string payload = CloudScriptRequestSettings.Serializer.Serialize(arg.Body);
			// The global prefix makes PlayFab resolve to the SDK's root namespace rather than to
			// Galradex.PlayFab, which encloses this code.
			var entityKey = new global::PlayFab.EventsModels.EntityKey()
			{
				Type = PlayFabLoginData.Entity.Type,
				Id = PlayFabLoginData.Entity.Id
			};

			var request = new WriteEventsRequest()
			{
				Events = new List<EventContents>() {
					new EventContents() {
						Entity = entityKey,
						EventNamespace = "custom.analytics",
						Name = arg.EventName,
						PayloadJSON = payload
					}
				}
			};

			PlayFabEventsAPI.WriteTelemetryEvents(request,
				_ =>
				{
					observer.OnNext(new SimpleRequestResult());
					observer.OnCompleted();
				},
				error => ErrorHandler.Handle<SimpleRequestResult>(error, observer));
		}
	}
}
