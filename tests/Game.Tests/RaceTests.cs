using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The race (J14–J18): level, runners and managers are built here; the log after the start must stay clean.</summary>
    public class RaceTests : Scene
    {
        readonly StringWriter log = new StringWriter();
        readonly TextWriter console = Console.Out;
        GameController game;
        GameMenu menu;
        AbilitiesController abilities;
        CharAvatar me, bot;
        Level level;

        public RaceTests()
        {
            Console.SetOut(log);
            Clean();
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.CreateRoom("offline", new RoomOptions() { MaxPlayers = 4 }, null);
            UnityEngine.Random.InitState(7);
            Assets();
            Managers();
        }

        public override void Dispose()
        {
            Console.SetOut(console);
            Clean();
            base.Dispose();
        }

        static void Clean()
        {
            BoostsForLevel.Clear();
            Static(typeof(SoulResurect), "prefab").SetValue(null, null);
            Static(typeof(PseodoRandom), "seeds").SetValue(null, new[] { 164, 5773, 5462, 9237, 3659, 2347, 134 });
            Static(typeof(PseodoRandom), "upperSeed").SetValue(null, 0L);
            Static(typeof(PseodoRandom), "downSeed").SetValue(null, 0L);
        }

        static FieldInfo Static(Type type, string field) => type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic);

        // ---- the scene's part -------------------------------------------------------------

        static T Live<T>(Vector3 pos, Action<T> setup = null) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.position = pos;
            T c = go.AddComponent<T>();
            setup?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        /// <summary>Blank art and UI: each unset serialized field of an engine type gets an empty object.</summary>
        static T Blank<T>(T c) where T : Component
        {
            for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    if (f.GetValue(c) != null || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || ft.Assembly != typeof(GameObject).Assembly || ft.IsAbstract)
                        continue;
                    if (ft == typeof(GameObject)) f.SetValue(c, Add<Transform>(c.gameObject, f.Name).gameObject);
                    else if (typeof(Component).IsAssignableFrom(ft)) f.SetValue(c, Add<Transform>(c.gameObject, f.Name).gameObject.AddComponent(ft));
                    else if (typeof(UnityEngine.Object).IsAssignableFrom(ft)) f.SetValue(c, Activator.CreateInstance(ft, true));
                }
            return c;
        }

        static AudioClip[] Clips(int n = 1) => Enumerable.Range(0, n).Select(i => new AudioClip() { name = "clip" + i }).ToArray();

        static AnimationCurve Curve(params float[] tv)
        {
            var c = new AnimationCurve();
            for (int i = 0; i < tv.Length; i += 2) c.AddKey(tv[i], tv[i + 1]);
            return c;
        }

        void Assets()
        {
            Prefab<AvatarController>("AvatarController", "Avatar/AvatarController").charAvatars = new[] { new AvatarController.CharShopInfo(true) { defaultViewCharacter = "Runner" } };
            CharPanel panel = Blank(Prefab<CharPanel>("CharPanel", "CharPanel"));
            panel.gameObject.AddComponent<RectTransform>();
            panel.gameObject.AddComponent<CanvasGroup>();

            GameObject runner = Engine.NewPrefab("Runner");
            runner.tag = "Player";
            runner.AddComponent<PhotonView>();
            runner.AddComponent<Rigidbody2D>();
            runner.AddComponent<CharPositionSync>();
            CharAvatar avatar = runner.AddComponent<CharAvatar>();
            runner.AddComponent<CharMovement>();
            Set(avatar, "jumpCurve", Curve(0, 0, 1, 1));
            Set(avatar, "secondJumpCurve", Curve(0, 0, 1, 1));
            Set(avatar, "immortalInterval", 1.5f);
            Animator anim = Add<Animator>(runner, "Mesh");
            anim.gameObject.AddComponent<CharMesh>();
            anim.gameObject.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material((Shader)null);
            RagDoll doll = Add<RagDoll>(runner, "RagDoll");
            Set(doll, "relatedAnimator", anim);
            Set(doll, "doll", doll.transform);
            doll.spine = Add<Rigidbody2D>(doll.gameObject, "Spine");
            doll.spine.gameObject.SetActive(false);
            CharSuppColliderData body = Add<CharSuppColliderData>(runner, "Body");
            body.myCharAvatar = avatar;
            body.gameObject.AddComponent<BoxCollider2D>();
            Resources.Register("Avatar/AvatarsHolder/Runner", runner);
            Resources.Register("Avatar/AvatarsHolder/Bot", runner);

            StimulatorHolder stimuls = Prefab<StimulatorHolder>("StimulsHolder", "StimulsHolder");
            stimuls.topStimulator = stimuls.centerStimulator = stimuls.bottomStimulator = stimuls.gameObject.AddComponent<BotStimulator>();
            SoulResurect soul = Prefab<SoulResurect>("Soul", "Soul");
            Set(soul, "ps", new ParticleSystem[0]);
            SoulCore core = Add<SoulCore>(soul.gameObject, "Core");
            core.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            Set(soul, "soulCore", core);
            Prefab<Coin>("Coin", "Coins/CoinsHolder/Coin");
        }

        void Managers()
        {
            GameObject root = new GameObject("Managers");
            root.SetActive(false);
            SoundController sound = Add<SoundController>(root);
            Set(sound, "audioAvaGroups", new[] { new SoundController.AvaAudioGroup() { jumps = Clips(), doubleJumps = Clips(), die = Clips(), kick = Clips() } });
            Set(sound, "hitSounds", new[] { new SoundController.HitObstacleSound() { obstacleNames = new[] { "Spikes" }, hitSound = Clips() } });
            Set(sound, "abilitySounds", new[] { "Trap", "Shield" }.Select(n => new SoundController.AbilitySound() { name = n, shootSound = Clips(), runSound = Clips(), endSound = Clips(), bonusSound = Clips() }).ToArray());
            Set(sound, "soundVolume", new SoundController.SoundVolume[0]);
            foreach (string f in new[] { "hitGrounSounds", "coinsClip", "picksClip" }) Set(sound, f, Clips(5));
            foreach (string f in new[] { "coinsSource", "picksSource" }) Set(sound, f, new[] { Add<AudioSource>(root) });
            foreach (string f in new[] { "musicGroup", "soundGroup", "soundNetworkGroup" }) Set(sound, f, new AudioMixerGroup() { audioMixer = new AudioMixer() });
            Set(sound, "sceneSoundSetting", Add<AudioSource>(root));
            Set(sound, "coinChainSoundData", new SoundController.CoinChainSoundData());
            sound.climb = Clips()[0];

            SkinController skins = Add<SkinController>(root);
            Set(skins, "skinsList", new List<SkinController.SkinInfo>() { new SkinController.SkinInfo() { skinParts = new List<SkinController.SkinPartInfo>(), shopInfo = new AvatarController.ShopInfo() { name = "Dress00" } } });
            Set(skins, "hairDatas", new SkinController.HairData[0]);
            game = Add<GameController>(root);
            Set(game, "mainCamera", Add<MainCamera>(root));
            Set(game, "backGroundCamera", Add<BackGroundCamera>(root));
            Add<PhotonController>(root);

            menu = Blank(Add<GameMenu>(root));
            Set(menu, "menuID", AbstractMenu.MenuListID.GAME);
            menu.gameObject.AddComponent<Animator>();
            Set(menu, "startCountdown", Add<StartCountdown>(menu.gameObject));
            Set(menu, "endLevelCountdown", Add<StartCountdown>(menu.gameObject));
            ((Image)Get(menu, "avatarImg")).gameObject.AddComponent<Button>();
            Set(menu, "jumps", new Sprite[2]);
            KillingStatusText line = Blank(Prefab<KillingStatusText>("KillLine"));
            line.gameObject.AddComponent<RectTransform>();
            line.gameObject.AddComponent<CanvasGroup>();
            line.statusColors = new Color[3];
            menu.killingStatusPanel = Add<KillingStatusPanel>(root);
            Set(menu.killingStatusPanel, "textPrefab", line);
            Set(Blank(Add<GUIController>(root)), "menus", new AbstractMenu[] { menu });

            abilities = Add<AbilitiesController>(root);
            Set(abilities, "AbilityPickTrailPrefab", Prefab<AbilityPickTrail>("PickTrail"));
            Set(abilities, "enemySoulPickTrailPrefab", Prefab<SoulEnemyPickTrail>("SoulTrail"));
            Set(abilities, "abilities", new List<Ability>() { AbilityPrefab<Trap>("Trap", 1, true), AbilityPrefab<Shield>("Shield", 0, false), AbilityPrefab<Magnet>("Magnet", 0, false) });
            Add<TapController>(root).gameObject.AddComponent<TouchLocalController>();
            root.SetActive(true);
            game.GetMainCamera().Clear();
        }

        static T AbilityPrefab<T>(string name, int chance, bool kill) where T : Ability
        {
            GameObject go = Engine.NewPrefab(name);
            go.AddComponent<AbilitySync>();
            go.AddComponent<CircleCollider2D>();
            go.AddComponent<Animator>();
            T a = go.AddComponent<T>();
            a.abilityInfo = new Ability.AbilityInfo() { name = name, chance = chance, icon = new Sprite() };
            a.isKill = kill;
            a.placePreferred = new int[0];
            Set(a, "spriteRenderer", go.AddComponent<SpriteRenderer>());
            Resources.Register("Abilities/AbilitiesHolder/" + name, go);
            return a;
        }

        // The runner and a bot spawned as the lobby does, the level loaded, the run started as the countdown's end does.
        void StartRun(Level levelPrefab = null)
        {
            Set(game, "gameState", GameController.GameState.GAME_PLAY);
            me = game.LoadAvatar(0);
            me.photonLobbyData = new PhotonLobbyData() { userNameText = "me" };
            bot = game.LoadBot(0, true);
            bot.gameObject.AddComponent<CharBot>();
            bot.photonLobbyData = new PhotonLobbyData() { userNameText = "bot", characterID = -1 };
            level = UnityEngine.Object.Instantiate(levelPrefab ?? LevelPrefab());
            Engine.Step();
            game.StartRunAction();
            Engine.Step();
            log.GetStringBuilder().Clear();
        }

        Level LevelPrefab(params EnvObject[] envObjects)
        {
            RoadBlock block = Block<RoadBlock>("Block", envObjects);
            Level lv = Prefab<Level>("Level");
            RoadGenerator road = lv.GetComponent<RoadGenerator>();
            Set(road, "roadBlocksPrefabs", new[] { block });
            Set(road, "roadPreloadPrefabs", new RoadBlock[0]);
            Set(road, "startPrefab", Block<RoadBlock>("Start"));
            Set(road, "finishPrefab", Block<FinishBlock>("Finish"));
            Set(road, "defaultPrefab", block);
            Set(road, "roadCellFlow", lv.gameObject.AddComponent<RoadCellFlow>());
            Set(lv.GetComponent<BackEnvPool>(), "backEnvObjects", new BackEnvObject[0]);
            Set(lv.GetComponent<BackEnvPool>(), "backEnvSets", new BackEnvSet[0]);
            road.defaultRoadSize = 100;
            return lv;
        }

        static T Block<T>(string name, params EnvObject[] envObjects) where T : RoadBlock
        {
            T b = Prefab<T>(name);
            Set(Set(b, "chained", new RoadBlock.ChainInfo[0]), "envObjects", envObjects);
            foreach (EnvObject e in envObjects) e.transform.SetParent(b.transform, false);
            return b;
        }

        static T Env<T>(float x, Action<T> setup = null) where T : EnvObject
        {
            T e = Prefab<T>(typeof(T).Name);
            Set(e, "spawnChance", 1f);
            e.transform.localPosition = new Vector3(x, 1, 0);
            setup?.Invoke(e);
            return e;
        }

        static Obstacles Spikes(Vector3 pos) => Live<Obstacles>(pos, o => Set(o, "obstacleName", "Spikes"));

        static Collider2D Body(CharAvatar avatar) => avatar.GetComponentInChildren<CharSuppColliderData>().GetComponent<Collider2D>();

        static Vector3[] ActiveCoins() => CoinController.Instance.GetComponentsInChildren<Coin>().Select(c => c.transform.position).OrderBy(p => p.x).ToArray();

        static void Tap(int finger)
        {
            Input.touches = new[] { new Touch() { fingerId = finger, phase = TouchPhase.Began } };
            Engine.Step();
            Input.touches = new Touch[0];
        }

        void NoErrors()
        {
            Assert.DoesNotContain("Exception:", log.ToString());
            Assert.DoesNotContain("Error:", log.ToString());
        }

        // ---- the jobs ---------------------------------------------------------------------

        [Fact]
        public void J14_TheRoadIsLaidAheadWithItsSpawnersRecycledBehindAndEndsWithTheFinish()
        {
            RailCoin rail = Env<RailCoin>(2, r => { Set(r, "linePaternOnly", true); r.animCurve = Curve(0, 0, 3, 0); });
            EnvSyncObject mover = Prefab<EnvSyncObject>("Mover", "Enviroment/EnviromentHolder/Mover");
            Level prefab = LevelPrefab(rail, Env<AbilitySpawner>(6), Env<EnvSyncSpawner>(8, e => Set(e, "envObjects", new EnvObject[] { mover })));
            prefab.GetComponent<RoadGenerator>().defaultRoadSize = 40;
            StartRun(prefab);
            RoadGenerator road = level.GetComponent<RoadGenerator>();
            var chain = (LinkedList<RoadBlock>)Get(road, "roadChain");

            Engine.Run(1f);
            float x = me.transform.position.x;
            Assert.True(x > 3 && Math.Abs(x - game.GetMainCamera().transform.position.x) < 0.1f, "the runner runs, the camera follows");
            RoadBlock last = chain.Last.Value;
            Vector3 at = last.transform.position;
            Assert.True(at.x + last.BlockEndPoint.x > x + 5, "blocks are laid ahead of the runner");
            Assert.All(chain.Zip(chain.Skip(1)), p => Assert.Equal(p.First.transform.position.x + p.First.BlockEndPoint.x, p.Second.transform.position.x + p.Second.BlockStartPoint.x, 0));
            Assert.Contains(ActiveCoins(), c => c == at + new Vector3(3, 1, 0));
            Assert.True(last.GetComponentInChildren<AbilitySpawner>().gameObject.activeSelf);
            Assert.Contains(level.GetComponentsInChildren<EnvSyncObject>(), e => e.transform.position == at + new Vector3(8, 1, 0));

            Engine.Run(7f);
            Assert.DoesNotContain(chain, b => b.name.StartsWith("Start"));
            Assert.True(road.isEndRich);
            Assert.Same(road.FinishBlock, chain.Last.Value);
            Assert.True(road.FinishBlock.transform.position.x > 40);
            NoErrors();
        }

        [Fact]
        public void J15_TheRunnerJumpsOnTapsLandsFallsOffAPlatformAndClimbsAWall()
        {
            StartRun();
            CharMovement move = me.GetComponent<CharMovement>();
            Collider2D ground = Live<BoxCollider2D>(Vector3.zero);
            Scene.Call(move, "OnCollisionEnter2D", new Collision2D(ground));
            Assert.True(me.isGroundRiched);
            float y = me.transform.position.y;
            Tap(0);
            Assert.Equal(CharAvatar.CharacterState.JUMP, me.characterState);
            Engine.Run(0.2f);
            Assert.Equal(y + 1.5f, me.transform.position.y, 2);
            Tap(1);
            Assert.Equal(2, me.JumpCount);
            Engine.Run(0.2f);
            Assert.Equal(y + 3f, me.transform.position.y, 2);
            Tap(2);
            Assert.Equal(2, me.JumpCount);

            Scene.Call(move, "OnCollisionEnter2D", new Collision2D(ground));
            Assert.Equal(CharAvatar.CharacterState.RUN, me.characterState);
            Assert.Equal(0, me.JumpCount);
            ground.gameObject.layer = LayerMask.NameToLayer("BackGroundPlate");
            Scene.Call(move, "OnCollisionExit2D", new Collision2D(ground));
            Engine.Run(0.3f);
            Assert.True(me.isFallDown);
            Assert.False(me.isGroundRiched);

            Collider2D col = me.GetComponent<Collider2D>();
            VerticalBlock wall = Live<VerticalBlock>(me.transform.position - new Vector3(0.2f, 0, 0), w =>
            {
                w.gameObject.layer = LayerMask.NameToLayer("Effectors");
                w.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2, 4);
                Set(w, "borderEnd", new Vector2(0, 3));
                Set(w, "climbCurve", Curve(0, 0, 0.25f, 1));
            });
            Scene.Call(wall, "OnTriggerEnter2D", col);
            for (int i = 0; i < 90 && me.isClimb; i++)
            {
                Scene.Call(wall, "OnTriggerStay2D", col);
                Engine.Step();
            }
            Assert.Equal(wall.transform.position + new Vector3(0, 3, 0), me.transform.position);
            NoErrors();
        }

        [Fact]
        public void J16_CoinsGemsAndAnEnemySoulAddToTheRunnersTotals()
        {
            new BoostsForLevel(BoostsForLevel.Type.BOOST_XSOUL, "x2", 2, 0).Integrate();
            StartRun();
            Coin coin = CoinController.Instance.GenerateCoin(Coin.CoinLevel.COIN);
            Engine.Step();
            Scene.Call(coin, "OnTriggerEnter2D", Body(me));
            Assert.Equal(2, me.Souls);
            Assert.False(coin.gameObject.activeSelf);
            Engine.Run(0.8f);
            Assert.True(coin.gameObject.activeSelf, "the coin comes back");

            Gems gem = Live<Gems>(new Vector3(12.34f, 1, 0), g => g.cost = 3);
            Scene.Call(gem, "OnTriggerEnter2D", Body(me));
            Assert.Equal(3, me.Gemss);
            Assert.False(Live<Gems>(new Vector3(12.34f, 1, 0)).gameObject.activeSelf, "a gem taken is hidden for everyone");

            Engine.Run(1.6f);
            Spikes(bot.transform.position).TryToHitObstacle(Body(bot));
            SoulCore soul = bot.soulResurect.GetComponentInChildren<SoulCore>();
            Scene.Call(soul, "OnTriggerEnter2D", Body(bot));
            Scene.Call(soul, "OnTriggerEnter2D", Body(me));
            Scene.Call(soul, "OnTriggerEnter2D", Body(me));
            Engine.Run(3f);
            Assert.Equal(2 + 20, me.Souls);
            Assert.Equal(0, bot.Souls);
            NoErrors();
        }

        [Fact]
        public void J17_APickedBoxGivesATrapThatTheRunnerUsesAndThatKillsTheBotIntoTheKillFeed()
        {
            StartRun();
            Engine.Run(1.6f);
            AbilitySpawner box = Live<AbilitySpawner>(me.transform.position, b => Set(b, "spawnChance", 1f));
            box.Spawn(0);
            Scene.Call(box, "OnTriggerEnter2D", Body(me));
            Engine.Run(1f);
            Ability trap = me.myAbility;
            Assert.IsType<Trap>(trap);
            Assert.Same(trap.abilityInfo.icon, ((Image)Get(menu, "avatarImg")).sprite);

            menu.UseAbility();
            Assert.Null(me.myAbility);
            Assert.True(trap.gameObject.activeSelf);
            Assert.Equal(me.transform.position, trap.transform.position);
            Scene.Call(trap, "OnTriggerEnter2D", Body(bot));
            Assert.Equal(CharAvatar.CharacterState.DIE, bot.characterState);
            Assert.Equal(1, me.charStatistic.totalKills.GetValue());
            Assert.Equal(1, bot.charStatistic.deathByAbilities["Trap"]);
            KillingStatusText line = menu.killingStatusPanel.GetComponentsInChildren<KillingStatusText>().Single();
            Assert.Equal(new[] { "me", "bot" }, new[] { line.shooter.text, line.who.text });
            NoErrors();
        }

        [Fact]
        public void J18_AnObstacleKillsTheRunnerWhoResurrectsWhereItDiedAndRunsAgain()
        {
            StartRun();
            Engine.Run(1.6f);
            Obstacles spikes = Spikes(me.transform.position);
            Scene.Call(Live<ObstacleHit>(me.transform.position, h => Set(h, "obstacle", spikes)), "OnTriggerEnter2D", Body(me));
            Assert.Equal(CharAvatar.CharacterState.DIE, me.characterState);
            Assert.Equal(1, me.charStatistic.totalDeath.GetValue());
            Assert.Equal(1, me.charStatistic.deathByAbilities["Spikes"]);
            Assert.NotNull(me.soulResurect);
            float x = me.transform.position.x;
            Engine.Run(0.9f);
            Assert.Equal(x, me.transform.position.x);

            Engine.Run(0.2f);
            Assert.Equal(CharAvatar.CharacterState.RUN, me.characterState);
            Assert.True(me.isResurecting);
            Engine.Run(1.6f);
            Assert.False(me.isResurecting);
            Assert.True(me.transform.position.x > x + 5);
            NoErrors();
        }

        // ---- the rules --------------------------------------------------------------------

        string[] Track(Level prefab)
        {
            level = UnityEngine.Object.Instantiate(prefab);
            Engine.Step();
            level.GetComponent<RoadGenerator>().BuildFinish();
            var chain = (LinkedList<RoadBlock>)Get(level.GetComponent<RoadGenerator>(), "roadChain");
            string[] names = chain.Select(b => b.GetComponent<PrefabRef>() ? b.GetComponent<PrefabRef>().prefab.name : b.name).ToArray();
            UnityEngine.Object.Destroy(level.gameObject);
            Engine.Step();
            return names;
        }

        [Fact]
        public void TheSameSeedLaysTheSameTrackAndAnotherSeedAnother()
        {
            RoadBlock a = Block<RoadBlock>("A"), b = Block<RoadBlock>("B"), c = Block<RoadBlock>("C");
            Set(a, "chained", new[] { new RoadBlock.ChainInfo(b, 1), new RoadBlock.ChainInfo(c, 2) });
            Set(b, "chained", new[] { new RoadBlock.ChainInfo(a, 1), new RoadBlock.ChainInfo(c, 1) });
            Set(c, "chained", new[] { new RoadBlock.ChainInfo(a, 2), new RoadBlock.ChainInfo(b, 1) });
            Level prefab = LevelPrefab();
            Set(prefab.GetComponent<RoadGenerator>(), "roadBlocksPrefabs", new[] { a, b, c });

            string[] track = Track(prefab);
            Assert.Equal(12, track.Length);
            Assert.Equal(5, track.Distinct().Count());
            Assert.Equal(track, Track(prefab));
            PseodoRandom.SetSeed(new[] { 50, 7, 7, 7, 7, 7, 7 });
            Assert.NotEqual(track, Track(prefab));
        }

        [Fact]
        public void CoinRailsLayCoinsAlongTheirCurveAndAJoinedRailFillsTheGapFromThePreviousOne()
        {
            level = UnityEngine.Object.Instantiate(LevelPrefab());
            Live<RailCoin>(Vector3.zero, r => { r.animCurve = Curve(0, 0, 4, 0); Set(r, "spawnChance", 1f); Set(r, "linePaternOnly", true); }).Spawn(0);
            Assert.Equal(Enumerable.Range(0, 9).Select(i => new Vector3(i * 0.5f, 0, 0)), ActiveCoins());

            Live<RailCoin>(new Vector3(6, 2, 0), r => { r.animCurve = Curve(0, 0, 2, 0); Set(r, "spawnChance", 1f); }).Spawn(0);
            Vector3[] joined = ActiveCoins().Skip(9).ToArray();
            Assert.Equal(new[] { 4.5f, 5f, 5.5f, 6f, 6.5f, 7f, 7.5f, 8f }, joined.Select(p => p.x));
            Assert.Equal(new[] { 0f, 0.67f, 1.33f, 2f, 2f, 2f, 2f, 2f }, joined.Select(p => (float)Math.Round(p.y, 2)));
        }

        [Fact]
        public void AbilitiesAreRolledByWeightWithThePlaceListPreferredAndOnePickPerOwnerAtATime()
        {
            List<Ability> all = (List<Ability>)Get(abilities, "abilities");
            all[0].abilityInfo.chance = 3;
            all[1].abilityInfo.chance = 1;
            all[1].placePreferred = new[] { 10 };
            Set(abilities, "abilitiesForPlace", new List<Ability>[10]);
            abilities.BuildAbilityChances();
            Func<int, double> shields = place => Enumerable.Range(place * 1000, 600).Count(id => abilities.GetRndAbility(place, id) is Shield) / 600.0;
            Assert.InRange(shields(1), 0.18, 0.32);
            Assert.InRange(shields(PhotonNetwork.room.maxPlayers), 0.68, 0.82);

            Assert.NotNull(abilities.GetRndAbility(1, 7));
            Assert.Null(abilities.GetRndAbility(1, 7));
            Engine.Run(0.25f);
            Assert.NotNull(abilities.GetRndAbility(1, 7));
        }

        [Fact]
        public void DeathIsRefusedWhileShieldedOrImmortalButAFallStillKills()
        {
            StartRun();
            Spikes(me.transform.position).TryToHitObstacle(Body(me));
            Assert.Equal(CharAvatar.CharacterState.RUN, me.characterState);
            Engine.Run(1.6f);
            abilities.GetAbilityByID(abilities.GetAbilityID("Shield"), me.photonID);
            menu.UseAbility();
            Assert.True(me.IsShielded());
            Spikes(me.transform.position).TryToHitObstacle(Body(me));
            Assert.Equal(CharAvatar.CharacterState.RUN, me.characterState);

            GameObject respawn = new GameObject("Respawn");
            FallDownArea pit = Live<FallDownArea>(me.transform.position, f => { Set(f, "obstacleName", "Pit"); Set(f, "respawnPoint", respawn); });
            Scene.Call(pit, "OnTriggerEnter2D", Body(me));
            Assert.Equal(CharAvatar.CharacterState.DIE, me.characterState);
            Engine.Run(1.6f);
            Assert.True(me.isResurecting);
            Spikes(me.transform.position).TryToHitObstacle(Body(me));
            Assert.Equal(CharAvatar.CharacterState.RUN, me.characterState);

            Engine.Run(3f);
            Assert.False(me.IsShielded());
            Spikes(me.transform.position).TryToHitObstacle(Body(me));
            Assert.Equal(CharAvatar.CharacterState.DIE, me.characterState);
            NoErrors();
        }

        [Fact]
        public void AFallAreaWithSeveralRespawnPointsUsesThemInTurnThenItsOwnPoint()
        {
            StartRun();
            GameObject[] points = Enumerable.Range(0, 3).Select(i => new GameObject("P" + i)).ToArray();
            for (int i = 0; i < 3; i++) points[i].transform.position = new Vector3(10 * i + 10, i + 3, 0);
            FallDownAreaResArray pit = Live<FallDownAreaResArray>(Vector3.zero, f =>
            {
                Set(f, "obstacleName", "Pit");
                Set(f, "respawnPointArray", points.Take(2).ToArray());
                Set(f, "respawnPoint", points[2]);
            });
            var respawns = new List<Vector3>();
            me.onResurectEvent += id => respawns.Add(me.transform.position);
            for (int i = 0; i < 4; i++)
            {
                Scene.Call(pit, "OnTriggerEnter2D", Body(me));
                Engine.Run(1.6f);
            }
            Assert.Equal(new[] { 0, 1, 2, 2 }.Select(i => points[i].transform.position), respawns);
            NoErrors();
        }
    }
}
