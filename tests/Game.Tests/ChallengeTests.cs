using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;
using P = MTask.MParram;

namespace Game.Tests
{
    /// <summary>Challenges, stars and level rewards, daily rewards (J9, J10, J11).</summary>
    public class ChallengeTests : Scene
    {
        // The starter chain's task templates (MTaskController.cs:52-83): prefabs under Resources "Tasks",
        // named as the chain names them, with their task type, event and a distinct loadID.
        static readonly (string name, Type type, P p)[] TaskTemplates =
        {
            ("MakeJumpsTask", typeof(MTask), P.jumps), ("UseAbilityTask", typeof(MTask), P.useAbility),
            ("CollectSoulTask", typeof(MTask), P.collectSoul), ("FinishWithTask", typeof(MEndWithTask), P.finishWith),
            ("FinishRounds", typeof(MTask), P.finishRounds), ("MakeDoubleJumpsTask", typeof(MTask), P.doubleJumps),
            ("RunWithAnotherHaircut", typeof(MRunWithDifferentHair), P.runWAHC), ("DoKillsTask", typeof(MTask), P.doKills),
            ("CollectAbilityTask", typeof(MTask), P.collectAbility), ("CollectGemsTask", typeof(MTask), P.gems),
            ("JumpAboveObstacleTask", typeof(MAboveObstacleTask), P.jumpAbove), ("CollectEnemySoulTask", typeof(MTask), P.enemySoul),
            ("CollectTrophy", typeof(MTask), P.trophy), ("JumpAboveEnemyTask", typeof(MAboveEnemyTask), P.jumpEnemy),
            ("WinRounds", typeof(MTask), P.winRounds), ("DoDiesTask", typeof(MTask), P.doDies),
            ("MRunWithSkinPartTask", typeof(MRunWithSkinPartTask), P.runWithSkinPart), ("WinRoundsinRow", typeof(MTask), P.winInRow),
            ("TotalTrophy", typeof(MTask), P.totalTrophy), ("DoKillsTaskWith", typeof(MHitEnemyWith), P.doKillsWith),
            ("CollectBigBoostTask", typeof(MTask), P.bigSoul),
        };

        MTaskController tasks;
        PlayerInfo player;

        public ChallengeTests()
        {
            WWW.redirectHost = "127.0.0.1";
            Advertisement.SetTestAdReady(false);
            Boot();
        }

        public override void Dispose()
        {
            Advertisement.SetTestAdReady(false);
            base.Dispose();
        }

        static void RegisterTasks()
        {
            for (int i = 0; i < TaskTemplates.Length; i++)
            {
                MTask t = (MTask)Engine.NewPrefab(TaskTemplates[i].name).AddComponent(TaskTemplates[i].type);
                t.mparram = TaskTemplates[i].p;
                t.loadID = i;
                t.isGeneric = !(t is MRunWithSkinPartTask || t is MHitEnemyWith); // these need a catalogue of parts and abilities
                Set(t, "message", TaskTemplates[i].name + " {0}");
                if (t is MEndWithTask || t is MAboveObstacleTask)
                    Set(t, "messPerSecondParram", new[] { "with 0", "with 1", "with 2", "with 3", "with 4", "with 5" });
                Resources.Register("Tasks/" + t.name, t.gameObject);
            }
            MSubCharacter sub = Engine.NewPrefab("AsCharacter").AddComponent<MSubCharacter>();
            sub.MSubParamName = "character";
            sub.message = "as {0}";
            sub.loadID = 0;
            Resources.Register("SubTasks/AsCharacter", sub.gameObject);
        }

        // The menu scene's part the jobs use: the managers, the pop-ups (LevelSetting, PopUpLvlCompleted,
        // DailyPopUp, Warning3), the reward icons and a one-character catalogue with the "Dress00" outfit.
        void Boot()
        {
            typeof(MReward).GetField("prefabs", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            AvatarController avatars = Engine.NewPrefab("AvatarController").AddComponent<AvatarController>();
            avatars.charAvatars = new[] { new AvatarController.CharShopInfo(true) { defaultViewCharacter = "Runner" } };
            Resources.Register("Avatar/AvatarController", avatars);
            RegisterTasks();
            RegisterPopUps();

            GameObject root = new GameObject("Menu");
            root.SetActive(false);
            Add<ServerTiming>(root);
            Set(Add<SkinController>(root), "skinsList", new List<SkinController.SkinInfo>
            {
                new SkinController.SkinInfo { skinName = "Dress00", skinParts = new List<SkinController.SkinPartInfo>(), shopInfo = new AvatarController.ShopInfo { name = "Dress00" } }
            });
            Blank(Add<GUIController>(root));
            Blank(Add<SoundController>(root));
            PopUpLevelSetting levels = Blank(Add<PopUpLevelSetting>(root, "LevelSetting"));
            levels.gameObject.AddComponent<Canvas>();
            levels.gameObject.SetActive(false);
            Set(levels, "challangePrefab", Blank(Engine.NewPrefab("ChallangePanel").AddComponent<ChallangePanel>()));
            ((ChallangePanel)Get(levels, "challangePrefab")).gameObject.AddComponent<CanvasGroup>();
            Set(Add<PopUpController>(root), "scenePopUps", new PopUp[] { levels });
            Add<CommercialController>(root);
            TopPopMess toast = Blank(Engine.NewPrefab("Toast").AddComponent<TopPopMess>());
            toast.gameObject.AddComponent<Animator>();
            Set(Add<TopPopMessGenerator>(root), "messBases", new[] { toast });
            tasks = Add<MTaskController>(root);
            player = Add<PlayerInfo>(root);
            Set(player, "levelCostCurve", new AnimationCurve(new Keyframe(0, 3), new Keyframe(100, 3)));
            root.SetActive(true);
            Engine.Step();
        }

        static void RegisterPopUps()
        {
            Resources.Register("PopUps/PopUpLvlCompleted", Blank(Engine.NewPrefab("PopUpLvlCompleted").AddComponent<PopUpLvlCompleted>()));
            Resources.Register("PopUps/Warning3", Engine.NewPrefab("Warning3").AddComponent<PopUp>());
            foreach (MReward.Type type in new[] { MReward.Type.SOUL, MReward.Type.GEMS, MReward.Type.TROPHY })
            {
                RewardPanel icon = Blank(Engine.NewPrefab("Reward" + type).AddComponent<RewardPanel>());
                icon.type = type;
                Resources.Register("Rewards/" + type, icon);
            }
            DailyPanel day = Blank(Engine.NewPrefab("DailyPanel").AddComponent<DailyPanel>());
            day.collectBtn.image = day.collectBtn.gameObject.AddComponent<Image>();
            DailyPopUp daily = Blank(Engine.NewPrefab("DailyPopUp").AddComponent<DailyPopUp>());
            Set(daily, "dailyPanel", day);
            Button collect = (Button)Get(daily, "collectBtn");
            collect.image = collect.gameObject.AddComponent<Image>();
            Resources.Register("PopUps/DailyPopUp", daily);
        }

        // Blank placeholders for the missing art and UI: each unset serialized field of an engine type gets an
        // empty object (a UI child for components and GameObjects; five of them for an empty array). A pop-up's own
        // PopUp fields stay unset, so it opens and closes without animation.
        static T Blank<T>(T c) where T : Component
        {
            c.gameObject.AddComponent<RectTransform>();
            for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(PopUp); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || ft.Assembly != typeof(GameObject).Assembly || ft.IsAbstract || !typeof(UnityEngine.Object).IsAssignableFrom(ft))
                        continue;
                    if (!f.FieldType.IsArray)
                    {
                        if (f.GetValue(c) == null) f.SetValue(c, Make(c, ft, f.Name));
                    }
                    else if (((Array)f.GetValue(c)).Length == 0)
                    {
                        Array a = Array.CreateInstance(ft, 5);
                        for (int i = 0; i < 5; i++) a.SetValue(Make(c, ft, f.Name + i), i);
                        f.SetValue(c, a);
                    }
                }
            return c;
        }

        static object Make(Component owner, Type type, string name)
        {
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
                return Activator.CreateInstance(type, true);
            GameObject go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            return type == typeof(GameObject) ? go : (object)go.AddComponent(type);
        }

        List<IMChallange> Challenges()
        {
            var list = new List<IMChallange>();
            for (int i = 0; i < tasks.GetChallangeCount(); i++) list.Add(tasks.GetChallange(i));
            list.Sort((a, b) => a.taskRef.loadID.CompareTo(b.taskRef.loadID));
            return list;
        }

        static string Names(List<IMChallange> list)
        {
            return string.Join(",", list.ConvertAll(c => c.taskRef.name.Replace("(Clone)", "") + c.GetValue() + "/" + c.GetLimmit()));
        }

        void Restart()
        {
            Engine.Reset();
            Boot();
        }

        [Fact]
        public void J10_ChallengesAreBuiltFromTheStarterChainProgressCompleteAndAreSaved()
        {
            Assert.Equal("MakeJumpsTask0/20,UseAbilityTask0/5,CollectSoulTask0/600", Names(Challenges()));
            Assert.Equal(3, SPlayerPrefs.GetInt("preDefTaskPointer"));
            for (int i = 0; i < 20; i++) tasks.AddMData(new MParameter(P.jumps, 1));
            tasks.AddMData(new MParameter(P.collectSoul, 250));
            Assert.True(Challenges()[0].isCompleted);
            Assert.Equal(1f, player.stars);
            tasks.OnEndRound();

            Restart();
            Assert.Equal("UseAbilityTask0/5,CollectSoulTask250/600,FinishWithTask0/1", Names(Challenges()));
            Assert.Equal(4, SPlayerPrefs.GetInt("preDefTaskPointer"));
            Assert.Equal(1f, player.stars);
        }

        // The time check DailyPanel.Collect and BreakDayChain start (J25): frames run, at about the wall clock's pace,
        // until its reply came.
        static void AwaitServerTime()
        {
            var clock = Stopwatch.StartNew();
            do { System.Threading.Thread.Sleep(5); Engine.Step(); } while (Get(ServerTiming.Instance, "timeReciveCallback") != null && clock.ElapsedMilliseconds < 3000);
        }

        [Fact]
        public void J9_FirstDailyRewardOpensHalfADayLaterAndCollectPaysIt()
        {
            Engine.Run(1f);
            Assert.False(PopUpController.Instance.IsPopUpActive("DailyPopUp"));
            var daily = (DailyPopUp)PopUpController.Instance.ShowPopUp("DailyPopUp", true); // CharacterMenu.ShowDaylyPopUp
            AwaitServerTime();
            Button collect = (Button)Get(daily, "collectBtn");
            Assert.Equal(0, tasks.RewardsTotal);
            Assert.False(collect.enabled);

            ServerTiming.Instance.utcDateTime = tasks.nextUtcDailyTime.AddMinutes(1);
            Engine.Run(1f);
            Assert.True(collect.enabled);
            daily.Collect();
            AwaitServerTime();
            Assert.Equal(1300, (int)player.souls);
            Assert.Equal(1, tasks.RewardsTotal);
            Assert.Equal(1, SPlayerPrefs.GetInt("rewardsTotal"));

            // The next start shows the pop-up by itself once the next day's reward is due.
            tasks.nextUtcDailyTime = DateTime.UtcNow.AddMinutes(-1);
            tasks.Serialize();
            Restart();
            Engine.Run(1f);
            Assert.True(PopUpController.Instance.IsPopUpActive("DailyPopUp"));
        }

        [Fact]
        public void DailyWindowClosedOpenLateAndMissedAndTheStreakWrapsAfterSeven()
        {
            var daily = (DailyPopUp)PopUpController.Instance.ShowPopUp("DailyPopUp", true);
            AwaitServerTime();
            Button collect = (Button)Get(daily, "collectBtn");
            ServerTiming clock = ServerTiming.Instance;
            clock.utcDateTime = tasks.nextUtcDailyTime.AddHours(11);
            Engine.Run(1f);
            Assert.True(collect.enabled);
            Assert.False(tasks.CollectDaylyReward(3));

            // The window closes while the server check runs: a warning, nothing paid.
            daily.Collect();
            clock.utcDateTime = tasks.nextUtcDailyTime.AddHours(13);
            AwaitServerTime();
            Assert.True(PopUpController.Instance.IsPopUpActive("Warning3"));
            Assert.Equal(0, tasks.RewardsTotal);
            Assert.Equal(1000, (int)player.souls);

            // A missed window breaks a streak and makes the first day due at once.
            tasks.rewardsTotal = 3;
            Engine.Run(4f);
            Assert.Equal(0, tasks.RewardsTotal);
            Assert.True(collect.enabled);

            tasks.rewardsTotal = 6;
            Engine.Run(1f);
            daily.Collect();
            AwaitServerTime();
            Assert.Equal(35, (int)player.gems);
            Assert.Equal(0, tasks.RewardsTotal);
            Assert.True(clock.utcDateTime < tasks.nextUtcDailyTime);
        }

        [Fact]
        public void J11_CompletedChallengesLevelUpPayTheLevelsRewardsAndTheLevelPopUpShowsThem()
        {
            tasks.AddMData(new MParameter(P.jumps, 20));
            tasks.AddMData(new MParameter(P.useAbility, 5));
            tasks.AddMData(new MParameter(P.collectSoul, 600));
            Assert.Equal(2, player.level);
            Assert.Equal(0f, player.stars);
            Assert.Equal(new[] { 1200, 6, 105 }, new int[] { player.souls, player.gems, player.trophy });

            // The end screen's part (EndMenu.Show).
            var levels = (PopUpLevelSetting)PopUpController.Instance.ShowPopUp("LevelSetting", true);
            levels.UpdateWithAnim();
            Engine.Run(15f);
            var shown = UnityEngine.Object.FindObjectOfType<PopUpLvlCompleted>();
            Assert.NotNull(shown);
            Assert.Equal("200,5,1", string.Join(",", ((List<RewardPanel>)Get(shown, "rewardPanel")).ConvertAll(r => r.vtxt.text)));
        }

        [Fact]
        public void StarsCarryOverSeveralLevelsAndEachLevelPaysItsTableOnce()
        {
            Assert.Equal("SOUL1150", Table(13));
            Assert.Equal("SOUL200,TROPHY5,GEMS1", Table(2));
            Assert.Equal("SOUL700", Table(7));
            Assert.Equal("SOUL1000,GEMS5", Table(10));
            Assert.Equal("SOUL1500,GEMS5", Table(15));

            player.AddStarAndSerrialize(7f);
            Assert.Equal(3, player.level);
            Assert.Equal(1f, player.stars);
            Assert.Equal(new[] { 1500, 6, 105 }, new int[] { player.souls, player.gems, player.trophy });

            player.level = 1;
            player.AddStarAndSerrialize(3f);
            Assert.Equal(2, player.level);
            Assert.Equal(1500, (int)player.souls);
            Restart();
            Assert.Equal(2, player.level);
            Assert.Equal(1500, (int)player.souls);
        }

        string Table(int level)
        {
            return string.Join(",", Array.ConvertAll(tasks.GetRewards(level), r => r.type + "" + r.v));
        }

        [Fact]
        public void StarterChainGoesOnFromTheSavedPointerThenGenericTasksFollow()
        {
            SPlayerPrefs.SetInt("preDefTaskPointer", 10);
            PlayerPrefs.SetInt("chall", 0);
            Restart();
            Assert.Equal("CollectSoulTask0/320,FinishRounds0/5,JumpAboveObstacleTask0/20", Names(Challenges()));
            Assert.Equal(13, SPlayerPrefs.GetInt("preDefTaskPointer"));
            // Only the "in a run" challenge starts over at round end.
            tasks.AddMData(new MParameter(P.collectSoul, 100));
            tasks.AddMData(new MParameter(P.finishRounds, 1));
            tasks.OnEndRound();
            Assert.Equal("CollectSoulTask0/320,FinishRounds1/5,JumpAboveObstacleTask0/20", Names(Challenges()));

            SPlayerPrefs.SetInt("preDefTaskPointer", 31);
            PlayerPrefs.SetInt("chall", 0);
            Restart();
            Assert.Equal(32, SPlayerPrefs.GetInt("preDefTaskPointer"));
            Assert.Equal(3, Challenges().Count);
            Assert.Contains("CollectAbilityTask0/300", Names(Challenges()));
        }

        [Fact]
        public void ProgressCountsOnlyWhereTheSubTaskAndTheSecondParameterAllow()
        {
            // A saved challenge with a sub-task: 2 jumps as character 0 (GameController.PlayLevel sets "character").
            PlayerPrefs.SetInt("chall", 1);
            SPlayerPrefs.SetInt("0limmit", 2);
            SPlayerPrefs.SetInt("0taskRef", 0);
            SPlayerPrefs.SetInt("0subTaskRef", 0);
            SPlayerPrefs.SetInt("0subValue", 0);
            Restart();
            List<IMChallange> now = Challenges();
            Assert.Equal("MakeJumpsTask0/2,FinishWithTask0/1,FinishRounds0/3", Names(now));
            Assert.Equal("MakeJumpsTask 2 as Runner ", now[0].GetMessage());
            tasks.AddMData(new MParameter(P.jumps, 1));
            tasks.AddMSubFactor("character", 1);
            tasks.AddMData(new MParameter(P.jumps, 1));
            Assert.Equal(0, now[0].GetValue());
            tasks.AddMSubFactor("character", 0);
            tasks.AddMData(new MParameter(P.jumps, 1));
            Assert.Equal(1, now[0].GetValue());

            // "Finish with" counts only a finish with its ability (3, SpeedUp).
            tasks.AddMData(new MParameter(P.finishWith, 1, 0));
            Assert.Equal(0, now[1].GetValue());
            tasks.AddMData(new MParameter(P.finishWith, 1, 3));
            Assert.True(now[1].isCompleted);
        }

        [Fact]
        public void SkipsByVideoOrGemsPayOnceAndTheVideoWaitGrowsToThreeHours()
        {
            var levels = (PopUpLevelSetting)PopUpController.Instance.ShowPopUp("LevelSetting", true);
            var panels = (Dictionary<IMChallange, ChallangePanel>)Get(levels, "panels");
            List<IMChallange> now = Challenges();
            Assert.Equal(TimeSpan.Zero, tasks.RewardTreshold());
            Advertisement.SetTestAdReady(true);
            panels[now[0]].SkipReward();
            Assert.True(now[0].isCompleted);
            Assert.Equal(1f, player.stars);
            Assert.Equal(TimeSpan.FromMinutes(1), tasks.RewardTreshold());
            Advertisement.SetTestAdReady(true);
            panels[now[0]].SkipReward();
            now[0].Skip();
            tasks.AddMData(new MParameter(P.jumps, 5));
            Assert.Equal(1f, player.stars);
            Assert.True(Advertisement.IsReady());

            // While the wait runs the video button is hidden; gems skip for stars + 2.
            Set(now[1], "isSkipForeReward", true);
            Engine.Step();
            Assert.False(((GameObject[])Get(panels[now[1]], "skipBtns"))[0].activeSelf);
            panels[now[1]].SkipGems();
            Assert.Equal(2, (int)player.gems);
            Assert.Equal(2f, player.stars);

            foreach (int minutes in new[] { 2, 10, 180, 180 })
            {
                tasks.AddWaitLevel();
                Assert.Equal(TimeSpan.FromMinutes(minutes), tasks.RewardTreshold());
            }
            Restart();
            Assert.Equal(TimeSpan.FromHours(3), tasks.RewardTreshold());
            Assert.True(tasks.TimeLeft() < TimeSpan.FromHours(3));
            // More than 3 hours after the last video the wait starts over.
            SPlayerPrefs.SetString("waitTime", DateTime.Now.AddHours(-4).Ticks.ToString());
            Restart();
            tasks.TimeLeft();
            Assert.Equal(TimeSpan.Zero, tasks.RewardTreshold());
        }
    }
}
