/*
 * Writes, replaces or removes user data keys in one PlayFab client call and reports success as a
 * single empty result followed by completion. Init checks and stores an UpdateUserDataArg, which
 * SubscribeCore reads back when subscribed; errors go to ErrorHandler.
 */
using Galradex.Networking;
using Galradex.Networking.Core;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System;
using System.Threading;
using Galradex.PlayFab.Core;

namespace Galradex.PlayFab.Requests
{
	/// <summary>
	/// Updates user data on the server.
	/// </summary>
	public class UpdateUserDataRequest : RequestBase<SimpleRequestResult>
	{
		public class UpdateUserDataArg : IRequestInput
		{
			public Dictionary<string, string> Data { get; set; }

			public UserDataPermission Permission { get; set; }
			/// <summary>
			/// Names of keys to delete, sent alongside Data in the same call.
			/// </summary>
			public List<string> KeysToRemove { get; set; }
		}

		private IRequestInput m_input;

		public UpdateUserDataRequest() : base(null)
		{
		}

		public override IRequestBase<SimpleRequestResult> Init(IRequestInput input)
		{
			Verify<ArgumentException>.IsTrue(input is UpdateUserDataArg, $"input should be of type {nameof(UpdateUserDataArg)} but was {input.GetType().Name}");

			m_input = input;
			return this;
		}
		
		protected override void SubscribeCore(IObserver<SimpleRequestResult> observer, CancellationToken cancelToken)
		{
			var arg = (UpdateUserDataArg) m_input;

			PlayFabClientAPI.UpdateUserData(new global::PlayFab.ClientModels.UpdateUserDataRequest()
		    {
			    // All three values pass to PlayFab as given, with no local checks on them.
			    Data = arg.Data, Permission = arg.Permission, KeysToRemove = arg.KeysToRemove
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
