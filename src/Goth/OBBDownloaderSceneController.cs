/*
 * Gates the move to the Splash scene. Off Android it loads Splash straight away; on Android it
 * shows localised labels, subscribes to three PSDK events, and starts InitCoroutine, which waits
 * three seconds and then initialises PsdkService. Update then polls PsdkService each frame and
 * calls LoadNextScene once the splash is shown and either PSDK readiness or a restart resume has
 * been seen. LoadNextScene runs once, unsubscribes the events and starts BeginLoad, which loads
 * Splash asynchronously while the slider and text show its progress.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TabTale.Plugins.PSDK;

namespace Goth
{
    public class OBBDownloaderSceneController : MonoBehaviour
    {
        const string k_keyDefaultLanguage = "English";
        const float k_anglePerSecond = -450f;

        AsyncOperation operation;

        [SerializeField]
        private Slider m_slider;
        [SerializeField]
        private Text m_text;
        [SerializeField]
        private GameObject m_authoriseButton;
        [SerializeField]
        private Font m_generalFont;
        [SerializeField]
        private Font m_russianFont;

        enum State
        {
            NONE,
            PERMISSION,
            OBB
        }

        State m_state;

        bool m_registeredEvents;
        bool m_restartReceived;

        string m_currentLanaguage;

        static Dictionary<string, string> k_authButtonText = new Dictionary<string, string>()
        {
            { k_keyDefaultLanguage, "Allow Access" },
            { "French", "Autoriser l'accès" },
            { "German", "Zugriff erlauben" },
            { "Italian", "Consenti accesso" },
            { "Spanish", "Dar acceso" },
            { "Portuguese", "Permitir Acesso" },
            { "BrPortuguese", "Permitir acesso" },
            { "Russian", "Разрешить доступ" },
        };

        static Dictionary<string, string> k_noPermissionText = new Dictionary<string, string>()
        {
            { k_keyDefaultLanguage, "We need access to external storage to save your photos and to download more cool stuff" },
            { "French", "Il nous faut un accès à un stockage extérieur pour télécharger des trucs sympas" },
            { "German", "Wir brauchen Zugriff auf den externen Speicher, um weitere coole Sachen herunterladen zu können" },
            { "Italian", "Dobbiamo accedere alla memoria esterna per scaricare altre cose interessanti" },
            { "Spanish", "Necesitamos acceder al almacenamiento externo para descargar más cosas chulas" },
            { "Portuguese", "Precisamos de ter acesso a armazenamento externo para transferir mais itens giros" },
            { "BrPortuguese", "Precisamos de acesso a armazenamento externo para baixar mais coisas legais" },
            { "Russian", "Требуется доступ к внешнему хранилищу для загрузки разных классных штуковин." },
        };

        static Dictionary<string, string> k_downloadingText = new Dictionary<string, string>()
        {
            { k_keyDefaultLanguage, "Downloading additional items from Google Play Store" },
            { "French", "Télécharger plus d'éléments depuis Google Play Store" },
            { "German", "Weitere Artikel aus dem Google Play Store herunterladen" },
            { "Italian", "Download di più elementi dal Google Play Store" },
            { "Spanish", "Descargar más artículos de Google Play Store" },
            { "Portuguese", "Fazendo o download de mais itens da Google Play Store" },
            { "BrPortuguese", "O download de itens adicionais a partir do Google Play Store" },
            { "Russian", "Загружаем больше монстрических предметов из Google Play Маркета..." },
        };

        Text m_authText;

        void Start()
        {
            // Off Android no permission or PSDK work is done and the next scene loads immediately;
            // Update also returns early there.
            if (Application.platform != RuntimePlatform.Android)
            {
                LoadNextScene();
            }
            else
            {
                m_authText = m_authoriseButton.GetComponentInChildren<UnityEngine.UI.Text>();

                var lang = PreciseLocale.GetLanguage();
                var region = PreciseLocale.GetRegion();
                // The lookups below use this key. A key absent from a table falls back to that
                // table's English entry, so each label always gets text.
                m_currentLanaguage = LocalisationLanguages.BuildLanguageKey(lang, region);

                m_authText.font = m_generalFont;
                m_text.font = m_generalFont;

                string phrase;
                if (!k_authButtonText.TryGetValue(m_currentLanaguage, out phrase))
                    phrase = k_authButtonText[k_keyDefaultLanguage];

                m_authText.text = phrase;

                if (!k_downloadingText.TryGetValue(m_currentLanaguage, out phrase))
                    phrase = k_downloadingText[k_keyDefaultLanguage];

                m_text.text = phrase;

                RegisterEventHandlers();

                // The button starts hidden. InitCoroutine runs its first step synchronously here,
                // switching m_state to OBB before its three-second wait.
                m_authoriseButton.SetActive(false);
                StartCoroutine(InitCoroutine());
            }
        }

        IEnumerator BeginLoad(string sceneName)
        {
            operation = SceneManager.LoadSceneAsync(sceneName);

            // Mirrors load progress each frame, then once more after isDone so the final value is
            // shown.
            while (!operation.isDone)
            {
                UpdateProgressUI(operation.progress);
                yield return null;
            }

            UpdateProgressUI(operation.progress);
            operation = null;
        }

        void UpdateProgressUI(float progress)
        {
            m_slider.value = progress;
            // Progress becomes a truncated whole percent, for example 0.456 gives 45%; this
            // replaces the localised downloading message in m_text.
            m_text.text = (int)(progress * 100f) + "%";
        }

        private void Update()
        {
            // Polled every frame. Nothing happens until PsdkService reports SplashShown; then the
            // scene loads once PsdkReady is set or a restart resume has been received.
            // LoadNextScene's m_transitioning guard makes later frames no-ops.
            if (Application.platform != RuntimePlatform.Android || !CoreFramework.MonoSingleton<PsdkService>.Instance.SplashShown)
                return;

            if (!CoreFramework.MonoSingleton<PsdkService>.Instance.PsdkReady && !m_restartReceived)
                return;

            LoadNextScene();
        }

        public void OnAuthorisePressed()
        {
            // Acts only while m_state is NONE, so once the state has moved to PERMISSION or OBB,
            // further presses are ignored.
            if (m_state != State.NONE)
                return;

            m_state = State.PERMISSION;
            m_authoriseButton.SetActive(false);
        }

        IEnumerator InitCoroutine()
        {
            m_state = State.OBB;
            string phrase;
            if (!k_downloadingText.TryGetValue(m_currentLanaguage, out phrase))
                phrase = k_downloadingText[k_keyDefaultLanguage];

            m_text.text = phrase;

            // PsdkService.Initialise is called only after this fixed three-second delay. A false
            // result is logged, but Update still keeps polling for the readiness flags.
            yield return new WaitForSeconds(3.0f);
            
            if (!CoreFramework.MonoSingleton<PsdkService>.Instance.Initialise())
                Debug.LogError("Unable to initialise the PSDK");
        }

        void OnPsdkReady()
        {
            Debug.LogWarning("OBBDownloaderSceneController : OnPsdkReady");
        }

        void OnSplashRemoved()
        {
            Debug.LogWarning("OBBDownloaderSceneController : OnSplashRemoved");
        }

        void OnPsdkResume(AppLifeCycleResumeState resumeState)
        {
            Debug.LogWarningFormat("OBBDownloaderSceneController : OnPsdkResume - {0}", resumeState.ToString());

            // AppIsReady is reported on every resume state. Only ALCRS_RESTART_APP changes
            // behaviour, setting m_restartReceived so Update can proceed without PsdkReady.
            PSDKMgr.Instance.AppIsReady();
            switch (resumeState)
            {
                case AppLifeCycleResumeState.ALCRS_NONE:
                case AppLifeCycleResumeState.ALCRS_RESUME:
                case AppLifeCycleResumeState.ALCRS_NEW_SESSION:
                    break;
                case AppLifeCycleResumeState.ALCRS_RESTART_APP:
                    m_restartReceived = true;
                    break;
            }
        }

        /// <summary>
        /// Set by the first LoadNextScene call and never cleared, so the scene load starts at most
        /// once.
        /// </summary>
        bool m_transitioning;

        void LoadNextScene()
        {
            if (m_transitioning)
                return;

            // The three PSDK handlers are removed before loading, so they no longer reach this
            // object during or after the transition. On non-Android nothing was registered, and
            // the call returns at once.
            DeregisterEventHandlers();


            m_transitioning = true;
            StartCoroutine(BeginLoad("Splash"));
        }

        void RegisterEventHandlers()
        {
            // The m_registeredEvents flag keeps registration and removal paired, so repeated calls
            // never add or remove a handler twice.
            if (m_registeredEvents)
                return;

            m_registeredEvents = true;
            PsdkEventSystem.Instance.onSplashRemoved += OnSplashRemoved;
            PsdkEventSystem.Instance.onPsdkReady += OnPsdkReady;
            PsdkEventSystem.Instance.onResumeEvent += OnPsdkResume;
        }

        void DeregisterEventHandlers()
        {
            if (!m_registeredEvents)
                return;

            m_registeredEvents = false;

            PsdkEventSystem.Instance.onSplashRemoved -= OnSplashRemoved;
            PsdkEventSystem.Instance.onPsdkReady -= OnPsdkReady;
            PsdkEventSystem.Instance.onResumeEvent -= OnPsdkResume;
        }
    }
}
