namespace Galradex.Lansavia.Payment
{
    using UnityEngine;

    /// <summary>
    /// Loaded at runtime from Resources under "Lansavia/AndroidPaymentSettings", so the asset must
    /// sit at that path inside a Resources folder.
    /// </summary>
    [CreateAssetMenu(fileName = "AndroidPaymentSettings", menuName = "Lansavia/Android Payment Settings")]
    public class AndroidPaymentSettings : ScriptableObject
    {
        [SerializeField]
        private string m_callbackUrl;
        [SerializeField]
        private string m_finishPageUrl;

        public string CallbackUrl { get { return m_callbackUrl; } set { m_callbackUrl = value; } }
        public string FinishPageUrl { get { return m_finishPageUrl; } set { m_finishPageUrl = value; } }
    }
}
