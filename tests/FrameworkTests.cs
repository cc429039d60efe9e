/*
 * Boots the game through GameHost and checks what the framework's services do: the director, state
 * machines, save data, first encounters, metadata, notifications, commands, tasks, audio, bank,
 * transactions, pools and tagged resources. Thirteen of the fourteen tests start with
 * GameHost.Boot, which gives each test a fresh save folder and records logged warnings and errors.
 * They then advance time with host.Frames or host.RunUntil and read services through
 * GameHost.Service. Many tests end by asserting that host.m_errors is empty, so any error logged
 * during the scenario fails them; tests that expect an error list it exactly. The transaction test
 * boots its own director subclass so that the inventory and transaction services exist.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using CoreFramework;
using CoreFramework.Json;
using UnityEngine;
using Xunit;

namespace Goth.Tests
{
    /// <summary>
    /// The framework's jobs, each run on GothGlobalDirector as the game boots it.
    /// </summary>
    public sealed class FrameworkTests
    {
        #region Director, state machines, save data
        /// <summary>
        /// Checks three things: boot leaves the director ready with its services initialised,
        /// application pause reaches the audio and save services, and a duplicate director removes
        /// itself without replacing the running services.
        /// </summary>
        [Fact]
        public void DirectorBootsItsServicesAndForwardsPause()
        {
            // Boot runs frames until GlobalDirector.IsGlobalDirectorReady holds, up to 900 frames,
            // and throws if it never does. It then runs 10 more frames, so every assertion below
            // sees a finished boot.
            GameHost host = GameHost.Boot();

            Assert.True(GlobalDirector.IsGlobalDirectorReady());
            // IAPService reports ready only once the store factory has preloaded; its
            // StartInitialisedState then initialised the store it made.
            Assert.True(GlobalDirector.Factory<StoreFactory>().PreLoadedData);
            // A preloaded, initialised store is not an open one; IsStoreOpen turns true only after
            // ShowStore, as the store test below shows.
            Assert.False(GameHost.Service<IAPService>().IsStoreOpen());
            // OnStartInitialisedState loaded the GenericUI bank and the save data (bank defaults).
            Assert.NotNull(GameHost.Service<AudioService>().Play2DSound("ButtonSelect_Positive"));
            // The save folder is new and empty, so 100 is the bank's default Grind. The
            // transaction test builds on the same start: 100 plus a reward of 10 gives 110.
            Assert.Equal(100, GameHost.Service<BankService>().GetBalance("Grind"));

            // Pause reaches the services: the audio service raises its event, save data is written
            // at once, a save still queued for the save thread among it.
            bool audioPaused = false;
            ((GothAudioService)GameHost.Service<AudioService>()).OnAudioPaused += () => audioPaused = true;
            // The service is kept in a local so the same instance can be used again after the
            // pause and resume below.
            SaveDataService saves = GameHost.Service<SaveDataService>();
            // Nothing between this call and the file check waits for the save thread, so the check
            // relies on the pause writing queued saves.
            saves.Save("Queued.json", new Dictionary<string, object> { { "Name", "Mavis" } }, false);
            // The assertions that follow run no frames, so the pause handling has to be complete
            // when this call returns.
            Engine.SendApplicationPause(true);
            Assert.True(audioPaused);
            Assert.True(File.Exists(Path.Combine(host.m_saveFolder, "FirstEncounters.json")));
            Assert.True(File.Exists(Path.Combine(host.m_saveFolder, "Queued.json")));

            // A second global director (the first scene loaded again) removes itself.
            BankService bank = GameHost.Service<BankService>();
            // Boot names the director's GameObject after the director type, so this duplicate
            // carries the same name a reloaded first scene would give it.
            GameObject second = new GameObject("GothGlobalDirector");
            second.AddComponent<GothGlobalDirector>();
            // One frame is enough for the duplicate to destroy itself. Unity's overloaded == makes
            // a destroyed object compare equal to null, which the next assertion relies on.
            host.Frames(1);
            Assert.True(second == null);
            // Same, not Equal: the first director's service instances must still be the ones
            // handed out, so the duplicate's arrival replaced nothing.
            Assert.Same(bank, GameHost.Service<BankService>());
            // Removing the duplicate must not log an error either.
            Assert.Empty(host.m_errors);

            // Resumed, a queued save goes out on the save thread again.
            Engine.SendApplicationPause(false);
            // The service kept from before the pause must hand writes back to its save thread once
            // resumed.
            saves.Save("AfterResume.json", new Dictionary<string, object> { { "Name", "Mavis" } }, false);
            // SpinUntil polls for up to 5000 ms without running any frames, so the file has to
            // come from the save thread and not from frame updates.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(host.m_saveFolder, "AfterResume.json")), 5000));
        }

        /// <summary>
        /// Drives the store's state machine through ShowStore, billing frames and the back key,
        /// counting the open and close events StoreUIController raises.
        /// </summary>
        [Fact]
        public void StoreStateMachineMovesOnActionsAndRunsItsBindings()
        {
            GameHost host = GameHost.Boot();
            IAPService iapService = GameHost.Service<IAPService>();
            int opened = 0;
            int closed = 0;
            // The handlers are kept as named delegates so the same instances can be removed in
            // finally. The events are static, so a handler left attached would count opens and
            // closes from later tests.
            System.Action onOpened = () => opened++;
            System.Action onClosed = () => closed++;
            StoreUIController.OnStoreOpened += onOpened;
            StoreUIController.OnStoreClosed += onClosed;
            // The try/finally removes the handlers even when an assertion throws.
            try
            {
                // Hidden -> Loading: the start binding shows the view.
                iapService.ShowStore(IAPType.Premium);
                // ShowStore opens the store at once, before any frame runs, and raises the opened
                // event exactly once.
                Assert.True(iapService.IsStoreOpen());
                Assert.Equal(1, opened);

                // Billing answers: Loading -> Refreshing -> Revealed, the one state back closes.
                host.Frames(5);
                // Revealed -> Hidden: the Hidden binding hides the view.
                host.PressBack();
                // One more frame runs after PressBack has released Escape, before the store is
                // checked as closed.
                host.Frames(1);
                Assert.False(iapService.IsStoreOpen());
                Assert.Equal(1, closed);
                // The last entry in playLog shows that the negative button sound was the latest
                // clip played.
                Assert.Equal("ButtonSelect_Negative", AudioSource.playLog.Last().name);
            }
            finally
            {
                // The very delegates added above must be removed; new lambdas here would remove
                // nothing.
                StoreUIController.OnStoreOpened -= onOpened;
                StoreUIController.OnStoreClosed -= onClosed;
            }
        }

        /// <summary>
        /// Uses FSM&lt;DirectorFSM&gt; without booting the game. It checks three rules: there is no
        /// state before Start, actions move the machine only where DirectorFSM defines a
        /// transition, and bindings run start, update, exit in that order.
        /// </summary>
        [Fact]
        public void StateMachineRunsExitBeforeStartAndIgnoresActionsWithNoTransition()
        {
            List<string> calls = new List<string>();
            FSM<DirectorFSM> fsm = new FSM<DirectorFSM>();
            fsm.AddStateBinding(DirectorFSM.State.AddServices, () => calls.Add("start add"), () => calls.Add("update add"), () => calls.Add("exit add"));
            // CustomInitialisation is given null for its update callback; the machine accepts a
            // binding without one.
            fsm.AddStateBinding(DirectorFSM.State.CustomInitialisation, () => calls.Add("start custom"), null, () => calls.Add("exit custom"));

            // Before Start an action changes nothing: the state stays k_undefinedState and no
            // callback is recorded.
            fsm.ExecuteAction(DirectorFSM.Action.Ready);
            Assert.Equal(FSMDescriptor.k_undefinedState, fsm.GetCurrentState());

            fsm.Start(DirectorFSM.State.AddServices);
            // One update while in AddServices adds the single "update add" entry.
            fsm.UpdateFSM();
            fsm.ExecuteAction(DirectorFSM.Action.StartCustomInitialisation);
            // The repeat has no transition out of CustomInitialisation and is ignored. That is why
            // the expected list holds only one "exit add" and one "start custom".
            fsm.ExecuteAction(DirectorFSM.Action.StartCustomInitialisation);
            // WasInState is true for the state just left.
            Assert.True(fsm.WasInState(DirectorFSM.State.AddServices));
            Assert.Equal("CustomInitialisation", fsm.GetCurrentStateName());

            // Ready leads from CustomInitialisation to Initialised. Initialised has no binding, so
            // "exit custom" is the last call recorded.
            fsm.ExecuteAction(DirectorFSM.Action.Ready);
            Assert.True(fsm.IsInState(DirectorFSM.State.Initialised));
            // Stop leaves no current state, so IsInState is false for Initialised afterwards.
            fsm.Stop();
            Assert.False(fsm.IsInState(DirectorFSM.State.Initialised));
            // The expected order traces the run. "start add" comes from Start and "update add"
            // from UpdateFSM. "exit add" comes before "start custom" on the first transition, and
            // "exit custom" comes on Ready.
            Assert.Equal(new[] { "start add", "update add", "exit add", "start custom", "exit custom" }, calls);
        }

        /// <summary>
        /// Writes one dictionary twice, through SaveDataService and through SaveJob, reads both
        /// files back and checks every value's type and content.
        /// </summary>
        [Fact]
        public void SavableIsSavedAndLoadedBackPlainAndEncrypted()
        {
            GameHost host = GameHost.Boot();

            // Plain through the save service, encrypted as a SaveJob writes it.
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "Name", "Mavis" }, { "Level", 12 }, { "Ratio", 0.25f }, { "Stars", new List<object> { 1, 3 } }
            };
            // The file is read on the next lines with no wait or frames, so this call must have
            // written it before it returns.
            GameHost.Service<SaveDataService>().Save("Plain.json", data, true);
            // ExecuteSave runs the job directly on the test's own thread.
            new SaveJob("Secret.json", data, true).ExecuteSave();
            // The plain file holds the name as a quoted JSON string; the encrypted file must not
            // hold it anywhere in its text.
            Assert.Contains("\"Mavis\"", File.ReadAllText(Path.Combine(host.m_saveFolder, "Plain.json")));
            Assert.DoesNotContain("Mavis", File.ReadAllText(Path.Combine(host.m_saveFolder, "Secret.json")));
            // ParseJsonFile takes only a file name and finds both files in the save folder the
            // writes used. Its flag is false for the plain file and true for the encrypted one,
            // matching how each was written.
            foreach (Dictionary<string, object> read in new[] { JsonWrapper.ParseJsonFile("Plain.json", false), JsonWrapper.ParseJsonFile("Secret.json", true) })
            {
                Assert.Equal("Mavis", read.GetValue("Name").AsString());
                Assert.Equal(12, read.GetValue("Level").AsInt());
                // 0.25 is exact in binary floating point, so Equal needs no tolerance for the
                // round trip.
                Assert.Equal(0.25f, read.GetValue("Ratio").AsFloat());
                // Stars was saved as a List<object> of ints; AsList<int> gives it back as a
                // List<int>.
                Assert.Equal(new List<int> { 1, 3 }, read.GetValue("Stars").AsList<int>());
            }
            Assert.Empty(host.m_errors);
        }

        /// <summary>
        /// Checks that a first encounter is remembered and that repeated SetEncountered calls are
        /// counted.
        /// </summary>
        [Fact]
        public void FirstEncountersAreRememberedAndCounted()
        {
            GameHost host = GameHost.Boot();
            FirstEncounterService encounters = GameHost.Service<FirstEncounterService>();
            Assert.False(encounters.IsEncountered("KeyLootBox"));

            // Only KeyLootBox is set with the extra true argument; TutorialHotel1 uses the
            // one-argument form twice.
            encounters.SetEncountered("KeyLootBox", true);
            encounters.SetEncountered("TutorialHotel1");
            encounters.SetEncountered("TutorialHotel1");
            Assert.True(encounters.IsEncountered("KeyLootBox"));
            // Two calls give a count of 2, so each call adds one instead of just marking the key.
            Assert.Equal(2, encounters.GetNumberOfTimesEcountered("TutorialHotel1"));
            // A key never set stays unencountered.
            Assert.False(encounters.IsEncountered("PremiumLootBox"));
            Assert.Empty(host.m_errors);
        }
        #endregion

        #region Metadata, notifications, commands, tasks
        /// <summary>
        /// Checks MetadataService's loaders: characters read at init, one resource file per item,
        /// and tutorials read on demand through their registry.
        /// </summary>
        [Fact]
        public void MetadataLoadersReadItemsFromResources()
        {
            GameHost host = GameHost.Boot();
            MetadataService metadata = GameHost.Service<MetadataService>();

            // Read all at init: one item per file, the file name as the id (any case).
            MetadataLoader<PlayerCharacterData> characters = metadata.GetLoader<PlayerCharacterData>();
            // GetLoader returns the same loader instance for a type each time.
            Assert.Same(characters, metadata.GetLoader<PlayerCharacterData>());
            // The ids are sorted before comparing, so the check does not depend on GetAllItems'
            // order.
            Assert.Equal(new[] { "Hank", "Mavis", "Pedro", "Wendy" }, characters.GetAllItems().Select(c => c.m_id).OrderBy(id => id));
            // Lookup ignores case: "hank" and "Hank" give the very same item.
            Assert.Same(characters.GetItem("Hank"), characters.GetItem("hank"));

            // On demand, listed by the registry.
            TutorialDataLoader tutorials = (TutorialDataLoader)metadata.GetLoader<TutorialData>();
            List<TutorialData> all = tutorials.GetAllItems();
            // The registry lists 20 tutorials, and TutorialBonus comes first, so the order of the
            // list is kept.
            Assert.Equal(20, all.Count);
            Assert.Equal("TutorialBonus", all[0].m_id);
            Assert.Equal("Dialog", tutorials.GetItem("TutorialJump").m_commands[0].m_type);
            // An unknown id gives null, and the empty error list below shows that no error is
            // logged for it.
            Assert.Null(tutorials.GetItem("TutorialNowhere"));
            Assert.Empty(host.m_errors);
        }

        /// <summary>
        /// Checks that observers can remove themselves or add others in the middle of a post
        /// without disturbing that post.
        /// </summary>
        [Fact]
        public void NotificationsReachSubscribersUntilRemoved()
        {
            GameHost host = GameHost.Boot();
            NotificationService notifications = GameHost.Service<NotificationService>();
            const int k_id = 4242;
            List<string> heard = new List<string>();
            // once starts as null so the lambda can refer to itself when it removes itself.
            NotificationService.NotificationDelegate once = null;
            once = n =>
            {
                // Removes itself mid-post, as the tutorial's handlers do.
                notifications.RemoveObserver(once);
                heard.Add("once");
            };
            // n.m_data is the dictionary passed to PostNotification, so always records the level
            // of each post.
            NotificationService.NotificationDelegate always = n => heard.Add("always " + n.m_data["Level"]);
            notifications.AddObserver(k_id, once);
            notifications.AddObserver(k_id, always);

            // First post: once runs and removes itself, and always hears 3.
            notifications.PostNotification(k_id, this, new Dictionary<string, object> { { "Level", 3 } });
            // Second post: only always is left, and it hears 4.
            notifications.PostNotification(k_id, this, new Dictionary<string, object> { { "Level", 4 } });
            notifications.RemoveObserver(k_id, always);
            // Third post, with Level 5: no observer is left, so nothing is recorded.
            notifications.PostNotification(k_id, this, new Dictionary<string, object> { { "Level", 5 } });
            // An observer added mid-post, as the tutorial's ready handlers do, hears the next post.
            notifications.AddObserver(k_id, n => notifications.AddObserver(k_id, m => heard.Add("added")));
            // First bare post: the adder runs and adds one listener, and heard is unchanged.
            notifications.PostNotification(k_id);
            // Second bare post: the listener added before records "added" once; the one added now
            // never gets a post.
            notifications.PostNotification(k_id);

            Assert.Equal(new[] { "once", "always 3", "always 4", "added" }, heard);
            Assert.Empty(host.m_errors);
        }

        /// <summary>
        /// Queues three tutorial commands parsed from JSON and checks that each waits for the one
        /// before it to finish.
        /// </summary>
        [Fact]
        public void TutorialCommandsRunInOrderAndWaitForTheirCompletion()
        {
            GameHost host = GameHost.Boot();
            NotificationService notifications = GameHost.Service<NotificationService>();
            List<string> posted = new List<string>();
            notifications.AddObserver(GothNotifications.k_pauseLevel, n => posted.Add("pause"));
            notifications.AddObserver(GothNotifications.k_unpauseLevel, n => posted.Add("unpause"));

            var commands = GameHost.Service<CommandProcessingService<TutorialCommandProcessor>>();
            // Wait's Delay is 1.0 seconds, about 30 frames at GameHost's default frame time of
            // 1/30 s.
            commands.QueueCommands(JsonWrapper.Parse(
                "[{\"Type\":\"Pause\"},{\"Type\":\"Wait\",\"Parameters\":{\"Delay\":1.0}},{\"Type\":\"Unpause\"}]").AsListOfSerializables<Command>());

            // After one frame, Pause has posted and Wait is in progress.
            host.Frames(1);
            Assert.Equal(new[] { "pause" }, posted);
            Assert.True(commands.IsCommandBeingProcessed());
            // 21 frames are about 0.7 s in all, short of the delay, so Unpause has not run.
            host.Frames(20);
            Assert.Equal(new[] { "pause" }, posted);
            // 36 frames make 1.2 s, past the delay, so Unpause posts and nothing is left being
            // processed.
            host.Frames(15);
            Assert.Equal(new[] { "pause", "unpause" }, posted);
            Assert.False(commands.IsCommandBeingProcessed());
            Assert.Empty(host.m_errors);
        }

        /// <summary>
        /// Checks that main-thread tasks wait for the next frame and run in the order they were
        /// scheduled, including one handed over from a background task.
        /// </summary>
        [Fact]
        public void ScheduledTasksRunOnTheMainThreadOnTheNextFrame()
        {
            GameHost host = GameHost.Boot();
            TaskSchedulerService scheduler = GameHost.Service<TaskSchedulerService>();
            List<string> ran = new List<string>();
            bool onMainThread = false;
            // The event lets the test wait for the background task itself, since background work
            // does not depend on frames.
            ManualResetEventSlim backgroundDone = new ManualResetEventSlim();

            // Main-thread tasks are queued, not run at once: ran stays empty until a frame runs.
            scheduler.ScheduleMainThreadTask(() => ran.Add("first"));
            scheduler.ScheduleBackgroundTask(() =>
            {
                // Work done off the main thread hands its result back to it.
                scheduler.ScheduleMainThreadTask(() =>
                {
                    onMainThread = scheduler.IsMainThread();
                    ran.Add("from background");
                });
                backgroundDone.Set();
            });
            // Wait returns false after 5000 ms, which fails the test instead of hanging it.
            Assert.True(backgroundDone.Wait(5000));
            // This task is queued after the one from the background task, which is why "second"
            // comes last in the expected list.
            scheduler.ScheduleMainThreadTask(() => ran.Add("second"));
            Assert.Empty(ran);

            // One frame runs all three queued tasks in the order they were scheduled.
            host.Frames(1);
            Assert.Equal(new[] { "first", "from background", "second" }, ran);
            // IsMainThread, read inside the handed-over task, shows that it ran on the frame
            // thread.
            Assert.True(onMainThread);
        }
        #endregion

        #region Audio, bank, transactions, pools, tagged resources
        /// <summary>
        /// Checks a bank's sound against channel mutes and the volume math, and checks that
        /// unloading the bank stops and forgets its sounds.
        /// </summary>
        [Fact]
        public void AudioBankIsLoadedAndItsSoundPlaysOnAChannelThatMutes()
        {
            GameHost host = GameHost.Boot();
            AudioService audio = GameHost.Service<AudioService>();

            // Music toggled off in the settings dialog (channel 2) before the map's music starts.
            audio.LoadAudioBank("LevelSelect");
            // The channel is muted before the sound starts, so the sound must start silent and not
            // merely be silenced later.
            audio.MuteChannel((int)AudioChannels.Music);
            AudioAdapter music = audio.Play2DSound("SagaMapMusic");
            host.Frames(2);
            Assert.True(music.IsPlaying());
            // Single fails if more than one playing source has this clip, so the sound plays
            // exactly once.
            AudioSource source = Object.FindObjectsOfType<AudioSource>().Single(s => s.isPlaying && s.clip.name == "SagaMapMusic");
            Assert.True(source.loop);
            // The sound is playing at volume 0: muting sets the volume instead of stopping the
            // sound.
            Assert.Equal(0f, source.volume);

            // The sfx toggle (channels 29) leaves music alone; music on plays at bank x channel volume.
            audio.UnmuteChannel(29);
            Assert.Equal(0f, source.volume);
            audio.UnmuteChannel((int)AudioChannels.Music);
            // 0.8 times 0.6 gives 0.48, compared to three decimal places.
            Assert.Equal(0.8f * 0.6f, source.volume, 3);
            audio.MuteChannel((int)AudioChannels.Music);
            Assert.Equal(0f, source.volume);

            // Unloading the bank stops its sounds and forgets them.
            audio.UnloadAudioBank("LevelSelect");
            // Unloading stops the source at once, with no frame run.
            Assert.False(source.isPlaying);
            Assert.Null(audio.Play2DSound("SagaMapMusic"));
            // The failed lookup logs exactly this error, and it is the only error of the whole
            // test.
            Assert.Equal(new[] { "No audio clips with id in bank: SagaMapMusic" }, host.m_errors);
        }

        /// <summary>
        /// Checks that balance changes are reported to listeners and that balances are clamped at
        /// zero and at their maximum.
        /// </summary>
        [Fact]
        public void DepositsAndWithdrawalsStayWithinLimits()
        {
            GameHost host = GameHost.Boot();
            BankService bank = GameHost.Service<BankService>();
            BankAccount account = bank.GetAccount(BankService.k_defaultAccountID);
            List<string> changes = new List<string>();
            // The listener receives the previous and current values and records them as
            // previous>current.
            account.AddCurrencyListener("Premium", (id, currency, values) => changes.Add(values.m_previous + ">" + values.m_current));

            // Premium starts at 25, so 15 takes it to 40.
            bank.Deposit("Premium", 15);
            bank.Withdraw("Premium", 30);
            // Withdrawing 50 from 10 does not go negative: the balance stops at 0 and the change
            // is reported as 10>0.
            bank.Withdraw("Premium", 50);
            // The Energy balance ends at its maximum of 5. The listener watches only Premium, so
            // Energy changes are not recorded.
            bank.Deposit("Energy", 10);
            Assert.Equal(new[] { "25>40", "40>10", "10>0" }, changes);
            Assert.Equal(5, account.GetMaximumBalance("Energy"));
            Assert.Equal(5, bank.GetBalance("Energy"));
            Assert.Empty(host.m_errors);
        }

        /// <summary>
        /// Build moves Locked to Building and Finish moves Building to Built; the descriptor
        /// defines no other transitions.
        /// </summary>
        private sealed class RoomFSM : FSMDescriptor
        {
            public enum State { Locked, Building, Built }
            public enum Action { Build, Finish }

            public RoomFSM()
            {
                AddTransitionInfo(Action.Build, State.Locked, State.Building);
                AddTransitionInfo(Action.Finish, State.Building, State.Built);
            }
        }

        /// <summary>
        /// Checks that the room's transaction moves only when the timer is done and the cost is
        /// covered, that it charges costs and pays rewards, and that paying can skip a timer.
        /// </summary>
        [Fact]
        public void StatefulTransactionMovesOnlyWhenAffordableAndReadyAndChargesTheBank()
        {
            GameHost host = GameHost.Boot<TransactionGlobalDirector>();
            BankService bank = GameHost.Service<BankService>();
            // Transitions are keyed by target state. Locked to Building costs 30 Premium, rewards
            // 10 Grind and needs 60 s. Building to Built needs 3600 s or a 5 Premium bypass.
            StatesDescriptionData states = JsonWrapper.Parse(@"{
                ""Locked"": { ""EntranceState"": true, ""Transitions"": { ""Building"": {
                    ""Costs"": { ""Currencies"": { ""Premium"": 30 } },
                    ""Rewards"": { ""Currencies"": { ""Grind"": 10 } },
                    ""Requisites"": [ { ""Type"": ""Time"", ""Data"": { ""Duration"": 60 } } ] } } },
                ""Building"": { ""Transitions"": { ""Built"": {
                    ""BypassCosts"": { ""Currencies"": { ""Premium"": 5 } },
                    ""Requisites"": [ { ""Type"": ""Time"", ""Data"": { ""Duration"": 3600 } } ] } } },
                ""Built"": {} }").AsSerializable<StatesDescriptionData>();
            FSMTransaction<RoomFSM> room = new FSMTransaction<RoomFSM>(states);

            // Before Start there is no current state, so no transition is possible.
            Assert.False(room.CanTransitionTo("Building"));
            // Locked, the state marked EntranceState in the JSON, can be entered before Start.
            Assert.True(room.TryTransitionTo("Locked"));
            room.Start(RoomFSM.State.Locked);

            // The timer is not done and 25 premium do not cover 30.
            Assert.False(room.TryTransitionTo("Building"));
            // 62 frames of 1 s each pass the 60 s timer.
            host.Frames(62, 1f);
            Assert.True(room.AreRequisitesCompleteForState("Building"));
            // The timer is complete, but 25 Premium still do not cover 30, so the move is refused
            // and nothing is charged.
            Assert.False(room.TryTransitionTo("Building"));
            Assert.Equal(25, bank.GetBalance("Premium"));

            bank.Deposit("Premium", 10);
            Assert.True(room.TryTransitionTo("Building"));
            room.ExecuteAction(RoomFSM.Action.Build);
            // After the deposit Premium is 35. 35 minus the cost of 30 leaves 5, and 100 Grind
            // plus the reward of 10 gives 110.
            Assert.Equal(5, bank.GetBalance("Premium"));
            Assert.Equal(110, bank.GetBalance("Grind"));

            // Waiting an hour is bypassed by paying.
            Assert.False(room.CanTransitionTo("Built"));
            Assert.True(room.TryBypassTo("Built"));
            room.ExecuteAction(RoomFSM.Action.Finish);
            // The 5 Premium bypass cost takes the remaining 5 to 0.
            Assert.Equal(0, bank.GetBalance("Premium"));
            Assert.Equal("Built", room.GetCurrentStateName());
            Assert.Empty(host.m_errors);
        }

        /// <summary>
        /// Checks that a page pool hands out distinct items at the given positions and takes them
        /// back when their effects end.
        /// </summary>
        [Fact]
        public void ObjectPoolHandsOutItemsAndTakesThemBack()
        {
            GameHost host = GameHost.Boot();
            PooledObjectsService pools = GameHost.Service<PooledObjectsService>();
            // The level's pooled effects, as the game builds them from their page and prefabs.
            pools.CreatePagePool<ParticlePooledItem>("LevelParticles");

            List<PooledItem> items = new List<PooledItem>();
            for (int i = 0; i < 3; i++)
            {
                // x follows i, so the third item is placed at (2, 2, 0).
                items.Add(pools.SpawnObject("LevelParticles", "DeathCloud", new Vector3(i, 2f, 0f)));
            }
            // Three distinct GameObjects: no item is handed out twice while all are out.
            Assert.Equal(3, items.Select(item => item.m_gameObject).Distinct().Count());
            Assert.All(items, item => Assert.True(item.m_gameObject.activeSelf));
            Assert.Equal(new Vector3(2f, 2f, 0f), items[2].m_transform.position);
            // Asking for more items than the pool held logs an expansion warning, not an error.
            Assert.Contains(host.m_warnings, w => w.Contains("is expanding"));

            // Each effect goes back to the pool when its particles are done.
            Assert.True(host.RunUntil(() => items.All(item => !item.m_gameObject.activeSelf && item.OwnerPool == null), 90));
            PooledItem again = pools.SpawnObject("LevelParticles", "DeathCloud", Vector3.zero);
            // A spawn after all items are back reuses one of the three instead of making a new
            // object.
            Assert.Contains(again, items);
            // An unknown type returns null and logs the single error checked next.
            Assert.Null(pools.SpawnObject("LevelParticles", "Nothing", Vector3.zero));
            Assert.Equal(new[] { "No pooled object exist of type Nothing" }, host.m_errors);
        }

        /// <summary>
        /// Checks that localised text loads for the current language and that a language with no
        /// asset falls back to English, with a warning.
        /// </summary>
        [Fact]
        public void TaggedTextIsLoadedForTheLanguageAndFallsBackToTheDefault()
        {
            GameHost host = GameHost.Boot();
            TaggedResourceService tagged = GameHost.Service<TaggedResourceService>();

            // With no language given, the English asset is loaded; its name carries the language
            // after a dot.
            Assert.Equal("Master.English", tagged.LoadLocalisedTextAsset("Text/Master").name);
            Assert.Equal("What year were you born?", GameHost.Service<LocalisationService>().GetLocalisedText("Game", "AgeGateTitle"));
            // This check comes before the fallback cases, which add logs of their own.
            Assert.Empty(host.m_errors);

            TextAsset fallback = tagged.LoadLocalisedTextAsset("Text/Master", "French");
            // French has no asset, so the English one is loaded instead.
            Assert.Equal("Master.English", fallback.name);
            // The fallback is logged as a warning naming the language, not as an error.
            Assert.Contains(host.m_warnings, w => w.Contains("'French'"));

            Assert.Null(tagged.LoadLocalisedTextAsset("Text/Missing", "French"));
            // The missing path is the only error; the French fallback added none.
            Assert.Single(host.m_errors);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// A caller of the framework's own first-scene director with what a stateful transaction
        /// needs: the game never registers InventoryService and TransactionService.
        /// </summary>
        private sealed class TransactionGlobalDirector : GlobalDirector
        {
            protected override void OnStartAddServicesState()
            {
                m_serviceProvider.RegisterService<ClearDataService>();
                m_serviceProvider.RegisterService<SaveDataService>();
                // GothBankService is registered under the BankService type, so
                // Service<BankService> finds it.
                m_serviceProvider.RegisterService<GothBankService>(typeof(BankService));
                m_serviceProvider.RegisterService<InventoryService>();
                m_serviceProvider.RegisterService<TransactionService>();
            }

            protected override void OnStartInitialisedState()
            {
                // Save data is loaded once the director is initialised, which is what gives the
                // bank its starting balances in the transaction test.
                Service<SaveDataService>().LoadData();
            }
        }
        #endregion
    }
}
