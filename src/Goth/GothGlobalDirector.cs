/*
 * Bootstraps the game's global director in two phases driven by its state machine. When the
 * add-services state starts it registers every service, metadata loader and factory in one pass;
 * each update then polls the provider until all services report ready, and only then fires the
 * Ready action. When the initialised state starts it loads the "GenericUI" audio bank, sets up
 * dialog audio, initialises the PSDK and loads save data, using the audio and save-data references
 * kept during registration. Disposal unloads that same bank before handing over to the base class.
 */
using System;

using CoreFramework;

using UnityEngine;


namespace Goth
{
    public sealed class GothGlobalDirector : GlobalDirector
    {
        #region private data

        /// <summary>
        /// Kept from registration so OnStartInitialisedState can call LoadData without a lookup.
        /// </summary>
        private SaveDataService m_saveDataService;

        /// <summary>
        /// Kept from registration; the bank is loaded through it in OnStartInitialisedState and
        /// released in OnDirectorDispose, whose null check relies on this being cleared after
        /// unloading.
        /// </summary>
        private GothAudioService m_audioService;

        #endregion

        #region protected GlobalDirector

        /// <summary>
        /// Registration only; readiness is polled in UpdateAddServicesState, so services are not
        /// assumed usable until the Ready action fires. Where a Type is passed, the game class is
        /// registered against that framework type; OnStartInitialisedState relies on this when it
        /// fetches DialogService and casts it to GothDialogService.
        /// </summary>
        protected override void OnStartAddServicesState()
        {
            m_serviceProvider.RegisterService<InputService>();
            m_serviceProvider.RegisterService<BackButtonService>();
            m_serviceProvider.RegisterService<GothSceneService>(typeof(SceneService));
            m_audioService = m_serviceProvider.RegisterService<GothAudioService>(typeof(AudioService));
            m_serviceProvider.RegisterService<TaskSchedulerService>();
            m_serviceProvider.RegisterService<ClearDataService>();
            m_saveDataService = m_serviceProvider.RegisterService<SaveDataService>();
            m_serviceProvider.RegisterService<GothSettingsService>();
            m_serviceProvider.RegisterService<GothBankService>(typeof(BankService));
            m_serviceProvider.RegisterService<GothEnergyService>(typeof(EnergyService));
            m_serviceProvider.RegisterService<FirstEncounterService>();
            m_serviceProvider.RegisterService<NotificationService>();
            m_serviceProvider.RegisterService<GothPooledObjectsService>(typeof(PooledObjectsService));
            m_serviceProvider.RegisterService<GothTimeService>(typeof(TimeService));
            m_serviceProvider.RegisterService<ProgressionService>();
            m_serviceProvider.RegisterService<GothDialogService>(typeof(DialogService));
            m_serviceProvider.RegisterService<RewardsService>(typeof(RewardsService));
            m_serviceProvider.RegisterService<GothLocalisationService>(typeof(LocalisationService));
            m_serviceProvider.RegisterService<TaggedResourceService>();
            m_serviceProvider.RegisterService<GothLanguageService>(typeof(LanguageService));
            m_serviceProvider.RegisterService<CommandProcessingService<TutorialCommandProcessor>>();
            m_serviceProvider.RegisterService<TutorialService>();
            m_serviceProvider.RegisterService<ObjectHighlightService>();

            // Goth Mutant specific services
            m_serviceProvider.RegisterService<HotelDataService>();
            m_serviceProvider.RegisterService<LootBoxService>();
            m_serviceProvider.RegisterService<GothDataService>();
            m_serviceProvider.RegisterService<IapHandlerService>();
            m_serviceProvider.RegisterService<SpecialOfferService>();

            m_serviceProvider.RegisterService<AdsService>();
            m_serviceProvider.RegisterService<AnalyticsService>();
            m_serviceProvider.RegisterService<CrashReportService>();
            m_serviceProvider.RegisterService<IAPService>();
            m_serviceProvider.RegisterService<LocationService>();
            m_serviceProvider.RegisterService<RateService>();

            // Each SetDefaultLoader call pairs a metadata type with its loader class, so a new
            // data type needs its own pairing added here.
            var metadataService = m_serviceProvider.RegisterService<MetadataService>();
            metadataService.SetDefaultLoader(typeof(PlayerCharacterData), typeof(CharacterDataLoader));
            metadataService.SetDefaultLoader(typeof(EnemyData), typeof(EnemyDataLoader));
            metadataService.SetDefaultLoader(typeof(WeaponData), typeof(WeaponDataLoader));
            metadataService.SetDefaultLoader(typeof(CollectibleData), typeof(CollectibleDataLoader));
            metadataService.SetDefaultLoader(typeof(LevelData), typeof(LevelDataLoader));
            metadataService.SetDefaultLoader(typeof(ObstacleData), typeof(ObstacleDataLoader));
            metadataService.SetDefaultLoader(typeof(MysteryBoxData), typeof(MysteryBoxDataLoader));
            metadataService.SetDefaultLoader(typeof(ObjectPoolPageData), typeof(ObjectPoolPageDataLoader));
            metadataService.SetDefaultLoader(typeof(BoostData), typeof(BoostDataLoader));
            metadataService.SetDefaultLoader(typeof(LootBoxData), typeof(LootBoxDataLoader));
            metadataService.SetDefaultLoader(typeof(TutorialData), typeof(TutorialDataLoader));
            metadataService.SetDefaultLoader(typeof(DialogSequenceData), typeof(DialogSequenceDataLoader));

            metadataService.SetDefaultLoader(typeof(IAPData), typeof(IAPDataLoader));


            metadataService.SetDefaultLoader(typeof(AudioBankMetaData), typeof(AudioBankMetaDataLoader));

            // register factories
            m_factoryProvider.RegisterFactory<TransitionFactory>();
            m_factoryProvider.RegisterFactory<DialogFactory>();
            m_factoryProvider.RegisterFactory<StoreFactory>();

            // The frame-rate cap is applied once during start-up, from a shared constant.
            Application.targetFrameRate = GothConstants.k_targetFrameRate;
        }

        /// <summary>
        /// Called repeatedly while in the add-services state; it does nothing until
        /// AllServicesReady is true, so a service that never reports ready keeps the director in
        /// this state.
        /// </summary>
        protected override void UpdateAddServicesState()
        {
            if (m_serviceProvider.AllServicesReady())
            {
                m_fsm.ExecuteAction(DirectorFSM.Action.Ready);
            }
        }

        /// <summary>
        /// Runs only after the Ready transition, so the services registered earlier are available
        /// here.
        /// </summary>
        protected override void OnStartInitialisedState()
        {
            m_audioService.LoadAudioBank("GenericUI");
            // The cast gives null if DialogService is not backed by GothDialogService, and the
            // next line would then throw; the registration in OnStartAddServicesState keeps this
            // pairing.
            var dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            dialogService.InitialiseAudio();

            // A failed PSDK initialisation is only logged; start-up continues and save data is
            // still loaded.
            if (!PsdkService.Instance.Initialise())
            {
                Debug.LogError("GothGlobalDirector : Unable to initialise the PSDK");
            }
            m_saveDataService.LoadData();
        }

        /// <summary>
        /// Unloads the bank loaded in OnStartInitialisedState and clears the reference so a
        /// repeated disposal skips the unload, then lets the base class finish.
        /// </summary>
        protected override void OnDirectorDispose()
        {
            if (m_audioService != null)
            {
                m_audioService.UnloadAudioBank("GenericUI");
                m_audioService = null;
            }

            base.OnDirectorDispose();
        }
        #endregion
    }
}
