using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using P = MTask.MParram;

namespace Game.Tests
{
    /// <summary>Challenges, stars and level rewards, daily rewards (J9, J10, J11), from the start's scene.</summary>
    public class ChallengeTests : Scene
    {
        static MTaskController Tasks { get { return MTaskController.Instance; } }
        static PlayerInfo Player { get { return PlayerInfo.Instance; } }

        public ChallengeTests()
        {
            StartGame();
        }

        static string Names()
        {
            var list = new List<IMChallange>();
            for (int i = 0; i < Tasks.GetChallangeCount(); i++) list.Add(Tasks.GetChallange(i));
            list.Sort((a, b) => a.taskRef.loadID.CompareTo(b.taskRef.loadID));
            return string.Join(",", list.ConvertAll(c => c.taskRef.name.Replace("(Clone)", "") + c.GetValue() + "/" + c.GetLimmit()));
        }

        // A race's start as GameController.PlayLevel makes it, for the challenges.
        static void RaceStarts()
        {
            Tasks.BeginRace();
            Tasks.UpdateChallangeMenuState();
            Tasks.AddMSubFactor("character", Player.currentCharacter);
        }

        // What the race reports: the local avatar's jumps (CharAvatar), the abilities used (GameMenu.UseAbility), souls picked.
        static void Race(int jumps, int abilities, int souls)
        {
            for (int i = 0; i < jumps; i++) Tasks.AddMData(new MParameter(P.jumps, 1));
            for (int i = 0; i < abilities; i++) Tasks.AddMData(new MParameter(P.useAbility, 1));
            Tasks.AddMData(new MParameter(P.collectSoul, souls));
        }

        [Fact]
        public void J10_JumpsAndAbilitiesInARaceAdvanceTheirChallengesAndPayStars()
        {
            Assert.Equal("MakeJumpsTask0/20,UseAbilityTask0/5,CollectSoulTask0/600", Names());
            CharAvatar me = RaceWithBots();
            Collision2D ground = new Collision2D(GameController.Instance.level.GetComponentsInChildren<Collider2D>().First(c => c.name == "Ground"));
            for (int i = 0; i < 20; i++)
            {
                Tap();
                Engine.Run(0.3f);
                Call(me.GetComponent<CharMovement>(), "OnCollisionEnter2D", ground);
            }
            Call(GameController.Instance.level.GetComponentsInChildren<AbilitySpawner>().First(), "OnTriggerEnter2D", me.GetComponentInChildren<CharSuppColliderData>().GetComponent<Collider2D>());
            Engine.Run(3f);
            ((GameMenu)AbstractMenu.GetMenu(AbstractMenu.MenuListID.GAME)).UseAbility();
            Assert.StartsWith("MakeJumpsTask20/20,UseAbilityTask1/5,CollectSoulTask", Names());
            Assert.Equal(1f, Player.stars);
            // A challenge's first progress in a race shows in its toast.
            var toasts = (List<TopPopMess>)Get(TopPopMessGenerator.Instance, "messStack");
            Assert.Contains(toasts, t => t.textLabel.text == "Make 20 jumps " && t.textLabel2.text == "1 / 20");
            Assert.Contains(toasts, t => t.textLabel.text == "Use 5 abilities " && t.textLabel2.text == "1 / 5");
            Race(0, 4, 250);
            Assert.Equal(2f, Player.stars);
            Tasks.OnEndRound(); // EndMenu

            // The next start brings the saved challenge back as the same task, the completed ones replaced by the chain's next.
            Engine.Reset();
            StartGame();
            Assert.Equal("CollectSoulTask250/600,FinishWithTask0/1,FinishRounds0/3", Names());
            // "Finish with" counts only a finish holding its ability (3, SpeedUp), as GameController reports it.
            Tasks.AddMData(new MParameter(P.finishWith, 1, 0));
            Assert.Contains("FinishWithTask0/1", Names());
            Tasks.AddMData(new MParameter(P.finishWith, 1, 3));
            Assert.Contains("FinishWithTask1/1", Names());
            Assert.Equal(2, Player.level);
            Assert.DoesNotContain("Exception", log.ToString());
        }
        // A save partway through the starter chain with no challenge left: the next start builds the chain's next three.
        static void NextStartAtChain(int pointer)
        {
            SPlayerPrefs.SetInt("preDefTaskPointer", pointer);
            PlayerPrefs.SetInt("chall", 0);
            Engine.Reset();
            StartGame();
        }

        [Fact]
        public void JumpingOverASecondRunnerCountsWhileTheFirstIsStillBelow()
        {
            UnityEngine.Random.InitState(5);
            NextStartAtChain(18);
            CharAvatar me = RaceWithBots(3);
            CharAvatar[] bots = PhotonController.Instance.players.Values.Where(a => a != me).ToArray();
            // The player jumps: the first bot comes below, then the second while the first still is.
            Tap();
            foreach (CharAvatar bot in bots)
            {
                bot.transform.position = bots[0].transform.position = me.transform.position - new Vector3(0, 1.5f, 0);
                Engine.Step();
            }
            Assert.Contains("JumpAboveEnemyTask2/100", Names());
        }

        [Fact]
        public void PuttingOnHairCountsForAHaircutTaskMadeWithoutHair()
        {
            // An earlier session's haircut task was made with the Hair (40) on; this one starts without hair.
            PlayerPrefs.SetInt("MRunWithDifferentHair", 40);
            NextStartAtChain(6);
            Assert.Contains("RunWithAnotherHaircut0/1", Names());
            ShopRightMenu shop = AbstractMenu.GetMainMenu().shopRightMenu;
            AbstractMenu.GetMainMenu().SellectScreen(-1);
            shop.SellectMenu(1);
            shop.charPanels[1].GetCard(40).OnPress();
            shop.OnSellectPress();
            RaceWithBots();
            Assert.Equal(40, (int)Player.skinParts[SkinController.SkinPartType.HAIR]);
            Assert.Contains("RunWithAnotherHaircut1/1", Names());
        }

        [Fact]
        public void J11_ALevelUpShowsPopUpLvlCompletedWithItsRewards()
        {
            RaceStarts();
            Race(20, 5, 600);
            Assert.Equal(2, Player.level);
            Assert.Equal(new[] { 1200, 6, 105 }, new int[] { Player.souls, Player.gems, Player.trophy });

            // The end screen (EndMenu.Show) animates the level bar, then shows the level's rewards.
            var levels = (PopUpLevelSetting)PopUpController.Instance.ShowPopUp("LevelSetting", true);
            levels.UpdateWithAnim();
            Engine.Run(15f);
            Assert.True(PopUpController.Instance.IsPopUpActive("PopUpLvlCompleted"));
            var shown = UnityEngine.Object.FindObjectOfType<PopUpLvlCompleted>();
            Assert.Equal("200,5,1", string.Join(",", ((List<RewardPanel>)Get(shown, "rewardPanel")).ConvertAll(r => r.vtxt.text)));
            Assert.DoesNotContain("Exception", log.ToString());
        }

        [Fact]
        public void StarsCarryOverSeveralLevelsAndEachLevelPaysItsTableOnce()
        {
            Assert.Equal("SOUL1150", Table(13));
            Assert.Equal("SOUL200,TROPHY5,GEMS1", Table(2));
            Assert.Equal("SOUL700", Table(7));
            Assert.Equal("SOUL1500,GEMS5", Table(15));

            Player.AddStarAndSerrialize(7f);
            Assert.Equal(3, Player.level);
            Assert.Equal(1f, Player.stars);
            Assert.Equal(new[] { 1500, 6, 105 }, new int[] { Player.souls, Player.gems, Player.trophy });
            Player.level = 1;
            Player.AddStarAndSerrialize(3f);
            Assert.Equal(2, Player.level);
            Assert.Equal(1500, (int)Player.souls);
        }

        static string Table(int level)
        {
            return string.Join(",", Array.ConvertAll(Tasks.GetRewards(level), r => r.type + "" + r.v));
        }

        [Fact]
        public void AGemSkipCompletesItsChallengeAndPaysOrAsksForMoreGems()
        {
            var levels = (PopUpLevelSetting)PopUpController.Instance.ShowPopUp("LevelSetting", true);
            var panels = new List<ChallangePanel>(((Dictionary<IMChallange, ChallangePanel>)Get(levels, "panels")).Values);
            panels[0].SkipGems();
            Assert.True(panels[0].challange.isCompleted);
            Assert.Equal(2, (int)Player.gems);
            Assert.Equal(1f, Player.stars);
            panels[1].SkipGems();
            Assert.False(panels[1].challange.isCompleted);
            Assert.Equal(2, (int)Player.gems);
            Assert.True(PopUpController.Instance.IsPopUpActive("MoreGems"));
            Assert.DoesNotContain("Exception", log.ToString());
        }

        [Fact]
        public void ASkinPartTaskReachesAFreePartPastThePartCountAndEachHatTierListsAPartOnce()
        {
            // The start's parts: Shirt 1, Trousers 2, Cap 3, Hair 40 and the three "none" parts from 10001. A task's
            // part 33 walks on to the Hair, not round to the Shirt.
            Assert.Equal("Hair", SkinController.Instance.GetSkinPartSkipPaid(33).name);
            // The hats of the first tier (a bot's pick): the Cap and the Hair, once each.
            Assert.Equal(2, SkinController.Instance.FullHatsCount(0));
        }

        // The time check DailyPanel.Collect and BreakDayChain start (J25): frames run, at about the wall clock's pace,
        // until its reply came.
        static void AwaitServerTime()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            do { System.Threading.Thread.Sleep(5); Engine.Step(); } while (Get(ServerTiming.Instance, "timeReciveCallback") != null && clock.ElapsedMilliseconds < 3000);
        }

        [Fact]
        public void J9_TheDailyRewardRefusesAnEarlyCollectAndPaysOnceItsWindowOpens()
        {
            Engine.Run(1f);
            Assert.False(PopUpController.Instance.IsPopUpActive("DailyPopUp"));
            UnityEngine.Object.FindObjectOfType<CharacterMenu>().ShowDaylyPopUp();
            var daily = UnityEngine.Object.FindObjectOfType<DailyPopUp>();
            AwaitServerTime();
            Button collect = (Button)Get(daily, "collectBtn");
            Assert.False(collect.enabled);

            // The game's clock runs half a day on (a frame): the button opens, but the server's time says it is early.
            Engine.Step(13 * 3600f);
            Assert.True(collect.enabled);
            daily.Collect();
            AwaitServerTime();
            Assert.True(PopUpController.Instance.IsPopUpActive("Warning3"));
            Assert.Equal(1000, (int)Player.souls);

            // A day later the window was missed: the streak starts over, its first day due now, and collect pays it.
            Engine.Step(25 * 3600f);
            AwaitServerTime();
            Assert.True(collect.enabled);
            daily.Collect();
            AwaitServerTime();
            Assert.Equal(1300, (int)Player.souls);
            Assert.Equal(1, Tasks.RewardsTotal);
            Assert.DoesNotContain("Exception", log.ToString());
        }
    }
}
