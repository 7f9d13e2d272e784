/*
 * Exercises the lobby and race flow end to end. xUnit builds a fresh instance for each test, so
 * the constructor seeds Unity's random generator, starts the game, caches the controllers and
 * menus the tests drive, and widens the room before every test. Tests press buttons through the
 * menus' handlers, move time on with Engine.Run, Step and RunUntil, and fire trigger and collision
 * handlers directly through Call. Network checks are seen only as a marker in the log: Checks
 * counts it, and NextCheck waits on that count so a check's request can finish before the next
 * assertion.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = GameController.GameState;
using CS = CharAvatar.CharacterState;

namespace Game.Tests
{
    /// <summary>The lobby, the race start, the bots, the finish and the network test (J12, J13, J19, J20, J26),
    /// from the start through the buttons' handlers.</summary>
    public class LobbyTests : Scene
    {
        /// <summary>
        /// Read once after StartGame in the constructor. No test here restarts the game, so these
        /// stay the live objects for the whole test.
        /// </summary>
        readonly GameController game;
        readonly PhotonController photon;
        readonly LobbyMenu lobby;
        readonly GameMenu gameMenu;
        readonly EndMenu endMenu;
        readonly CharacterMenu play;

        public LobbyTests()
        {
            // Seeding before the game starts makes its random choices repeat between runs. J12's
            // count of seats taken at the countdown's end and J20's ability pickup being a Trap
            // both rest on this seed.
            UnityEngine.Random.InitState(5);
            StartGame();
            game = GameController.Instance;
            photon = PhotonController.Instance;
            lobby = (LobbyMenu)AbstractMenu.GetMenu(AbstractMenu.MenuListID.LOBBY);
            gameMenu = (GameMenu)AbstractMenu.GetMenu(AbstractMenu.MenuListID.GAME);
            endMenu = (EndMenu)AbstractMenu.GetMenu(AbstractMenu.MenuListID.END);
            play = Object.FindObjectOfType<CharacterMenu>();
            // The room-size button, from one seat to four.
            for (int i = 0; i < 3; i++) play.SetRoomSize();
        }

        /// <summary>The Play button, then the lobby until at least n seats are taken.</summary>
        void Lobby(int n = 1)
        {
            play.OnPlayPress();
            // photon.myAvatar is used as a condition, so this waits, for at most 8 seconds of game
            // time, for both n seats and the local avatar.
            RunUntil(() => photon.players.Count >= n && photon.myAvatar, 8f);
        }

        /// <summary>
        /// Only avatars flagged isBot; the local player is left out, and J12 checks that it is not
        /// a bot.
        /// </summary>
        CharAvatar[] Bots() { return photon.players.Values.Where(a => a.isBot).ToArray(); }

        /// <summary>
        /// Splitting on the marker gives one more piece than it has occurrences, so a log with no
        /// check gives 1 and a log with two checks gives 3. NextCheck only compares counts, so the
        /// offset does not matter.
        /// </summary>
        int Checks() { return log.ToString().Split("isNetworkAwailable :").Length; }

        /// <summary>Runs the game on past the next network check, then lets its request finish with the clock stopped.</summary>
        void NextCheck(float seconds)
        {
            int done = Checks();
            Engine.Run(seconds);
            // Engine.Run first moves game time on so a check comes due. This loop then steps
            // frames until a new marker is logged or 3000 tries pass, which is at least three
            // seconds of wall time. That is past the two-second timeout of the WWW stub's
            // requests, so even an unanswered request has ended by then.
            for (int i = 0; i < 3000 && Checks() == done; i++)
            {
                // A zero step keeps the game clock still while still giving the finished request's
                // callback a frame to run in.
                Engine.Step(0);
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Returns the string of the Text held in the named field of a menu or panel. A field
        /// holding anything else fails the cast, and a null field throws on .text.
        /// </summary>
        static string Label(object menu, string field) { return ((Text)Get(menu, field)).text; }

        // ---- the jobs ---------------------------------------------------------------------

        [Fact]
        public void J12_play_joins_an_online_room_and_bots_fill_the_free_seats()
        {
            play.OnPlayPress();
            Assert.True(lobby.isShow);
            // Before any frame has run, Play has already seated exactly one avatar flagged as a
            // bot. Half a second later the single seated avatar must be the local, non-bot player.
            Assert.True(photon.players.Values.Single().isBot);
            Engine.Run(0.5f);
            Assert.Equal(ClientState.Joined, PhotonNetwork.connectionStateDetailed);
            CharAvatar me = photon.players.Values.Single();
            Assert.True(me == photon.myAvatar && me.isLocalPlayer && !me.isBot);
            Assert.Equal(0, PhotonNetwork.room.customProperties["C0"]);
            Assert.Equal("Meadow", Label(lobby, "levelName"));

            // Waits up to 5 seconds of game time for the first bot, then runs one more frame
            // before the bot and the lobby labels are read.
            RunUntil(() => Bots().Length > 0, 5f);
            Engine.Step();
            CharAvatar bot = Bots()[0];
            Assert.NotNull(bot.GetComponent<CharBot>());
            Assert.NotEmpty(bot.photonLobbyData.userNameText);
            // The counter shows the seats taken over the room size, which is 4 after the
            // constructor's three SetRoomSize presses. The lobby keeps one panel per seat, hence
            // four panels.
            Assert.Equal(photon.players.Count + "/4", Label(lobby, "connectedCounterText"));
            Assert.Equal(4, ((Dictionary<int, LobbyInfoPanel>)Get(lobby, "panels")).Count);

            // The seeded run: three of the four seats are taken, so the race starts at the countdown's end.
            RunUntil(() => game.gameState != State.GAME_LOBBY, 13f);
            Assert.Equal(State.GAME_PLAY, game.gameState);
            // A lobby time of at least 12 seconds, within the 13 RunUntil allows, shows that the
            // race began when the countdown ran out rather than when the room filled.
            Assert.True((float)Get(lobby, "time") >= 12f);
            Assert.Equal(3, photon.roomSizeAtStart);
            NoErrors();
        }

        [Fact]
        public void The_lobby_toast_of_a_three_star_challenge_lights_its_third_star()
        {
            // Gives the first challenge a private starReward of 3 before Play, so the lobby's
            // toast for it is built from a three-star reward.
            Set(MTaskController.Instance.GetChallange(0), "starReward", 3f);
            play.OnPlayPress();
            // Two tenths of a second let the lobby show its toast, which it keeps in its lastMess
            // field.
            Engine.Run(0.2f);
            var stars = (GameObject[])Get(Get(lobby, "lastMess"), "stars");
            Assert.Equal(new[] { false, false, true }, stars.Select(s => s.activeSelf));
        }

        [Fact]
        public void J13_run_with_bots_loads_the_chosen_track_counts_down_and_starts_the_race()
        {
            // The saved Race value chooses the track: with 2 the level loaded is Forest, and after
            // the start the saved value is 3, one more than set here.
            PlayerPrefs.SetInt("Race", 2);
            // Starting from 20 trophies, the checks below expect 15 after the start, both in
            // PlayerInfo and in the value IntEnc stores under trophy. The start therefore takes a
            // stake of 5.
            PlayerInfo.Instance.trophy = 20;
            Lobby(2);
            lobby.RunWithBots();
            // RunWithBots switches to offline mode and starts the race at once, without waiting
            // for the lobby's countdown.
            Assert.True(PhotonNetwork.offlineMode);
            Assert.Equal(State.GAME_PLAY, game.gameState);
            Assert.Equal("Forest", game.level.SceneName);
            Assert.True(gameMenu.isShow);
            Assert.Equal(CS.IDLE, photon.myAvatar.characterState);

            // The countdown, then up to 50 polls more waiting for the room's missing runners.
            Engine.Run(3f);
            // 3 seconds in, the local runner is still idle; by 6.5 seconds in total it runs, and
            // no seated avatar is left idle.
            Assert.Equal(CS.IDLE, photon.myAvatar.characterState);
            Engine.Run(3.5f);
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
            Engine.Run(1f);
            // Landing on the collider named Ground is simulated by calling the movement's private
            // collision handler. After it the bot must be running with a jump count of 0, so the
            // jump below is caused by the spikes alone.
            Call(bot.GetComponent<CharMovement>(), "OnCollisionEnter2D", new Collision2D(game.level.GetComponentsInChildren<Collider2D>().First(c => c.name == "Ground")));
            Assert.Equal((CS.RUN, 0), (bot.characterState, bot.JumpCount));
            StimulatorHolder senses = bot.GetComponentInChildren<StimulatorHolder>();
            ObstacleHit spikes = game.level.GetComponentsInChildren<ObstacleHit>().First();
            // The first spike obstacle is moved half a unit ahead of the bot and handed to its
            // center stimulator as if it had entered the trigger. Two frames later the bot must
            // have jumped.
            spikes.transform.position = bot.transform.position + new Vector3(0.5f, 0, 0);
            Call(senses.centerStimulator, "OnTriggerEnter2D", spikes.GetComponent<Collider2D>());
            Engine.Step();
            Engine.Step();
            Assert.True(bot.JumpCount > 0);

            // GetCameraRailY gives the rail's height at the bot's x. A bot dropped 60 units below
            // it must be back above the rail after a single frame.
            float rail = game.GetMainCamera().GetCameraRailY(bot.transform.position.x);
            bot.transform.position = new Vector3(bot.transform.position.x, rail - 60, 0);
            Engine.Step();
            Assert.True(bot.transform.position.y > rail);
            NoErrors();
        }

        /// <summary>The whole session: lobby with bots, the race with a coin, a gem, a trap on a bot, a death
        /// and a resurrection, the finish places and rewards, the results, the next run's lobby and back.</summary>
        [Fact]
        public void J20_a_whole_session_from_play_through_the_race_and_results_back_to_the_main_menu()
        {
            // The final trophy check expects 50 plus GetTropy for the local finish place, whatever
            // the start took as its stake.
            PlayerInfo.Instance.trophy = 50;
            RaceWithBots();
            CharAvatar me = photon.myAvatar;
            // The local avatar's support collider; the coin, the gem, the ability spawner and the
            // spikes are all triggered against it.
            Collider2D body = me.GetComponentInChildren<CharSuppColliderData>().GetComponent<Collider2D>();
            Call(CoinController.Instance.GetComponentsInChildren<Coin>().First(), "OnTriggerEnter2D", body);
            Call(game.level.GetComponentsInChildren<Gems>().First(), "OnTriggerEnter2D", body);
            Call(game.level.GetComponentsInChildren<AbilitySpawner>().First(), "OnTriggerEnter2D", body);
            // Three seconds let the picked-up ability arrive; with this test's seed it is a Trap.
            Engine.Run(3f);
            Ability trap = Assert.IsType<Trap>(me.myAbility);
            CharAvatar bot = Bots()[0];
            gameMenu.UseAbility();
            // The trap is used and its trigger fired on the first bot, then the local player runs
            // into spikes. Both end up dead, which later shows as one kill and one death on the
            // player's stats panel.
            Call(trap, "OnTriggerEnter2D", bot.GetComponentInChildren<CharSuppColliderData>().GetComponent<Collider2D>());
            Call(game.level.GetComponentsInChildren<ObstacleHit>().First(), "OnTriggerEnter2D", body);
            Assert.Equal((CS.DIE, CS.DIE), (me.characterState, bot.characterState));
            // Three seconds later the local player must be running again.
            Engine.Run(3f);
            Assert.Equal(CS.RUN, me.characterState);
            RunUntil(() => me.charPanel.GetComponentInChildren<StatFinPanel>(), 20f);

            // The room's fp property must list photon IDs in finish order. The places must be
            // exactly 1 to n with no gap or repeat; for three runners, sorted, they are 1, 2 and
            // 3.
            int[] order = photon.players.Values.OrderBy(a => a.finishPlace).Select(a => a.photonID).ToArray();
            Assert.Equal(order, (int[])PhotonNetwork.room.customProperties["fp"]);
            Assert.Equal(Enumerable.Range(1, photon.players.Count), photon.players.Values.Select(a => a.finishPlace).OrderBy(p => p));
            Assert.Equal(50 + game.GetTropy(me.finishPlace), (int)PlayerInfo.Instance.trophy);
            // The coin adds one soul and the gem one gem to the start's 1000 souls and 5 gems.
            Assert.Equal((1, 1), ((int)PlayerInfo.Instance.souls - 1000, (int)PlayerInfo.Instance.gems - 5));
            StatFinPanel stats = me.charPanel.GetComponentInChildren<StatFinPanel>();
            Assert.Equal(("1", "1"), (Label(stats, "kills"), Label(stats, "death")));

            // ToFinishMenu ends the race: after a tenth of a second the end menu shows, the state
            // is already GAME_MAIN_MENU, the level is gone and no avatar is seated.
            gameMenu.ToFinishMenu();
            Engine.Run(0.1f);
            Assert.True(endMenu.isShow);
            Assert.Equal(State.GAME_MAIN_MENU, game.gameState);
            Assert.True(game.level == null && photon.players.Count == 0);

            // From the end menu the player rejoins a room within half a second.
            endMenu.ToLobby();
            Engine.Run(0.5f);
            Assert.True(lobby.isShow);
            Assert.Equal(ClientState.Joined, PhotonNetwork.connectionStateDetailed);

            lobby.ToMainMenu();
            // Leaving the lobby asks for confirmation in the Warning2 pop-up, whose OK handler is
            // pressed here so the exit goes through.
            PopUpController.Instance.GetComponentsInChildren<PopUp>().Single(p => p.name == "Warning2").OkBtnPress();
            Engine.Run(0.5f);
            Assert.True(AbstractMenu.GetMainMenu().isShow);
            Assert.Equal(State.GAME_MAIN_MENU, game.gameState);
            Assert.Empty(photon.players);
            NoErrors();
        }

        [Fact]
        public void J26_the_lobby_polls_the_page_and_seats_no_more_bots_once_the_network_is_gone()
        {
            Lobby();
            // The first check comes due within 1.1 seconds of game time and finds the page
            // answering.
            NextCheck(1.1f);
            Assert.True(photon.networkTest.isNetworkAwailable);
            NothingAnswers();
            // After NothingAnswers, the next check, 3.1 seconds on, marks the network unavailable.
            NextCheck(3.1f);
            Assert.False(photon.networkTest.isNetworkAwailable);
            // Once the network is marked gone, six more seconds must seat nobody new.
            int seated = photon.players.Count;
            Engine.Run(6f);
            Assert.Equal(seated, photon.players.Count);
            NoErrors();
        }

        // ---- the rules --------------------------------------------------------------------

        [Fact]
        public void A_room_short_of_runners_waits_for_the_countdown_end_and_trophies_count_the_runners_at_the_start()
        {
            // Nothing answers, so the lobby seats no bot once the first check fails.
            NothingAnswers();
            play.OnPlayPress();
            // Called with true right after Play and, further down, with false after the failed
            // check; neither starts a race while only the local player is seated.
            photon.CheckIfWeCanStartLevel(true);
            Assert.Equal(State.GAME_LOBBY, game.gameState);
            NextCheck(1.1f);
            Assert.False(photon.networkTest.isNetworkAwailable);
            photon.CheckIfWeCanStartLevel(false);
            Assert.Equal(State.GAME_LOBBY, game.gameState);

            RunUntil(() => game.gameState != State.GAME_LOBBY, 13f);
            Assert.Equal(State.GAME_PLAY, game.gameState);
            Assert.True((float)Get(lobby, "time") >= 12f);
            // Only the local player was seated when the countdown ran out.
            Assert.Equal(1, photon.roomSizeAtStart);
            // Trophies count the runners at the start: 5 for each behind, less 5 for each below 3rd past 4; 0 gives 2.
            Assert.Equal(-5, game.GetTropy(1));
            // roomSizeAtStart is set directly so GetTropy can be checked for other room sizes
            // without running more races.
            photon.roomSizeAtStart = 4;
            Assert.Equal(new[] { 10, 5, 2, -5 }, new[] { 1, 2, 3, 4 }.Select(game.GetTropy));
            photon.roomSizeAtStart = 8;
            Assert.Equal(-10, game.GetTropy(5));
        }

        [Fact]
        public void A_player_with_fewer_trophies_than_the_stake_gets_back_only_what_the_start_took()
        {
            // With 3 trophies against the start's stake of 5 (as J13 shows), the start can take
            // only 3, leaving 0.
            PlayerInfo.Instance.trophy = 3;
            CharAvatar me = RaceWithBots();
            Assert.Equal(0, (int)PlayerInfo.Instance.trophy);
            // The bot runs into spikes, so the player finishes first.
            Call(game.level.GetComponentsInChildren<ObstacleHit>().First(), "OnTriggerEnter2D", Bots()[0].GetComponentInChildren<CharSuppColliderData>().GetComponent<Collider2D>());
            // Waits up to 20 seconds for the local finish.
            RunUntil(() => me.isFinished, 20f);
            Assert.Equal(1, me.finishPlace);
            // The finish pays back the 3 the start took plus first place's share, not 5 plus it.
            Assert.Equal(3 + game.GetTropy(1), (int)PlayerInfo.Instance.trophy);
            NoErrors();
        }

        [Fact]
        public void A_random_bot_gives_its_seat_up_but_never_the_player()
        {
            Lobby(3);
            int seated = photon.players.Count;
            // RemoveRndBot frees one seat per call; the count is checked after a frame.
            photon.RemoveRndBot();
            Engine.Step();
            Assert.Equal(seated - 1, photon.players.Count);
            while (photon.HaveBoot()) photon.RemoveRndBot();
            // One more call once HaveBoot reports no bot left must not remove the local player.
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
            // The leaving runner gets 2 kills and 1 death, so the bot that stands in can be
            // checked for showing them.
            gone.charStatistic.totalKills = 2;
            gone.charStatistic.totalDeath = 1;
            // Destroying the finished bot's object stands for its player leaving. After a frame, a
            // bot with the same photonLobbyData must hold its place.
            Object.Destroy(gone.gameObject);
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
            photon.ccuMode = true;
            Lobby();
            RunUntil(() => game.gameState == State.GAME_PLAY, 13f);
            NothingAnswers();
            // Up to three checks, 3.1 seconds apart, are allowed for the failure to take effect;
            // the loop stops as soon as the game leaves GAME_PLAY.
            for (int i = 0; i < 3 && game.gameState == State.GAME_PLAY; i++) NextCheck(3.1f);
            Assert.Equal(State.GAME_MAIN_MENU, game.gameState);
            Assert.True(photon.offlineMode);
            Assert.Empty(photon.players);
            // PeerCreated is the Photon client's state before any connection, so the client ends
            // up fully disconnected, not merely offline.
            Assert.Equal(ClientState.PeerCreated, PhotonNetwork.connectionStateDetailed);
        }
    }
}
