using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using CS = CharAvatar.CharacterState;

namespace Game.Tests
{
    /// <summary>The race (J14–J18) from the start, on the level's track; triggers are delivered on the level's own objects.</summary>
    public class RaceTests : Scene
    {
        GameController game;
        GameMenu menu;
        CharAvatar me, bot;
        LinkedList<RoadBlock> chain;

        public RaceTests()
        {
            // A fixed seed, set before the game starts, so the level's rolls repeat from run to
            // run.
            UnityEngine.Random.InitState(3);
            StartGame();
            game = GameController.Instance;
        }

        // The seeds as the game keeps them (it never calls SetSeed), back after a test that sets its own.
        static readonly FieldInfo[] seedFields = new[] { "seeds", "upperSeed", "downSeed" }.Select(f => typeof(PseodoRandom).GetField(f, BindingFlags.Static | BindingFlags.NonPublic)).ToArray();
        static readonly object[] gameSeeds = seedFields.Select(f => f.GetValue(null)).ToArray();

        public override void Dispose()
        {
            // Put back so a test's SetSeed does not carry into the next test.
            for (int i = 0; i < seedFields.Length; i++) seedFields[i].SetValue(null, gameSeeds[i]);
            base.Dispose();
        }

        void Race()
        {
            me = RaceWithBots();
            // The first bot among the room's players is the one acted on.
            bot = PhotonController.Instance.players.Values.First(a => a.isBot);
            menu = (GameMenu)AbstractMenu.GetMenu(AbstractMenu.MenuListID.GAME);
            // The road's block chain is private, read here so tests can walk the laid blocks.
            chain = (LinkedList<RoadBlock>)Get(game.level.GetComponent<RoadGenerator>(), "roadChain");
        }

        /// <summary>The level's first object of type T on the road (by name when given).</summary>
        T Ahead<T>(string name = null) where T : Component => chain.SelectMany(b => b.GetComponentsInChildren<T>()).First(c => name == null || c.name == name);

        /// <summary>
        /// Triggers are given this child's collider, as the game's own touches would be.
        /// </summary>
        static Collider2D Body(CharAvatar avatar) => avatar.GetComponentInChildren<CharSuppColliderData>().GetComponent<Collider2D>();

        /// <summary>
        /// Sorted by x so coins compare in road order.
        /// </summary>
        static Vector3[] ActiveCoins() => CoinController.Instance.GetComponentsInChildren<Coin>().Select(c => c.transform.position).OrderBy(p => p.x).ToArray();

        /// <summary>The first block of a kind ("Block", "Rise", "Wall") on the road, once laid.</summary>
        RoadBlock Laid(string kind)
        {
            // Waits up to 6 s of play for the kind to be laid.
            RunUntil(() => chain.Any(b => b.name.Contains(kind)), 6f);
            return chain.First(b => b.name.Contains(kind));
        }

        // ---- the jobs ---------------------------------------------------------------------

        [Fact]
        public void J14_TheRoadIsLaidAheadWithItsSpawnersRecycledBehindAndEndsWithTheFinish()
        {
            Race();
            RoadGenerator road = game.level.GetComponent<RoadGenerator>();
            // After 1 s the runner is past x = 3, and the camera is within 0.1 of it.
            Engine.Run(1f);
            float x = me.transform.position.x;
            Assert.True(x > 3 && Math.Abs(x - game.GetMainCamera().transform.position.x) < 0.1f, "the runner runs, the camera follows");
            RoadBlock last = chain.Last.Value;
            Vector3 at = last.transform.position;
            Assert.True(at.x + last.BlockEndPoint.x > x + 5, "blocks are laid ahead of the runner");
            // Each block starts exactly where the one before it ends.
            Assert.All(chain.Zip(chain.Skip(1)), p => Assert.Equal(p.First.transform.position.x + p.First.BlockEndPoint.x, p.Second.transform.position.x + p.Second.BlockStartPoint.x, 0));
            Assert.Contains(ActiveCoins(), c => c == last.GetComponentInChildren<RailCoin>().transform.position);
            Assert.True(Ahead<AbilitySpawner>().gameObject.activeSelf);

            Engine.Run(7f);
            // Seven seconds on, the start block has been recycled from behind.
            Assert.DoesNotContain(chain, b => b.name.StartsWith("MeadowStart"));
            Assert.True(road.isEndRich);
            Assert.Same(road.FinishBlock, chain.Last.Value);
            Assert.True(road.FinishBlock.transform.position.x > 40);
            NoErrors();
        }

        [Fact]
        public void J15_TheRunnerClimbsAWallJumpsOnTapsLandsAndFallsOffAPlatform()
        {
            Race();
            // Run into the wall: held at its face, the runner climbs step by step to its top (3 above it).
            VerticalBlock wall = Laid("Wall").GetComponentInChildren<VerticalBlock>();
            // Waits until the runner reaches the wall's x before touching it.
            RunUntil(() => me.transform.position.x >= wall.transform.position.x, 6f);
            Collider2D col = me.GetComponent<Collider2D>();
            Call(wall, "OnTriggerEnter2D", col);
            // A stay each frame while climbing, capped at 90 frames so a stuck climb cannot loop
            // forever.
            for (int i = 0; i < 90 && me.isClimb; i++)
            {
                Call(wall, "OnTriggerStay2D", col);
                Engine.Step();
            }
            Assert.Equal(wall.transform.position + new Vector3(0, 3, 0), me.transform.position);

            CharMovement move = me.GetComponent<CharMovement>();
            var ground = new Collision2D(Ahead<Collider2D>("Ground"));
            // Touching the ground is what makes the runner grounded and able to jump.
            Call(move, "OnCollisionEnter2D", ground);
            Assert.True(me.isGroundRiched);
            float y = me.transform.position.y;
            Tap();
            Assert.Equal(CS.JUMP, me.characterState);
            Engine.Run(0.2f);
            // Each jump lifts 1.5 within 0.2 s, so two jumps give 3.
            Assert.Equal(y + 1.5f, me.transform.position.y, 2);
            Tap();
            Assert.Equal(2, me.JumpCount);
            Engine.Run(0.2f);
            Assert.Equal(y + 3f, me.transform.position.y, 2);
            Tap();
            // A third tap in the air is refused: two jumps at most.
            Assert.Equal(2, me.JumpCount);

            // The refused tap is kept for 0.2 s: landing within it jumps again.
            Call(move, "OnCollisionEnter2D", ground);
            Engine.Step();
            Assert.Equal((CS.JUMP, 1), (me.characterState, me.JumpCount));
            // 0.3 s is past the 0.2 s a refused tap is kept. This landing runs instead of jumping,
            // and the count resets.
            Engine.Run(0.3f);
            Call(move, "OnCollisionEnter2D", ground);
            Assert.Equal(CS.RUN, me.characterState);
            Assert.Equal(0, me.JumpCount);
            var platform = new Collision2D(Ahead<Collider2D>("Platform"));
            Call(move, "OnCollisionEnter2D", platform);
            // Leaving the platform without landing makes the runner fall.
            Call(move, "OnCollisionExit2D", platform);
            Engine.Run(0.3f);
            Assert.True(me.isFallDown);
            Assert.False(me.isGroundRiched);
            NoErrors();
        }

        [Fact]
        public void J16_CoinsGemsAndAnEnemySoulAddToTheRunnersTotals()
        {
            Race();
            // A x2 soul boost, so one coin is worth 2.
            new BoostsForLevel(BoostsForLevel.Type.BOOST_XSOUL, "x2", 2, 0).Integrate();
            Coin coin = CoinController.Instance.GetComponentsInChildren<Coin>().First();
            Call(coin, "OnTriggerEnter2D", Body(me));
            Assert.Equal(2, me.Souls);
            Assert.False(coin.gameObject.activeSelf);
            Engine.Run(0.8f);
            Assert.True(coin.gameObject.activeSelf, "the coin comes back");

            Gems gem = Ahead<Gems>();
            Call(gem, "OnTriggerEnter2D", Body(me));
            Assert.Equal(1, me.Gemss);
            gem.gameObject.SetActive(true);
            Assert.False(gem.gameObject.activeSelf, "a gem taken is hidden for everyone");

            // The bot dies on the obstacle and leaves its soul behind.
            Call(Ahead<ObstacleHit>(), "OnTriggerEnter2D", Body(bot));
            SoulCore soul = bot.soulResurect.GetComponentInChildren<SoulCore>();
            Call(soul, "OnTriggerEnter2D", Body(bot));
            Call(soul, "OnTriggerEnter2D", Body(me));
            Call(soul, "OnTriggerEnter2D", Body(me));
            Engine.Run(3f);
            // 2 from the coin and 20 from the soul. The bot gets none, and the second touch adds
            // nothing more.
            Assert.Equal(2 + 20, me.Souls);
            Assert.Equal(0, bot.Souls);
            NoErrors();
        }

        [Fact]
        public void J17_APickedBoxGivesATrapThatTheRunnerUsesAndThatKillsTheBotIntoTheKillFeed()
        {
            Race();
            Call(Ahead<AbilitySpawner>(), "OnTriggerEnter2D", Body(me));
            // 3 s lets the box's roll hand over the ability.
            Engine.Run(3f);
            Ability trap = me.myAbility;
            Assert.IsType<Trap>(trap);
            Assert.Same(trap.abilityInfo.icon, ((Image)Get(menu, "avatarImg")).sprite);

            menu.UseAbility();
            // Using the ability clears the slot and places the trap where the runner stands.
            Assert.Null(me.myAbility);
            Assert.True(trap.gameObject.activeSelf);
            Assert.Equal(me.transform.position, trap.transform.position);
            Call(trap, "OnTriggerEnter2D", Body(bot));
            Assert.Equal(CS.DIE, bot.characterState);
            // The kill counts for the trap's owner, and the bot's death is filed under Trap.
            Assert.Equal(1, me.charStatistic.totalKills.GetValue());
            Assert.Equal(1, bot.charStatistic.deathByAbilities["Trap"]);
            KillingStatusText line = menu.killingStatusPanel.GetComponentsInChildren<KillingStatusText>().Single();
            Assert.Equal(new[] { me.photonLobbyData.userNameText, bot.photonLobbyData.userNameText }, new[] { line.shooter.text, line.who.text });
            NoErrors();
        }

        [Fact]
        public void J17_AMagnetUsedPullsTheRailCoinItsFieldMeetsTowardsTheRunner()
        {
            Race();
            // Reseeded so the box rolls a Magnet.
            UnityEngine.Random.InitState(3);
            Call(Ahead<AbilitySpawner>(), "OnTriggerEnter2D", Body(me));
            Engine.Run(3f);
            Magnet magnet = Assert.IsType<Magnet>(me.myAbility);

            menu.UseAbility();
            // The nearest coin more than 2 ahead, so the pull must cover some distance.
            Coin coin = CoinController.Instance.GetComponentsInChildren<Coin>().Where(c => c.transform.position.x > me.transform.position.x + 2).OrderBy(c => c.transform.position.x).First();
            Call(magnet, "OnTriggerEnter2D", coin.GetComponent<Collider2D>());
            Engine.Run(0.5f);
            Assert.True(Vector3.Distance(coin.transform.position, me.transform.position) < 0.5f);
            NoErrors();
        }

        [Fact]
        public void J17_AMagnetWithoutARunSoundPlaysItsShootSoundAtTheClipsTableVolume()
        {
            Race();
            SoundController sound = SoundController.Instance;
            ((Dictionary<string, float>)Get(sound, "soundsPower"))["Clip"] = 0.5f;
            var abilitySounds = (Dictionary<string, SoundController.AbilitySound>)Get(sound, "abilitySoundMap");
            SoundController.AbilitySound magnetSounds = abilitySounds["Magnet"];
            // With no run sounds, only the shoot sound plays.
            magnetSounds.runSound = new AudioClip[0];
            abilitySounds["Magnet"] = magnetSounds;
            UnityEngine.Random.InitState(3);
            Call(Ahead<AbilitySpawner>(), "OnTriggerEnter2D", Body(me));
            Engine.Run(3f);
            Magnet magnet = Assert.IsType<Magnet>(me.myAbility);

            menu.UseAbility();
            Assert.Equal(0.5f, ((AudioSource)Get(magnet, "audioFX")).volume);
            NoErrors();
        }

        [Fact]
        public void J17_ASoulBallUsedKnocksDownTheBotItTouchesAndFliesOnReadyForTheNext()
        {
            Race();
            // The ability goes straight to the runner, with no box.
            AbilitiesController.Instance.GetAbilityByID(AbilitiesController.Instance.GetAbilityID("SoulBall"), me.photonID);
            SoulBall ball = Assert.IsType<SoulBall>(me.myAbility);
            menu.UseAbility();
            Call(ball, "OnTriggerEnter2D", Body(bot));
            Assert.Equal(CS.DIE, bot.characterState);
            // The ball stays active and its collider on after a hit.
            Assert.True(ball.gameObject.activeSelf && ball.GetComponent<Collider2D>().enabled, "the next runner it touches is met");
            NoErrors();
        }

        [Fact]
        public void J18_AnObstacleKillsTheRunnerWhoResurrectsWhereItDiedAndRunsAgain()
        {
            Race();
            // Bounds the spine's upward speed by the runner's own vertical speed, plus 1.
            float up = Math.Abs(me.GetComponent<Rigidbody2D>().velocity.y + 1);
            Call(Ahead<ObstacleHit>(), "OnTriggerEnter2D", Body(me));
            Assert.Equal(CS.DIE, me.characterState);
            // The rag doll's spine is thrown forward by the clamped die force alone.
            Assert.InRange(me.ragDoll.spine.velocity.x, 0.9f, 3f);
            Assert.InRange(me.ragDoll.spine.velocity.y, 0f, up);
            Assert.Equal(1, me.charStatistic.totalDeath.GetValue());
            Assert.Equal(1, me.charStatistic.deathByAbilities["Spikes"]);
            Assert.NotNull(me.soulResurect);
            float x = me.transform.position.x;
            Engine.Run(0.9f);
            // The body stays where it died for 0.9 s.
            Assert.Equal(x, me.transform.position.x);

            // By 1.1 s it runs again, still resurrecting.
            Engine.Run(0.2f);
            Assert.Equal(CS.RUN, me.characterState);
            Assert.True(me.isResurecting);
            Engine.Run(1.6f);
            Assert.False(me.isResurecting);
            // After 1.6 s more, resurrection is over and the runner has moved more than 5 on.
            Assert.True(me.transform.position.x > x + 5);
            NoErrors();
        }

        // ---- the rules --------------------------------------------------------------------

        [Fact]
        public void AbilitiesAreRolledByWeightWithThePlaceListPreferredAndOnePickPerOwnerAtATime()
        {
            Race();
            AbilitiesController abilities = AbilitiesController.Instance;
            List<Ability> all = (List<Ability>)Get(abilities, "abilities");
            // The ability at index 1 prefers place 10.
            all[1].placePreferred = new[] { 10 };
            // Clearing the per-place lists makes BuildAbilityChances rebuild them with the change.
            Set(abilities, "abilitiesForPlace", new List<Ability>[10]);
            abilities.BuildAbilityChances();
            // 600 rolls per place, each with a new owner id, so the one-pick-per-owner rule never
            // refuses one.
            Func<int, double> shields = place => Enumerable.Range(place * 1000, 600).Count(id => abilities.GetRndAbility(place, id) is Shield) / 600.0;
            Assert.InRange(shields(1), 0.13, 0.27);
            Assert.InRange(shields(PhotonNetwork.room.maxPlayers), 0.66, 0.8);

            Assert.NotNull(abilities.GetRndAbility(1, 7));
            // The same owner within 0.25 s gets nothing, and is served again after it.
            Assert.Null(abilities.GetRndAbility(1, 7));
            Engine.Run(0.25f);
            Assert.NotNull(abilities.GetRndAbility(1, 7));
        }

        [Fact]
        public void TheSameSeedLaysTheSameTrackAndAnotherSeedAnother()
        {
            Race();
            Level prefab = ((Level[])Get(game, "levels")).First(l => game.level.name.StartsWith(l.name));
            // A client's load of the level, its road laid to the finish.
            Func<string[]> track = () =>
            {
                // A fresh copy of the level's prefab, laid the way a client would lay it.
                RoadGenerator road = UnityEngine.Object.Instantiate(prefab).GetComponent<RoadGenerator>();
                Engine.Step();
                road.BuildFinish();
                return ((LinkedList<RoadBlock>)Get(road, "roadChain")).Select(b => b.name).ToArray();
            };
            string[] first = track();
            Assert.Equal(5, first.Distinct().Count()); // the start, the three kinds and the finish
            Assert.Equal(first, track());
            // Any other seed must give another track.
            PseodoRandom.SetSeed(new[] { 50, 7, 7, 7, 7, 7, 7 });
            Assert.NotEqual(first, track());
        }

        [Fact]
        public void ABlockAuthoredOnlyInThePreloadListChainsOnByItsOwnChains()
        {
            // The wall kind is preloaded only, the others chain to it; the wall chains on to the others alone.
            foreach (Level l in (Level[])Get(game, "levels"))
            {
                RoadGenerator gen = l.GetComponent<RoadGenerator>();
                RoadBlock[] kinds = (RoadBlock[])Get(gen, "roadBlocksPrefabs");
                // The first two kinds stay ordinary and the rest become preload-only.
                Set(gen, "roadBlocksPrefabs", kinds.Take(2).ToArray());
                Set(gen, "roadPreloadPrefabs", kinds.Skip(2).ToArray());
                // A long road, so the wall has room to appear.
                gen.defaultRoadSize = 100;
            }
            Race();
            game.level.GetComponent<RoadGenerator>().BuildFinish();
            Assert.Contains(chain, b => b.name.Contains("Wall"));
            // A wall is never followed by another wall.
            Assert.DoesNotContain(chain.Zip(chain.Skip(1)), p => p.First.name.Contains("Wall") && p.Second.name.Contains("Wall"));
        }

        [Fact]
        public void CoinRailsLayCoinsAlongTheirCurveAndAJoinedRailFillsTheGapFromThePreviousOne()
        {
            Race();
            Vector3 line = Laid("Block").GetComponentInChildren<RailCoin>().transform.position;
            Vector3 joined = Laid("Rise").GetComponentInChildren<RailCoin>().transform.position;
            Vector3[] coins = ActiveCoins();
            // The line rail: a coin each half unit along its flat curve, 5.5 long; its end is a step past its last coin.
            Assert.Equal(Enumerable.Range(0, 12).Select(i => line + new Vector3(i * 0.5f, 0, 0)), coins.Where(c => c.x >= line.x && c.x < line.x + 6));
            // The rail after it, a unit higher and 4 on, joins it: the gap is filled rising from the line's end to its own start, then it runs flat.
            Vector3 end = line + new Vector3(6, 0, 0);
            // 9 coins at eighths from the line's end to the joined rail's start, both ends
            // included.
            Assert.Equal(Enumerable.Range(0, 9).Select(i => Vector3.Lerp(end, joined, i / 8f)), coins.Where(c => c.x >= end.x && c.x <= joined.x));
            Assert.Equal(Enumerable.Range(1, 11).Select(i => joined + new Vector3(i * 0.5f, 0, 0)), coins.Where(c => c.x > joined.x && c.x <= joined.x + 5.5f));
        }

        [Fact]
        public void AJoinedRailFollowsItsOwnCurveFromItsStart()
        {
            foreach (Level l in (Level[])Get(game, "levels"))
                ((RoadBlock[])Get(l.GetComponent<RoadGenerator>(), "roadBlocksPrefabs"))[1].GetComponentInChildren<RailCoin>().animCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(5.5f, 1));
            Race();
            RailCoin rail = Laid("Rise").GetComponentInChildren<RailCoin>();
            Vector3 joined = rail.transform.position;
            // 12 coins follow the new curve from the rail's start.
            Assert.Equal(Enumerable.Range(0, 12).Select(i => joined + new Vector3(i * 0.5f, rail.animCurve.Evaluate(i * 0.5f), 0)), ActiveCoins().Where(c => c.x >= joined.x && c.x <= joined.x + 5.5f));
        }

        [Fact]
        public void DeathIsRefusedWhileShieldedOrResurrectingButAFallStillKills()
        {
            Race();
            ObstacleHit spikes = Ahead<ObstacleHit>();
            AbilitiesController.Instance.GetAbilityByID(AbilitiesController.Instance.GetAbilityID("Shield"), me.photonID);
            // The shield is used before the spikes are touched.
            menu.UseAbility();
            Assert.True(me.IsShielded());
            Call(spikes, "OnTriggerEnter2D", Body(me));
            Assert.Equal(CS.RUN, me.characterState);

            // A fall kills even while shielded.
            Call(Ahead<FallDownArea>(), "OnTriggerEnter2D", Body(me));
            Assert.Equal(CS.DIE, me.characterState);
            // 1.6 s on, the runner is resurrecting, and the spikes are refused then too.
            Engine.Run(1.6f);
            Assert.True(me.isResurecting);
            Call(spikes, "OnTriggerEnter2D", Body(me));
            Assert.Equal(CS.RUN, me.characterState);

            // After 3 s the shield is gone and the spikes kill.
            Engine.Run(3f);
            Assert.False(me.IsShielded());
            Call(spikes, "OnTriggerEnter2D", Body(me));
            Assert.Equal(CS.DIE, me.characterState);
            NoErrors();
        }

        [Fact]
        public void AFallAreaWithSeveralRespawnPointsUsesThemInTurnThenItsOwnPoint()
        {
            Race();
            FallDownArea pit = Laid("Rise").GetComponentInChildren<FallDownArea>();
            // The array's points in order, then the area's own point last.
            GameObject[] points = ((GameObject[])Get(pit, "respawnPointArray")).Append((GameObject)Get(pit, "respawnPoint")).ToArray();
            var respawns = new List<Vector3>();
            me.onResurectEvent += id => respawns.Add(me.transform.position);
            for (int i = 0; i < 4; i++)
            {
                Call(pit, "OnTriggerEnter2D", Body(me));
                Engine.Run(1.6f);
            }
            // The array's points are used in turn, then the area's own point, which is used again
            // on the fourth fall.
            Assert.Equal(new[] { 0, 1, 2, 2 }.Select(i => points[i].transform.position), respawns);
            NoErrors();
        }
    }
}
