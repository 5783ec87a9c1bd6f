/*
 * Logs the user in through the Lansavia SDK on Android and returns a LansaviaUserData built from
 * the user's profile. SubscribeCore first runs SDK initialisation as a coroutine and then requests
 * the profile. The answer arrives later in OnSuccess, which emits one result and completes, or
 * reports an error.
 */
namespace Galradex.Lansavia.Login
{
	using Galradex.Login;
	using global::Lansavia.Unity;
	using Galradex.Lansavia.Core;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.Threading;
	using Galradex.Rx;

    public class LansaviaAndroidLoginStep : LoginStepBase
	{
		// Property fields
		private IObserver<ILoginStepResult> m_observer;
		private CancellationToken m_cancelToken;

		public LansaviaAndroidLoginStep (){}

		protected override void SubscribeCore (IObserver<ILoginStepResult> observer, CancellationToken cancelToken)
		{
			// Kept in fields because OnSuccess runs later as a callback and can reach the observer
			// and token only through them.
			m_observer = observer;
			m_cancelToken = cancelToken;

			IEnumerator InitializeSdk (IObserver<object> obs) {

				SdkPlugin.Initialize();

				obs.OnCompleted();
				yield break;
			}

			// Requests only the four fields that OnSuccess copies into LansaviaUserData.
			var queryParams = new PeopleQueryParameterBuilder
			{
				fields = new List<string>
				{
					Person.Fields.Id,
					Person.Fields.Nickname,
					Person.Fields.LanguagesSpoken,
					Person.Fields.Grade
				}
			};

			// The profile request is chained after the InitializeSdk coroutine rather than sent
			// alongside it.
			ObservableFactory.FromCoroutine<object>(InitializeSdk)
				.Subscribe(() =>
				{
					try
					{
						RestApiHelper.GetMyProfile(
							CoroutineHost.Instance,
							OnSuccess, queryParams);
					}
					catch (Exception e)
					{
						// Only errors thrown while starting the request land here; the server's
						// answer is handled in OnSuccess.
						m_observer.OnError(e);
					}
				});
		}

		private void OnSuccess (RawResult rawResult)
		{
			// A disposed subscription ends the step as cancelled, before the answer is read.
			if (m_cancelToken.IsCancellationRequested)
			{
				m_observer.OnError(new OperationCanceledException(m_cancelToken));
				return;
			}

			// Any status outside 200–299 ends the step with an error. Status 0 becomes a
			// ConnectionException, and other codes carry the body as UTF-8 text, e.g. a 404 gives
			// a message containing "Status Code: 404".
			if (rawResult.statusCode < 200 || rawResult.statusCode > 299)
			{
				if (rawResult.statusCode == 0)
				{
					m_observer.OnError(new Galradex.Networking.Error.ConnectionException());
					return;
				}

				var error = Encoding.UTF8.GetString(rawResult.body);
				m_observer.OnError(
					new Exception($"Lansavia API Error\nStatus Code: {rawResult.statusCode}\nMessage: {error}"));
				return;
			}

			var result = RestApi.HandleRequestCallback<Person>(rawResult);
			var person = result.GetFirstEntry();

			// The grade arrives as a numeric string that is cast to UserGrade, e.g. "3" gives
			// (UserGrade)3.
			var userGrade = (UserGrade)int.Parse(person.grade);

			var userData = new LansaviaUserData
			{
				Grade = userGrade,
				Id = person.id,
				LangCode = person.languagesSpoken,
				Nickname = person.nickname
			};
			
			// Stored globally because the payment request sends it as userId and uses it to look
			// the payment up.
			CoreData.UserId = person.id;

			m_observer.OnNext(userData);
			m_observer.OnCompleted();
		}
	}
}
