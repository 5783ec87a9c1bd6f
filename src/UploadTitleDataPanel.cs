/*
 * Stores three admin keys (dev, stable, live) in a binary file under the data path, and uploads
 * every file of the TitleData folder as title data to the chosen title. Awake finds the child
 * panels, input fields and button group and sets the file path. Start reads the file and shows the
 * buttons panel when all three keys are non-empty; otherwise it deletes the file and shows the
 * keys panel. SaveKeys writes the typed keys in the order Start reads them. Each public upload
 * method starts a coroutine with the matching title id and key.
 */
using System.Collections;
using System.IO;
using PlayFab;
using PlayFab.AdminModels;
using TMPro;
using UnityEngine;

public class UploadTitleDataPanel : MonoBehaviour
{
    /// <summary>
    /// Holds the keys only between reading or writing; the file stores three length-prefixed
    /// strings from BinaryWriter, not a serialized object.
    /// </summary>
    [System.Serializable]
    public class KeysData 
    {
        public string KeyDev;
        public string KeyStable;
        public string KeyLive;
    }

    /// <summary>
    /// Set in Awake, which runs before Start, so Start and SaveKeys always find it ready.
    /// </summary>
    string m_keysPath;

    [SerializeField] string m_titleIdDev;
    [SerializeField] string m_titleIdStable;
    [SerializeField] string m_titleIdLive;

    GameObject m_panelKeys;
    GameObject m_panelButtons;

    TMP_InputField m_keyDevIF;
    TMP_InputField m_keyStableIF;
    TMP_InputField m_keyLiveIF;

    CanvasGroup m_buttons;

    /// <summary>
    /// Filled either from the file in Start or from the input fields in SaveKeys; the upload
    /// methods read them.
    /// </summary>
    string m_keyDev;
    string m_keyStable;
    string m_keyLive;

    private void Awake()
    {
        // These child names must exist, since Find returns null and the .gameObject access would
        // then throw.
        m_panelKeys = transform.Find("Panel_Keys").gameObject;
        m_panelButtons = transform.Find("Panel_Buttons").gameObject;

        m_keyDevIF = m_panelKeys.transform.Find("KeyDevIF").GetComponent<TMP_InputField>();
        m_keyStableIF = m_panelKeys.transform.Find("KeyStableIF").GetComponent<TMP_InputField>();
        m_keyLiveIF = m_panelKeys.transform.Find("KeyLiveIF").GetComponent<TMP_InputField>();

        m_buttons = m_panelButtons.transform.Find("Buttons").GetComponent<CanvasGroup>();

        m_keysPath = Application.dataPath + "/keys.dat";
    }

    private void Start()
    {
        if (File.Exists(m_keysPath))
        {
            try
            {
                using (FileStream fileStream = new FileStream(m_keysPath, FileMode.Open))
                {
                    BinaryReader reader = new BinaryReader(fileStream);
                    // The read order Dev, Stable, Live must match the write order in SaveKeys; a
                    // short or damaged file throws here and lands in the catch below.
                    KeysData keysData = new KeysData() { KeyDev = reader.ReadString(), KeyStable = reader.ReadString(), KeyLive = reader.ReadString() };

                    m_keyDev = keysData.KeyDev;
                    m_keyStable = keysData.KeyStable;
                    m_keyLive = keysData.KeyLive;
                }

                // An empty key is handled like an unreadable file: the throw sends it to the same
                // catch.
                if (string.IsNullOrEmpty(m_keyDev) || string.IsNullOrEmpty(m_keyStable) || string.IsNullOrEmpty(m_keyLive))
                {
                    throw new System.Exception();
                }
                else
                {
                    m_panelKeys.SetActive(false);
                    m_panelButtons.SetActive(true);
                }
            }
            catch
            {
                // Removing the file makes the next start ask for the keys again.
                File.Delete(m_keysPath);
                m_panelKeys.SetActive(true);
                m_panelButtons.SetActive(false);
            }
        }
        else
        {
            m_panelKeys.SetActive(true);
            m_panelButtons.SetActive(false);
        }
    }

    public void SaveKeys()
    {
        m_keyDev = m_keyDevIF.text;
        m_keyStable = m_keyStableIF.text;
        m_keyLive = m_keyLiveIF.text;

        // With any field empty, nothing is written and the panels stay as they are, though the key
        // fields already hold the typed text.
        if (string.IsNullOrEmpty(m_keyDev) || string.IsNullOrEmpty(m_keyStable) || string.IsNullOrEmpty(m_keyLive))
        {
            return;
        }

        KeysData data = new KeysData() { KeyDev = m_keyDev, KeyStable = m_keyStable, KeyLive = m_keyLive };
        // FileMode.Create replaces any earlier file.
        FileStream fileStream = new FileStream(m_keysPath, FileMode.Create);
        BinaryWriter writer = new BinaryWriter(fileStream);
        writer.Write(data.KeyDev);
        writer.Write(data.KeyStable);
        writer.Write(data.KeyLive);
        writer.Close();

        m_panelKeys.SetActive(false);
        m_panelButtons.SetActive(true);
    }

    public void UploadToDev()
    {
        StartCoroutine(UploadTitleData(m_titleIdDev, m_keyDev)); 
    }

    public void UploadToStable()
    {
        StartCoroutine(UploadTitleData(m_titleIdStable, m_keyStable));
    }

    public void UploadToLive()
    {
        StartCoroutine(UploadTitleData(m_titleIdLive, m_keyLive));
    }

    // Every file of the TitleData folder becomes one title data entry, its name without extension
    // the key and its text the value; each upload waits for PlayFab's answer before the next.
    IEnumerator UploadTitleData(string titleId, string titleKey)
    {
        // These are static settings, so this id and key hold for every later admin call.
        PlayFabSettings.TitleId = titleId;
        PlayFabSettings.DeveloperSecretKey = titleKey;

        foreach (string file in Directory.GetFiles(Application.dataPath + "/TitleData"))
        {
            // A file named "Shop.json" becomes the key "Shop".
            string key = Path.GetFileNameWithoutExtension(file);
            bool answered = false;

            PlayFabAdminAPI.SetTitleData(new SetTitleDataRequest() { Key = key, Value = File.ReadAllText(file) },
                result => { Debug.Log("Title data " + key + " uploaded to " + titleId); answered = true; },
                error => { Debug.LogError("Title data " + key + " not uploaded to " + titleId + ": " + error.GenerateErrorReport()); answered = true; });

            // Waits one frame at a time until either callback sets the flag, so a failed upload
            // does not stall the loop.
            while (!answered)
            {
                yield return null;
            }
        }
    }
}
