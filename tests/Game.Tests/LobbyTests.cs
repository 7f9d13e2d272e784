using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using State = GameController.GameState;
using CS = CharAvatar.CharacterState;

namespace Game.Tests
{
    /// <summary>The lobby, the race start, the bots, the finish and the network test (J12, J13, J19, J20, J26):
    /// the test plays the scene's part with the menus, a small level and the avatar and bot prefabs.</summary>
    public class LobbyTests : Scene
    {
        readonly StringWriter log = new StringWriter();
        readonly TextWriter console = Console.Out;
        GameController game;
        PhotonController photon;
        LobbyMenu lobby;
        GameMenu gameMenu;
        EndMenu endMenu;
        CharacterMenu play;
        HttpListener web;
        volatile bool pageUp = true;

        public LobbyTests()
        {
            Console.SetOut(log);
            BoostsForLevel.Clear();
            UnityEngine.Random.InitState(5);
            Assets();
            Managers();
        }

        public override void Dispose()
        {
            Console.SetOut(console);
            base.Dispose();
            if (web != null) web.Close();
        }

        // ---- the scene's part -------------------------------------------------------------

        /// <summary>Blank art and UI: each unset serialized engine-type field gets an empty object (a child for
        /// components), an empty array five; the holder gets a RectTransform.</summary>
        static T Blank<T>(T c) where T : Component
        {
            if (!c.GetComponent<RectTransform>()) c.gameObject.AddComponent<RectTransform>();
            for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Photon.MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                    if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || ft.Assembly != typeof(GameObject).Assembly || ft.IsAbstract || !typeof(UnityEngine.Object).IsAssignableFrom(ft))
                        continue;
                    if (!f.FieldType.IsArray)
                    {
                        if (f.GetValue(c) == null) f.SetValue(c, Make(c, ft, f.Name));
                        continue;
                    }
                    Array a = (Array)f.GetValue(c);
                    if (a != null && a.Length > 0) continue;
                    a = Array.CreateInstance(ft, 5);
                    for (int i = 0; i < 5; i++) a.SetValue(Make(c, ft, f.Name + i), i);
                    f.SetValue(c, a);
                }
            return c;
        }

        static object Make(Component owner, Type type, string name)
        {
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
            {
                var asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
                asset.name = name;
                return asset;
            }
            GameObject go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject)) return go;
            if (typeof(Graphic).IsAssignableFrom(type) || typeof(Selectable).IsAssignableFrom(type)) go.AddComponent<RectTransform>();
            if (typeof(Selectable).IsAssignableFrom(type)) go.AddComponent<Image>();
            return go.AddComponent(type);
        }

        static AnimationCurve Curve(params float[] tv)
        {
            var c = new AnimationCurve();
            for (int i = 0; i < tv.Length; i += 2) c.AddKey(tv[i], tv[i + 1]);
            return c;
        }

        static AudioClip[] Clips() { return new[] { new AudioClip() { name = "clip" } }; }

        static SkinController.SkinPartInfo Part(SkinController.SkinPartType type)
        {
            var part = new SkinController.SkinPartInfo { skinID = (int)type, name = type.ToString(), skinPartType = type, costLvl = 0 };
            part.partsByCharacter["Runner"] = new SkinController.SkinPartInfo.CharParts { avatar = "Runner", relatedRenderers = new SkinnedMeshRenderer[0] };
            return part;
        }

        void Assets()
        {
            // The task templates MTaskController's starter chain names.
            foreach (string task in ("MakeJumpsTask UseAbilityTask CollectSoulTask FinishWithTask FinishRounds MakeDoubleJumpsTask RunWithAnotherHaircut DoKillsTask "
                + "CollectAbilityTask CollectGemsTask JumpAboveObstacleTask CollectEnemySoulTask CollectTrophy JumpAboveEnemyTask WinRounds DoDiesTask "
                + "MRunWithSkinPartTask WinRoundsinRow TotalTrophy DoKillsTaskWith CollectBigBoostTask").Split(' '))
                Resources.Register("Tasks/" + task, Set(Set(Prefab<MTask>(task), "message", task), "loadID", Resources.LoadAll<MTask>("Tasks").Length));
            AvatarController avatars = Prefab<AvatarController>("AvatarController", "Avatar/AvatarController");
            avatars.charAvatars = new[] { new AvatarController.CharShopInfo(true) { defaultViewCharacter = "Runner" } };

            Blank(Prefab<CharPanel>("CharPanel", "CharPanel")).gameObject.AddComponent<CanvasGroup>();

            GameObject runner = Engine.NewPrefab("Runner");
            runner.AddComponent<PhotonView>();
            runner.AddComponent<Rigidbody2D>();
            runner.AddComponent<CharPositionSync>();
            CharAvatar avatar = runner.AddComponent<CharAvatar>();
            runner.AddComponent<CharMovement>();
            Set(avatar, "jumpCurve", Curve(0, 0, 1, 1));
            Set(avatar, "secondJumpCurve", Curve(0, 0, 1, 1));
            Animator anim = Add<Animator>(runner, "Mesh");
            anim.gameObject.AddComponent<CharMesh>();
            SkinnedMeshRenderer body = anim.gameObject.AddComponent<SkinnedMeshRenderer>();
            body.sharedMaterial = new Material((Shader)null);
            avatars.charAvatars[0].bodySkin = body;
            RagDoll doll = Add<RagDoll>(runner, "RagDoll");
            Set(doll, "relatedAnimator", anim);
            Set(doll, "doll", doll.transform);
            doll.spine = doll.gameObject.AddComponent<Rigidbody2D>();
            doll.gameObject.AddComponent<RagDollHitEffect>().avatar = avatar;
            Resources.Register("Avatar/AvatarsHolder/Runner", runner);
            Resources.Register("Avatar/AvatarsHolder/Bot", runner);

            SoulFly fly = Prefab<SoulFly>("SoulFly", "SoulFly");
            Set(fly, "ps", new ParticleSystem[0]);
            Set(fly, "flyCurves", new[] { Curve(0, 0, 1, 1) });

            StimulatorHolder stimuls = Prefab<StimulatorHolder>("StimulsHolder", "StimulsHolder");
            stimuls.topStimulator = Add<BotStimulator>(stimuls.gameObject, "Top");
            stimuls.centerStimulator = Add<BotStimulator>(stimuls.gameObject, "Center");
            stimuls.bottomStimulator = Add<BotStimulator>(stimuls.gameObject, "Bottom");
        }

        void Managers()
        {
            GameObject root = new GameObject("InitMenu");
            root.SetActive(false);

            SoundController sound = Add<SoundController>(root);
            Set(sound, "audioAvaGroups", new[] { new SoundController.AvaAudioGroup() { jumps = Clips(), doubleJumps = Clips(), die = Clips(), kick = Clips() } });
            Set(Set(Set(sound, "hitSounds", new SoundController.HitObstacleSound[0]), "abilitySounds", new SoundController.AbilitySound[0]), "soundVolume", new SoundController.SoundVolume[0]);
            foreach (string group in new[] { "mainGroup", "musicGroup", "soundGroup", "soundNetworkGroup" })
                Set(sound, group, new AudioMixerGroup { audioMixer = new AudioMixer() });
            Blank(sound);

            SkinController skins = Add<SkinController>(root);
            Set(skins, "skinsList", new List<SkinController.SkinInfo> { new SkinController.SkinInfo { skinParts = new List<SkinController.SkinPartInfo>(), shopInfo = new AvatarController.ShopInfo { name = "Dress00" } } });
            // A hair, a shirt and trousers in the cheapest tier, which the lobby's bots wear.
            Set(skins, "skinPartInfos", new[] { SkinController.SkinPartType.HAIR, SkinController.SkinPartType.BODY, SkinController.SkinPartType.FOOT }.Select(Part).ToList());

            game = Add<GameController>(root);
            Set(game, "mainCamera", Add<Camera>(root).gameObject.AddComponent<MainCamera>());
            Set(game, "backGroundCamera", Add<Camera>(root).gameObject.AddComponent<BackGroundCamera>());
            Set(game, "levels", new[] { LevelPrefab("Meadow"), LevelPrefab("Forest") });
            game.lobbyColors = new[] { Color.red, Color.green, Color.blue };
            photon = Add<PhotonController>(root);
            photon.networkTest = Add<NetworkTest>(root);

            lobby = Menu<LobbyMenu>(root, AbstractMenu.MenuListID.LOBBY);
            lobby.lobbyInfoPanelPrefab = Blank(Prefab<LobbyInfoPanel>("LobbyCard"));
            Set(lobby, "difficultColors", new Color[3]);
            Set(lobby, "messprefab", Blank(Prefab<TopPopChallangeMess>("ChallangeMess")));
            ((TopPopChallangeMess)Get(lobby, "messprefab")).gameObject.AddComponent<Animator>();

            gameMenu = Menu<GameMenu>(root, AbstractMenu.MenuListID.GAME);
            ((Image)Get(gameMenu, "avatarImg")).gameObject.AddComponent<Button>();
            Set(gameMenu, "finishPanel", Blank(Add<FinishPanel>(root)));
            Set(gameMenu, "animCountPanels", Enumerable.Range(0, 3).Select(i => Blank(Add<AnimCount>(root))).ToArray());
            foreach (string f in new[] { "startCountdown", "endLevelCountdown" })
            {
                StartCountdown countdown = Blank(Add<StartCountdown>(root, f));
                countdown.gameObject.AddComponent<AudioSource>();
                Set(gameMenu, f, countdown);
            }
            gameMenu.statFinPanel = Blank(Prefab<StatFinPanel>("StatFin"));

            Set(Set(Set(Add<AbilitiesController>(root), "AbilityPickTrailPrefab", Prefab<AbilityPickTrail>("PickTrail")),
                "enemySoulPickTrailPrefab", Prefab<SoulEnemyPickTrail>("SoulTrail")), "abilities", new List<Ability>());
            endMenu = Menu<EndMenu>(root, AbstractMenu.MenuListID.END);

            PopUpLevelSetting levelPopUp = Blank(Add<PopUpLevelSetting>(root, "LevelSetting"));
            levelPopUp.gameObject.AddComponent<Canvas>();
            levelPopUp.gameObject.SetActive(false);
            Set(levelPopUp, "challangePrefab", Blank(Prefab<ChallangePanel>("ChallangePanel")));
            ((ChallangePanel)Get(levelPopUp, "challangePrefab")).gameObject.AddComponent<CanvasGroup>();
            Set(Add<PopUpController>(root), "scenePopUps", new PopUp[] { levelPopUp });
            Set(Add<TopPopMessGenerator>(root), "messBases", new[] { Blank(Prefab<TopPopMess>("Toast")) });
            GUIController gui = Blank(Add<GUIController>(root));
            Set(gui, "menus", new AbstractMenu[] { lobby, gameMenu, endMenu });
            play = Blank(Add<CharacterMenu>(root));
            root.SetActive(true);
            PlayerInfo.Instance.roomSize = 4;
        }

        static T Menu<T>(GameObject root, AbstractMenu.MenuListID id) where T : AbstractMenu
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.SetParent(root.transform, false);
            go.AddComponent<Animator>();
            T menu = Blank(go.AddComponent<T>());
            Set(menu, "menuID", id);
            return menu;
        }

        /// <summary>A Level with its road: a plain block and the finish block (the Finish with four place rails, the line).</summary>
        static Level LevelPrefab(string name)
        {
            RoadBlock block = Prefab<RoadBlock>(name + "Block");
            FinishBlock finishBlock = Prefab<FinishBlock>(name + "Finish");
            foreach (RoadBlock b in new[] { block, finishBlock })
            {
                Set(b, "chained", new RoadBlock.ChainInfo[0]);
                Set(b, "envObjects", new EnvObject[0]);
            }
            finishBlock.finish = Add<Finish>(finishBlock.gameObject);
            Set(finishBlock.finish, "placeRail", Enumerable.Range(0, 4).Select(i => Set(Add<RailFinish>(finishBlock.gameObject), "animCurve", Curve(0, 0, 2, 0, 4, 0))).ToArray());
            Set(finishBlock.finish, "cameraClampPos", finishBlock.transform);
            Add<FinishCollider>(finishBlock.gameObject);

            Level lv = Prefab<Level>(name);
            Set(lv, "sceneName", name);
            RoadGenerator road = lv.GetComponent<RoadGenerator>();
            Set(road, "roadBlocksPrefabs", new[] { block });
            Set(road, "roadPreloadPrefabs", new RoadBlock[0]);
            Set(road, "startPrefab", block);
            Set(road, "finishPrefab", finishBlock);
            Set(road, "defaultPrefab", block);
            Set(road, "roadCellFlow", lv.gameObject.AddComponent<RoadCellFlow>());
            Set(lv.GetComponent<BackEnvPool>(), "backEnvObjects", new BackEnvObject[0]);
            Set(lv.GetComponent<BackEnvPool>(), "backEnvSets", new BackEnvSet[0]);
            road.defaultRoadSize = 30;
            return lv;
        }

        void NoErrors()
        {
            string text = log.ToString();
            Assert.DoesNotContain("Exception:", text);
            Assert.DoesNotContain("Error:", text);
        }

        /// <summary>Serves on 127.0.0.1 the page NetworkTest looks for (while pageUp; else a blank one) and points WWW there.</summary>
        void ServePage()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            WWW.redirectHost = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = web = new HttpListener();
            web.Prefixes.Add("http://" + WWW.redirectHost + "/");
            web.Start();
            byte[] page = Encoding.UTF8.GetBytes("<!doctype html><html itemscope=\"\" itemtype=\"http://schema.org/WebPage\" lang=\"en\"><head></head></html>");
            Task.Run(() =>
            {
                try { while (true) { HttpListenerContext c = listener.GetContext(); c.Response.Close(pageUp ? page : new byte[0], false); } }
                catch (Exception) { }
            });
            // A first request warms the HTTP stack up, so later checks answer within a few frames.
            for (WWW warm = new WWW("http://google.com"); !warm.isDone;) System.Threading.Thread.Sleep(1);
        }

        /// <summary>Steps frames (with a little wall time for WWW) until done or time is up.</summary>
        static void RunUntil(Func<bool> done, float seconds)
        {
            for (float t = 0; t < seconds && !done(); t += 1f / 60f)
            {
                Engine.Step();
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>The Play button, then the lobby until at least n seats are taken.</summary>
        void Lobby(int n = 1)
        {
            Engine.Step();
            play.OnPlayPress();
            RunUntil(() => photon.players.Count >= n && photon.myAvatar, 8f);
        }

        /// <summary>The lobby's "run with bots" button once a bot is seated; the race runs from the countdown's end.</summary>
        void RaceWithBots()
        {
            ServePage();
            Lobby(2);
            lobby.RunWithBots();
            Engine.Run(6f);
        }

        CharAvatar[] Bots() { return photon.players.Values.Where(a => a.isBot).ToArray(); }

        int Checks() { return log.ToString().Split("isNetworkAwailable :").Length; }

        /// <summary>Runs the game on past the next network check, then lets its request finish with the clock stopped.</summary>
        void NextCheck(float seconds)
        {
            int done = Checks();
            Engine.Run(seconds);
            for (int i = 0; i < 3000 && Checks() == done; i++)
            {
                Engine.Step(0);
                System.Threading.Thread.Sleep(1);
            }
        }

        static string Label(object menu, string field) { return ((Text)Get(menu, field)).text; }

        // ---- the jobs ---------------------------------------------------------------------

        [Fact]
        public void J12_play_joins_an_online_room_and_bots_fill_the_free_seats()
        {
            ServePage();
            Engine.Step();
            play.OnPlayPress();
            Assert.True(lobby.isShow);
            Assert.True(photon.players.Values.Single().isBot);
            Engine.Run(0.5f);
            Assert.Equal(ClientState.Joined, PhotonNetwork.connectionStateDetailed);
            CharAvatar me = photon.players.Values.Single();
            Assert.True(me == photon.myAvatar && me.isLocalPlayer && !me.isBot);
            Assert.Equal(0, PhotonNetwork.room.customProperties["C0"]);
            Assert.Equal("Meadow", Label(lobby, "levelName"));

            RunUntil(() => Bots().Length > 0, 5f);
            Engine.Step();
            CharAvatar bot = Bots()[0];
            Assert.NotNull(bot.GetComponent<CharBot>());
            Assert.NotEmpty(bot.photonLobbyData.userNameText);
            Assert.Equal(photon.players.Count + "/4", Label(lobby, "connectedCounterText"));
            Assert.Equal(4, ((Dictionary<int, LobbyInfoPanel>)Get(lobby, "panels")).Count);

            // The race starts when the fourth seat is taken, or else at the countdown's end.
            RunUntil(() => game.gameState != State.GAME_LOBBY, 13f);
            Assert.Equal(State.GAME_PLAY, game.gameState);
            Assert.True(photon.roomSizeAtStart == 4 || (float)Get(lobby, "time") >= 12f);
            NoErrors();
        }

        [Fact]
        public void J13_run_with_bots_loads_the_chosen_track_counts_down_and_starts_the_race()
        {
            PlayerPrefs.SetInt("Race", 2);
            PlayerInfo.Instance.trophy = 20;
            ServePage();
            Lobby(2);
            lobby.RunWithBots();
            Assert.True(PhotonNetwork.offlineMode);
            Assert.Equal(State.GAME_PLAY, game.gameState);
            Assert.Equal("Forest", game.level.SceneName);
            Assert.True(gameMenu.isShow);
            Assert.Equal(CS.IDLE, photon.myAvatar.characterState);

            // The countdown, then up to 2.5 s more waiting for the room's missing runners.
            Engine.Run(3f);
            Assert.Equal(CS.IDLE, photon.myAvatar.characterState);
            Engine.Run(3f);
            Assert.Equal(CS.RUN, photon.myAvatar.characterState);
            Assert.DoesNotContain(photon.players.Values, a => a.characterState == CS.IDLE);
            Assert.Equal(15, (int)PlayerInfo.Instance.trophy);
            Assert.Equal(15, (int)IntEnc.DeSerializeFromStr("trophy", 0));
            Assert.Equal(3, PlayerPrefs.GetInt("Race", 0));
            NoErrors();
        }

        [Fact]
        public void J19_bots_jump_at_what_their_stimulators_sense_and_are_put_back_on_the_track()
        {
            PlayerPrefs.SetInt("wintc", 3);
            RaceWithBots();
            CharAvatar bot = Bots()[0];
            RunUntil(() => bot.characterState == CS.RUN && bot.JumpCount == 0, 5f);
            StimulatorHolder senses = bot.GetComponentInChildren<StimulatorHolder>();
            Obstacles wall = Add<Obstacles>(game.level.gameObject, "Wall");
            wall.transform.position = bot.transform.position + new Vector3(0.5f, 0, 0);
            Call(senses.centerStimulator, "OnTriggerEnter2D", wall.gameObject.AddComponent<BoxCollider2D>());
            Engine.Step();
            Engine.Step();
            Assert.True(bot.JumpCount > 0);

            float rail = game.GetMainCamera().GetCameraRailY(bot.transform.position.x);
            bot.transform.position = new Vector3(bot.transform.position.x, rail - 60, 0);
            Engine.Step();
            Assert.True(bot.transform.position.y > rail);
            NoErrors();
        }

        [Fact]
        public void J20_the_finish_ranks_the_runners_rewards_the_player_and_the_results_lead_back_to_the_lobby()
        {
            ServePage();
            PlayerInfo.Instance.trophy = 50;
            Lobby();
            RunUntil(() => game.gameState == State.GAME_PLAY, 13f);
            CharAvatar me = photon.myAvatar;
            me.charStatistic.totalKills = 3;
            me.charStatistic.totalDeath = 1;
            RunUntil(() => me.charPanel.GetComponentInChildren<StatFinPanel>(), 20f);

            int[] order = photon.players.Values.OrderBy(a => a.finishPlace).Select(a => a.photonID).ToArray();
            Assert.Equal(order, (int[])PhotonNetwork.room.customProperties["fp"]);
            Assert.Equal(Enumerable.Range(1, photon.players.Count), photon.players.Values.Select(a => a.finishPlace).OrderBy(p => p));
            Assert.Equal(50 + game.GetTropy(me.finishPlace), (int)PlayerInfo.Instance.trophy);
            StatFinPanel stats = me.charPanel.GetComponentInChildren<StatFinPanel>();
            Assert.Equal("3", Label(stats, "kills"));
            Assert.Equal("1", Label(stats, "death"));

            gameMenu.ToFinishMenu();
            Engine.Run(0.1f);
            Assert.True(endMenu.isShow);
            Assert.Equal(State.GAME_MAIN_MENU, game.gameState);
            Assert.True(game.level == null && photon.players.Count == 0);
            Assert.Equal(ClientState.PeerCreated, PhotonNetwork.connectionStateDetailed);

            endMenu.ToLobby();
            Engine.Run(0.5f);
            Assert.True(lobby.isShow);
            Assert.Equal(ClientState.Joined, PhotonNetwork.connectionStateDetailed);
            Assert.True(photon.myAvatar.isLocalPlayer);
            NoErrors();
        }

        [Fact]
        public void J26_the_lobby_polls_the_page_and_seats_no_more_bots_once_it_is_gone()
        {
            ServePage();
            Lobby();
            NextCheck(1.1f);
            Assert.True(photon.networkTest.isNetworkAwailable);
            pageUp = false;
            NextCheck(3.1f);
            Assert.False(photon.networkTest.isNetworkAwailable);
            int seated = photon.players.Count;
            Engine.Run(6f);
            Assert.Equal(seated, photon.players.Count);
            NoErrors();
        }

        // ---- the rules --------------------------------------------------------------------

        [Fact]
        public void A_room_short_of_runners_waits_for_the_countdown_end_and_trophies_count_the_runners_at_the_start()
        {
            // No page answers, so the lobby seats no bot.
            NothingAnswers();
            Engine.Step();
            play.OnPlayPress();
            photon.CheckIfWeCanStartLevel(true);
            Assert.Equal(State.GAME_LOBBY, game.gameState);
            NextCheck(1.1f);
            Assert.False(photon.networkTest.isNetworkAwailable);
            photon.CheckIfWeCanStartLevel(false);
            Assert.Equal(State.GAME_LOBBY, game.gameState);

            RunUntil(() => game.gameState != State.GAME_LOBBY, 13f);
            Assert.Equal(State.GAME_PLAY, game.gameState);
            Assert.True((float)Get(lobby, "time") >= 12f);
            Assert.Equal(1, photon.roomSizeAtStart);
            // Trophies count the runners at the start: 5 for each behind, less 5 for each below 3rd past 4; 0 gives 2.
            Assert.Equal(-5, game.GetTropy(1));
            photon.roomSizeAtStart = 4;
            Assert.Equal(new[] { 10, 5, 2, -5 }, new[] { 1, 2, 3, 4 }.Select(game.GetTropy));
            photon.roomSizeAtStart = 8;
            Assert.Equal(-10, game.GetTropy(5));
        }

        [Fact]
        public void A_random_bot_gives_its_seat_up_but_never_the_player()
        {
            ServePage();
            Lobby(3);
            int seated = photon.players.Count;
            photon.RemoveRndBot();
            Engine.Step();
            Assert.Equal(seated - 1, photon.players.Count);
            while (photon.HaveBoot()) photon.RemoveRndBot();
            photon.RemoveRndBot();
            Engine.Step();
            Assert.Same(photon.myAvatar, photon.players.Values.Single());
        }

        [Fact]
        public void A_finished_runner_who_leaves_is_replaced_by_a_bot_showing_its_results_in_its_finish_place()
        {
            RaceWithBots();
            RunUntil(() => Bots().Any(a => a.isFinished), 10f);
            CharAvatar gone = Bots().First(a => a.isFinished);
            gone.charStatistic.totalKills = 2;
            gone.charStatistic.totalDeath = 1;
            UnityEngine.Object.Destroy(gone.gameObject);
            Engine.Step();
            CharAvatar stand = Bots().Single(a => a.photonLobbyData == gone.photonLobbyData);
            Assert.Equal(gone.finishPlace, stand.finishPlace);
            StatFinPanel stats = stand.charPanel.GetComponentInChildren<StatFinPanel>();
            Assert.Equal("2", Label(stats, "kills"));
            Assert.Equal("1", Label(stats, "death"));
            Assert.Equal(gone.finishPlace.ToString(), Label(stats, "placeNumber"));
        }

        [Fact]
        public void A_failed_network_check_during_an_online_race_drops_to_offline_and_the_main_menu()
        {
            ServePage();
            photon.ccuMode = true;
            Lobby();
            RunUntil(() => game.gameState == State.GAME_PLAY, 13f);
            pageUp = false;
            for (int i = 0; i < 3 && game.gameState == State.GAME_PLAY; i++) NextCheck(3.1f);
            Assert.Equal(State.GAME_MAIN_MENU, game.gameState);
            Assert.True(photon.offlineMode);
            Assert.Empty(photon.players);
            Assert.Equal(ClientState.PeerCreated, PhotonNetwork.connectionStateDetailed);
        }
    }
}
