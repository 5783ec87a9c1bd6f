using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PlatformLogin.UI
{
    public class PlatformLoginView : MonoBehaviour, IPlatformLoginView
    {
        [SerializeField] private TMP_InputField loginField;
        [SerializeField] private TMP_InputField passwordField;
        [SerializeField] private Toggle         autologinToggle;
        [SerializeField] private Button         loginButton;
        [SerializeField] private TMP_Text       messageText;

        private string passwordMock;

        public event UnityAction<IPlatformLoginView> LoginClicked;

        public string Login => loginField.text;
        public string Password => passwordField.text;

        public bool AutologinIsOn => autologinToggle.isOn;

        private void Awake()
        {
            loginButton.onClick.AddListener(() => LoginClicked?.Invoke(this));
        }

        public void Init(string passwordMock)
        {
            this.passwordMock = passwordMock;
        }

        public void FillAutologin(string login)
        {
            loginField.text = login;
            passwordField.text = passwordMock;
            autologinToggle.isOn = true;
        }

        public void SetMessage(string message)
        {
            messageText.text = message;
        }

        public void SetLoginButtonEnabled(bool value)
        {
            loginButton.interactable = value;
        }
    }
}
