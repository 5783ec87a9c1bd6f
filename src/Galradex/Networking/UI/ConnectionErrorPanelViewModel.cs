/*
 * Shows an error panel when the retry controller reports a lost connection or the multi-session
 * controller reports a second session, and hides it when the connection is restored. Serialized
 * flags choose which controllers Start resolves from DependencyManager and subscribes to.
 * OnDestroy unsubscribes under the same flags. Retry-availability events drive a bindable flag
 * that the UI reads through PropertyChanged.
 */
using System.ComponentModel;

using UnityWeld.Binding;

using UnityEngine;

using Galradex.Networking.Retry;

namespace Galradex.Networking.UI
{
	[Binding]
	public class ConnectionErrorPanelViewModel : MonoBehaviour, INotifyPropertyChanged
	{
		[SerializeField]
		bool m_subscribeConnectionLost;

		[SerializeField]
		bool m_subscribeMultiSessionDetected;

		bool m_retryButtonEnabled;

		IRetryController m_retryController;

		IMultiSessionController m_multiSessionCtrl;
		
		void Start()
		{
			if (m_subscribeConnectionLost)
			{
				m_retryController = DependencyManager.Instance.Resolve<IRetryController>();

				m_retryController.ConnectionLost += Show;
				m_retryController.ConnectionRestored += Hide;
				m_retryController.ForceRetryBecameAvailable += EnableRetryButton;
				m_retryController.ForceRetryBecameUnavailable += DisableRetryButton;
			}

			if (m_subscribeMultiSessionDetected)
			{
				m_multiSessionCtrl = DependencyManager.Instance.Resolve<IMultiSessionController>();

				m_multiSessionCtrl.MultiSessionDetected += Show;
			}

			// Runs after subscribing, so the panel starts hidden and the events can show it later.
			Hide();
		}
		
		/// <summary>
		/// Checks the same flags as Start, so each handler removed is one that was added.
		/// </summary>
		void OnDestroy()
		{
			if (m_subscribeConnectionLost)
			{
				m_retryController.ConnectionLost -= Show;
				m_retryController.ConnectionRestored -= Hide;
				m_retryController.ForceRetryBecameAvailable -= EnableRetryButton;
				m_retryController.ForceRetryBecameUnavailable -= DisableRetryButton;
			}
			
			if (m_subscribeMultiSessionDetected)
			{
				m_multiSessionCtrl.MultiSessionDetected -= Show;
			}
		}
		
		/// <summary>
		/// Sets both active state and CanvasGroup alpha, so a CanvasGroup must be on this object.
		/// </summary>
		void Show()
		{
			gameObject.SetActive(true);
			GetComponent<CanvasGroup>().alpha = 1;
		}

		void Hide()
		{
			gameObject.SetActive(false);
			GetComponent<CanvasGroup>().alpha = 0;
		}

		void EnableRetryButton()
		{
			RetryButtonEnabled = true;
		}

		void DisableRetryButton()
		{
			RetryButtonEnabled = false;
		}

		[Binding]
		public bool RetryButtonEnabled
		{
			get { return m_retryButtonEnabled; }
			
			// Raises PropertyChanged on every set, even when the value is unchanged.
			set
			{
				m_retryButtonEnabled = value;
				OnPropertyChanged("RetryButtonEnabled");
			}
		}

		[Binding]
		public void OnClick_Retry()
		{
			m_retryController.ForceRetry();
		}

		[Binding]
		public void OnClick_Quit()
		{
			Application.Quit();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// With no bound listener the event is null and nothing is raised.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

			}
		}
	}
}
