// "0_InitMenu"'s race half: the lobby, race and results menus, the levels with their tracks, the race's
// managers, and the resources a race loads (avatar panel, souls, coins, abilities, pop-ups). Blank
// placeholders for art; every behaviour is the game's own.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the race side of the menu scene in code: RegisterRace registers the prefabs a race
    /// loads by path in Resources (character panel, soul fly and soul, bot sensors, coin and three
    /// pop-ups), while BuildRace fills the GameController with three levels, adds the tap and
    /// abilities controllers, and returns the lobby, game and end menus in that order. Each ability
    /// made through Ability is also registered under "Abilities/AbilitiesHolder/" when BuildRace
    /// runs. LevelPrefab gives each level three road block kinds. Each block is chained to the
    /// other two with weights 1 and 2, so block 1 chains to blocks 0 and 2. Each level also gets a
    /// start block and a finish block with four place rails.
    /// </summary>
    static void RegisterRace()
    {
        GameObject panel = Engine.NewPrefab("CharPanel");
        panel.AddComponent<RectTransform>();
        panel.AddComponent<CanvasGroup>();
        Resources.Register("CharPanel", Blank(panel.AddComponent<CharPanel>()));
        SoulFly fly = Engine.NewPrefab("SoulFly").AddComponent<SoulFly>();
        Set(fly, "ps", new ParticleSystem[0]);
        Set(fly, "flyCurves", new[] { Line(1) });
        Resources.Register("SoulFly", fly);
        SoulResurect soul = Engine.NewPrefab("Soul").AddComponent<SoulResurect>();
        Set(soul, "ps", new ParticleSystem[0]);
        SoulCore core = Add<SoulCore>(soul.gameObject, "Core");
        core.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        MeshRenderer coreRenderer = core.gameObject.AddComponent<MeshRenderer>();
        coreRenderer.sharedMaterial = new Material((Shader)null);
        Set(soul, "soulCore", core);
        Set(soul, "coreRenderer", coreRenderer);
        Resources.Register("Soul", Blank(soul));
        StimulatorHolder stimuls = Engine.NewPrefab("StimulsHolder").AddComponent<StimulatorHolder>();
        stimuls.topStimulator = Add<BotStimulator>(stimuls.gameObject, "Top");
        stimuls.centerStimulator = Add<BotStimulator>(stimuls.gameObject, "Center");
        stimuls.bottomStimulator = Add<BotStimulator>(stimuls.gameObject, "Bottom");
        foreach (BotStimulator sense in new[] { stimuls.topStimulator, stimuls.centerStimulator, stimuls.bottomStimulator }) sense.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        Resources.Register("StimulsHolder", stimuls);
        Coin coin = Engine.NewPrefab("Coin").AddComponent<Coin>();
        coin.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        Resources.Register("Coins/CoinsHolder/Coin", coin);
        Resources.Register("PopUps/Warning", Blank(Engine.NewPrefab("Warning").AddComponent<PopUp>(), "myAnimation"));
        Resources.Register("PopUps/Warning2", Blank(Engine.NewPrefab("Warning2").AddComponent<PopUp>(), "myAnimation"));
        Resources.Register("PopUps/RaceEndPopUp", Blank(Engine.NewPrefab("RaceEndPopUp").AddComponent<TimerPopUp>(), "myAnimation"));
    }

    /// <summary>The race's managers and the lobby, race and results menus (returned in that order).</summary>
    static AbstractMenu[] BuildRace(GameObject root, Transform menus, GameController game)
    {
        Set(game, "levels", new[] { LevelPrefab("Meadow"), LevelPrefab("Forest"), LevelPrefab("Mountains") });
        Add<TapController>(root, "TapController").gameObject.AddComponent<TouchLocalController>();
        AbilitiesController abilities = Add<AbilitiesController>(root, "AbilitiesController");
        Set(abilities, "AbilityPickTrailPrefab", Engine.NewPrefab("PickTrail").AddComponent<AbilityPickTrail>());
        Set(abilities, "enemySoulPickTrailPrefab", Engine.NewPrefab("SoulTrail").AddComponent<SoulEnemyPickTrail>());
        Set(abilities, "abilities", new List<Ability> { Ability<Trap>("Trap", 3, true), Ability<Shield>("Shield", 1, false), Ability<Magnet>("Magnet", 1, false), Ability<SoulBall>("SoulBall", 0, true) });

        LobbyMenu lobby = Blank(UI<LobbyMenu>(menus.gameObject, "LobbyMenu"));
        Set(lobby, "menuID", AbstractMenu.MenuListID.LOBBY);
        lobby.lobbyInfoPanelPrefab = Blank(UI<LobbyInfoPanel>(Engine.NewPrefab("LobbyCards"), "LobbyCard"));
        Set(lobby, "difficultColors", new[] { Color.green, Color.yellow, Color.red });
        TopPopChallangeMess mess = Blank(UI<TopPopChallangeMess>(Engine.NewPrefab("ChallangeMess"), "ChallangeMess"));
        mess.gameObject.AddComponent<Animator>();
        // The lobby's challenge toast, with its three stars.
        mess.canShowinLobby = true;
        Set(mess, "stars", Many(3, i => Child(mess, "Star" + i)));
        Set(mess, "starsImg", Many(3, i => UI<Image>(mess.gameObject, "StarImg" + i)));
        Set(lobby, "messprefab", mess);

        GameMenu hud = UI<GameMenu>(menus.gameObject, "GameMenu");
        Set(hud, "menuID", AbstractMenu.MenuListID.GAME);
        hud.gameObject.AddComponent<Animator>();
        Image ability = UI<Image>(hud.gameObject, "AbilityButton");
        ability.gameObject.AddComponent<Button>();
        Set(hud, "avatarImg", ability);
        Set(hud, "jumps", new[] { new Sprite(), new Sprite() });
        Set(hud, "finishPanel", Blank(UI<FinishPanel>(hud.gameObject, "FinishPanel")));
        Set(hud, "animCountPanels", Many(3, i => Blank(UI<AnimCount>(hud.gameObject, "Count" + i))));
        foreach (string f in new[] { "startCountdown", "endLevelCountdown" })
        {
            StartCountdown countdown = Blank(UI<StartCountdown>(hud.gameObject, f));
            countdown.gameObject.AddComponent<AudioSource>();
            Set(hud, f, countdown);
        }
        hud.statFinPanel = Blank(UI<StatFinPanel>(Engine.NewPrefab("StatFins"), "StatFin"));
        KillingStatusText line = Blank(UI<KillingStatusText>(Engine.NewPrefab("KillLines"), "KillLine"));
        line.gameObject.AddComponent<CanvasGroup>();
        line.statusColors = new Color[3];
        hud.killingStatusPanel = UI<KillingStatusPanel>(hud.gameObject, "KillingStatusPanel");
        Set(hud.killingStatusPanel, "textPrefab", line);
        Blank(hud);

        EndMenu end = Blank(UI<EndMenu>(menus.gameObject, "EndMenu"));
        Set(end, "menuID", AbstractMenu.MenuListID.END);
        return new AbstractMenu[] { lobby, hud, end };
    }

    static AnimationCurve Line(float end)
    {
        return new AnimationCurve(new Keyframe(0, 0), new Keyframe(end, end));
    }

    static T Ability<T>(string name, int chance, bool kill) where T : Ability
    {
        GameObject go = Engine.NewPrefab(name);
        go.AddComponent<PhotonView>();
        go.AddComponent<AbilitySync>();
        go.AddComponent<CircleCollider2D>().isTrigger = true;
        go.AddComponent<Animator>();
        T a = go.AddComponent<T>();
        a.abilityInfo = new Ability.AbilityInfo { name = name, chance = chance, icon = new Sprite() };
        a.isKill = kill;
        a.placePreferred = new int[0];
        Set(a, "spriteRenderer", go.AddComponent<SpriteRenderer>());
        Resources.Register("Abilities/AbilitiesHolder/" + name, go);
        return a;
    }

    /// <summary>A level: its road of three block kinds chained to each other by chance (each with the ground, a platform, coins, a gem,
    /// an ability box, spikes and a pit; the second's coins blend on from the rail before and its pit has respawn points, the third
    /// has a climbable wall), and the finish block (the Finish with four place rails and the finish line).</summary>
    static Level LevelPrefab(string name)
    {
        RoadBlock[] blocks = Many(3, kind => Road(name + new[] { "Block", "Rise", "Wall" }[kind], kind));
        for (int i = 0; i < 3; i++)
            Set(blocks[i], "chained", Many(2, j => new RoadBlock.ChainInfo(blocks[j < i ? j : j + 1], j + 1)));

        FinishBlock finishBlock = Block<FinishBlock>(name + "Finish");
        finishBlock.finish = Add<Finish>(finishBlock.gameObject, "Finish");
        Set(finishBlock.finish, "placeRail", Many(4, i =>
        {
            RailFinish place = Add<RailFinish>(finishBlock.gameObject, "Place" + i);
            place.animCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(2, 0), new Keyframe(4, 0));
            return place;
        }));
        Set(finishBlock.finish, "cameraClampPos", finishBlock.transform);
        Add<FinishCollider>(finishBlock.gameObject, "FinishLine");

        Level level = Engine.NewPrefab(name).AddComponent<Level>();
        Set(level, "sceneName", name);
        RoadGenerator road = level.GetComponent<RoadGenerator>();
        Set(road, "roadBlocksPrefabs", blocks);
        Set(road, "roadPreloadPrefabs", new RoadBlock[0]);
        Set(road, "startPrefab", Block<RoadBlock>(name + "Start"));
        Set(road, "finishPrefab", finishBlock);
        Set(road, "defaultPrefab", blocks[0]);
        Set(road, "roadCellFlow", level.gameObject.AddComponent<RoadCellFlow>());
        road.defaultRoadSize = 40;
        Set(level.GetComponent<BackEnvPool>(), "backEnvObjects", new BackEnvObject[0]);
        Set(level.GetComponent<BackEnvPool>(), "backEnvSets", new BackEnvSet[0]);
        return level;
    }

    static RoadBlock Road(string name, int kind)
    {
        RoadBlock block = Block<RoadBlock>(name);
        Add<BoxCollider2D>(block.gameObject, "Ground");
        BoxCollider2D platform = Add<BoxCollider2D>(block.gameObject, "Platform");
        platform.transform.localPosition = new Vector3(6, 2, 0);
        platform.gameObject.layer = LayerMask.NameToLayer("BackGroundPlate");
        RailCoin rail = Add<RailCoin>(block.gameObject, "Coins");
        rail.transform.localPosition = new Vector3(2, kind == 0 ? 1 : 2, 0);
        rail.animCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(5.5f, 0));
        Set(rail, "linePaternOnly", kind == 0);
        AbilitySpawner box = Add<AbilitySpawner>(block.gameObject, "AbilityBox");
        box.transform.localPosition = new Vector3(5, 1, 0);
        Obstacles spikes = Add<Obstacles>(block.gameObject, "Spikes");
        spikes.transform.localPosition = new Vector3(7, 0, 0);
        Set(spikes, "obstacleName", "Spikes");
        ObstacleHit hit = Add<ObstacleHit>(spikes.gameObject, "Hit");
        hit.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        Set(hit, "obstacle", spikes);
        foreach (EnvObject e in new EnvObject[] { rail, box, spikes }) Set(e, "spawnChance", 1f);
        Set(block, "envObjects", new EnvObject[] { rail, box, spikes });
        Gems gem = Add<Gems>(block.gameObject, "Gem");
        gem.transform.localPosition = new Vector3(4, 1, 0);
        gem.cost = 1;
        gem.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        FallDownArea pit = kind == 1 ? Add<FallDownAreaResArray>(block.gameObject, "Pit") : Add<FallDownArea>(block.gameObject, "Pit");
        pit.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        pit.transform.localPosition = new Vector3(9, -3, 0);
        Set(pit, "obstacleName", "Pit");
        Set(pit, "respawnPoint", Child(block.transform, "Respawn"));
        if (kind == 1) Set(pit, "respawnPointArray", Many(2, i => { GameObject p = Child(block.transform, "Respawn" + i); p.transform.localPosition = new Vector3(6 + 2 * i, 3 - i, 0); return p; }));
        if (kind == 2)
        {
            VerticalBlock wall = Add<VerticalBlock>(block.gameObject, "Wall");
            wall.transform.localPosition = new Vector3(8, 0, 0);
            wall.gameObject.layer = LayerMask.NameToLayer("Effectors");
            BoxCollider2D side = wall.gameObject.AddComponent<BoxCollider2D>();
            side.size = new Vector2(2, 4);
            side.isTrigger = true;
            Set(wall, "borderEnd", new Vector2(0, 3));
            Set(wall, "climbCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 1)));
        }
        return block;
    }

    static T Block<T>(string name) where T : RoadBlock
    {
        T block = Engine.NewPrefab(name).AddComponent<T>();
        Set(block, "chained", new RoadBlock.ChainInfo[0]);
        Set(block, "envObjects", new EnvObject[0]);
        return block;
    }
}
