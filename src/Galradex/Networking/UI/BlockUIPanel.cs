using UnityEngine;

namespace Galradex.Networking.UI
{
	/// <summary>
	/// Covers the UI while at least one Block is pending. It registers itself as the scene starts,
	/// so the object must be active in the scene; it hides itself until the first Block.
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
	public class BlockUIPanel : MonoBehaviour, IBlockUIProvider
	{
		[SerializeField]
		float m_fadeDuration = 0.25f;

		CanvasGroup m_canvasGroup;

		int m_blockCount;

		void Awake()
		{
			m_canvasGroup = GetComponent<CanvasGroup>();
			DependencyManager.Instance.RegisterType<IBlockUIProvider>(this);
			m_canvasGroup.alpha = 0;
			gameObject.SetActive(false);
		}

		public void Block(bool useFade)
		{
			m_blockCount++;
			gameObject.SetActive(true);
			if (!useFade)
			{
				m_canvasGroup.alpha = 1;
			}
		}

		public void Unblock(bool useFade)
		{
			m_blockCount--;
			if (m_blockCount == 0 && !useFade)
			{
				m_canvasGroup.alpha = 0;
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Fades the alpha in while blocked and out after the last Unblock; the panel deactivates
		/// once it has faded out.
		/// </summary>
		void Update()
		{
			float step = Time.unscaledDeltaTime / m_fadeDuration;
			m_canvasGroup.alpha = m_blockCount > 0 ? Mathf.Min(m_canvasGroup.alpha + step, 1) : Mathf.Max(m_canvasGroup.alpha - step, 0);
			if (m_canvasGroup.alpha == 0)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
