namespace Goth
{
    using CoreFramework;
    using UnityEngine;
    using UnityEngine.Assertions;
    
    /// <summary>
    /// Local Director for testing the Win Ceremony
    /// </summary>
    public sealed class WinCeremonyTestLocalDirector : LocalDirector
    {
        [SerializeField]
        private SuccessUIView m_view;

        // Backing Data
        private ObjectivesService m_objectivesService;
        private BankAccount m_account;
        private LevelTimeService m_levelTimeService;
        
        protected override void OnRegisteringLocalServices()
        {
            // Services required for the Endless Gameplay Loop
            m_levelTimeService = m_serviceProvider.RegisterService<LevelTimeService>();
            m_objectivesService = m_serviceProvider.RegisterService<ObjectivesService>();
        }

       
        protected override void StartInitialisedState()
        { 
            // load the level sound bank
            var audioService = GlobalDirector.Service<AudioService>();
            audioService.LoadAudioBank("Level");

            // create 3 objectives
            m_objectivesService.AddObjectiveEndLevel();
            m_objectivesService.AddObjectiveTime(120);
            m_objectivesService.AddObjectiveCollect(10);
            
            // give 10 shrunken heads
            // give 1 wolfpup
            m_account = GlobalDirector.Service<BankService>().GetAccount("LevelAccount");    
            m_account.Deposit("ShrunkenHead", 10);
            m_account.Deposit("WolfPup", 1);
            
            // give a random score
            m_account.Deposit("Score", Random.Range(10, 10000));
            
            // add a random level time
            m_levelTimeService.DebugAddTime(Random.Range(1.0f, 110.0f));
           
            // Launch Win Ceremony
            
            var controller = new SuccessUIController(this, m_view, null);
            
            // The level number is 0, and the focus is the screen centre, passed as a fixed
            // normalised point.
            controller.TriggerSuccessCeremony(this, 0, () => new Vector2(0.5f, 0.5f));
            
            // cleanup
            m_account.ResetData();
        }
    }
}
