/*
 * Runs a named PlayFab CloudScript function and turns its JSON reply into a typed result or an
 * error, throttling calls of every function together. Init stamps the stored session id on the
 * input. The public SubscribeCore applies the rate limit using the shared timestamp list, then the
 * private overload serializes the input as the function parameter and sends it. Replies are
 * checked in order: script error, a result that cannot be deserialized, a nonzero error code, the
 * multi-session flag, and only then is the result delivered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Galradex.Networking;
using Galradex.Networking.Core;
using Galradex.Networking.Error;
using UniRx;
using Galradex.PlayFab.Core;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace Galradex.PlayFab.Requests
{
	/// <summary>
	/// Non-generic so its statics are shared by every CloudScriptRequest&lt;T&gt;; a static field
	/// in the generic class would exist separately for each T.
	/// </summary>
	internal class CloudScriptRequest
	{
		//HACK This is very specific to PlayFab
		public static readonly float[] MaxRequestRate = {10, 15.5f}; //max 10 times per 15 seconds
		/// <summary>
		/// Send times in realtimeSinceStartup seconds, oldest first. The limiter keeps at most
		/// nine, and a delayed call stores its future send time rather than the time it was
		/// requested.
		/// </summary>
		public static List<float> RequestTimes { get; private set; } = new List<float>();
	}

	/// <summary>
	/// Executes a Cloud Script and gets the result.
	/// </summary>
	public class CloudScriptRequest<T> : RequestBase<T> where T : CloudScriptRequestResult
	{
		private readonly string m_functionName;
		private CloudScriptRequestInput m_input;
		
		public CloudScriptRequest(string functionName) : this(functionName , null)
		{
		}

		public CloudScriptRequest(string functionName, IResultProcessor resultProcessorSpecific) : base(resultProcessorSpecific)
		{
			m_functionName = functionName;
		}

		public override IRequestBase<T> Init(IRequestInput input)
		{
			// A wrong input type fails this cast. The session id comes from SessionData, which
			// GenerateSessionIdRequest fills from its CloudScript result.
			var cloudScriptInput = (CloudScriptRequestInput)input;
			cloudScriptInput.SessionId = SessionData.SessionId;
			m_input = cloudScriptInput;
			return this;
		}

		protected override void SubscribeCore(IObserver<T> observer, CancellationToken cancelToken)
		{
			float delay = 0;
			UnityEngine.Events.UnityAction call = null;

			var currentTime = Time.realtimeSinceStartup;

			// With nine sends recorded, the oldest is dropped and the tenth call waits until 15.5
			// seconds after it. Example: oldest at 100, now 110, so elapsed is 10 and the call is
			// sent after 5.5 seconds, recorded as 115.5; had the oldest been at 90, an elapsed 20
			// would send at once and record 110.
			if (CloudScriptRequest.RequestTimes.Count == CloudScriptRequest.MaxRequestRate[0] - 1)
			{
				var lastElapsedTime = currentTime - CloudScriptRequest.RequestTimes[0];
				CloudScriptRequest.RequestTimes.RemoveAt(0);

				if (lastElapsedTime < CloudScriptRequest.MaxRequestRate[1])
				{
					delay = CloudScriptRequest.MaxRequestRate[1] - lastElapsedTime;
					call = () => SubscribeCore(observer);
					Observable.FromCoroutine<object>(WaitAndCall).Subscribe();
					CloudScriptRequest.RequestTimes.Add(currentTime + delay); 
					return;
				}
			}

			CloudScriptRequest.RequestTimes.Add(currentTime);
			SubscribeCore(observer);

			IEnumerator WaitAndCall(IObserver<object> _)
			{
				yield return new WaitForSeconds(delay);
				call.Invoke();
			}
		}

		private void SubscribeCore(IObserver<T> observer)
		{
			var req = new ExecuteCloudScriptRequest
			{
				FunctionName = m_functionName,
				FunctionParameter = CloudScriptRequestSettings.Serializer.Serialize(m_input),
				GeneratePlayStreamEvent = CloudScriptRequestSettings.GeneratePlayStreamEvent,
				RevisionSelection = CloudScriptRequestSettings.CloudScriptRevisionOption,
				SpecificRevision = CloudScriptRequestSettings.CloudScriptRevisionSpecific
			};

			if (CloudScriptRequestSettings.EnableDebugLogs)
				Debug.Log("Execute CloudScript " + m_functionName);

			PlayFabClientAPI.ExecuteCloudScript(req,
				res =>
				{
					if (res.Error != null)
					{
						Debug.LogError(CloudScriptRequestSettings.Serializer.Serialize(res.Error));
						var playFabError = ConvertError(res);
						observer.OnError(new Core.PlayFabException(playFabError));
					}
					else
					{
						if (CloudScriptRequestSettings.EnableDebugLogs)
						{
							Debug.Log("CloudScript " + m_functionName + " success.");
							LogLogs(res);
						}

						// A function that returns nothing gives JSON null, which is reported below as
						// a result that could not be deserialized.
						var funcResJson = res.FunctionResult?.ToString() ?? "null";
						var funcResult = CloudScriptRequestSettings.Serializer.Deserialize<T>(funcResJson);

						if (funcResult == null){
							observer.OnError(new Exception($"Could not deserialize result as: {typeof(T).Name}"));
							return;
						}
						
						if (CloudScriptRequestSettings.EnableDebugLogs)
							Debug.Log(m_functionName + " result:\n" + funcResJson);

						// A nonzero ErrorCode is checked before MultiSessionDetected, so a result
						// carrying both reports only the game-logic error.
						if (funcResult.ErrorCode != 0)
							observer.OnError(new GameLogicException(m_functionName, funcResult.ErrorCode, funcResult.ErrorMessage));
						else if (funcResult.MultiSessionDetected)
							observer.OnError(new GameLogicException(true, m_functionName));
						else
						{
							observer.OnNext(funcResult);
							observer.OnCompleted();
						}
					}
				},
				error => ErrorHandler.Handle(error, observer));
		}

		private PlayFabError ConvertError(ExecuteCloudScriptResult result) {
			var playFabErrorCode = PlayFabErrorCode.Success;
			// Error names not found in PlayFabErrorCode leave the code as Success; the script's
			// message and stack trace are still carried in the error.
			if (Enum.IsDefined(typeof(PlayFabErrorCode), result.Error.Error)){
				playFabErrorCode = (PlayFabErrorCode) Enum.Parse(typeof(PlayFabErrorCode), result.Error.Error);
			}

			var error = new PlayFabError{
				Error = playFabErrorCode,
				ErrorMessage = result.Error.Message,
				ErrorDetails = new Dictionary<string, List<string>>{
					{"Stack Trace", new List<string>{ result.Error.StackTrace }}
				}
			};

			// Each script log is grouped under its level. Example: Info a, Error b, Info c gives
			// Info [a, c] and Error [b] beside the Stack Trace entry.
			if (result.Logs != null){
				foreach (var log in result.Logs){
					if (!error.ErrorDetails.TryGetValue(log.Level, out var list)){
						list = new List<string>();
						error.ErrorDetails.Add(log.Level, list);
					}
					list.Add(log.Message);
				}
			}

			return error;
		}

		private void LogLogs(ExecuteCloudScriptResult res)
		{
			if (res.Logs != null && res.Logs.Count > 0)
			{
				var builder = new StringBuilder();
				var hasError = false;
				builder.AppendLine(res.FunctionName + " Cloud Script logs:");
				foreach (var log in res.Logs)
				{
					// Any log at level Error sends the whole combined message through LogError
					// instead of Log.
					hasError |= log.Level == "Error";
					builder.Append(log.Level);
					builder.Append(": ");
					builder.AppendLine(log.Message);
				}
				var message = builder.ToString();
				if (hasError)
					Debug.LogError(message);
				else
					Debug.Log(message);
			}
		}
	}

	public class CloudScriptRequestInput : IRequestInput
	{
		public string SessionId { get; internal set; }
	}

	[Serializable]
	public class CloudScriptRequestResult : SimpleRequestResult
	{
		public bool MultiSessionDetected;
	}

}
