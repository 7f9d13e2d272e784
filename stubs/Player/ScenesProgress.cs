// "0_InitMenu"'s part for challenges, levels and daily rewards: the task templates under "Tasks/", the
// reward icons under "Rewards/" and the pop-ups "PopUpLvlCompleted", "DailyPopUp" and "Warning3".
using System;
using UnityEngine;
using UnityEngine.UI;
using P = MTask.MParram;

public static partial class Scenes
{
    static void RegisterProgress()
    {
        // The task templates the starter chain names, each of the task class and event its name says,
        // with its own load id (saved challenges find their task by it) and its text ({0}: the goal).
        var tasks = new (string name, Type type, P p, string text)[]
        {
            ("MakeJumpsTask", typeof(MTask), P.jumps, "Make {0} jumps"), ("UseAbilityTask", typeof(MTask), P.useAbility, "Use {0} abilities"),
            ("CollectSoulTask", typeof(MTask), P.collectSoul, "Collect {0} souls"), ("FinishWithTask", typeof(MEndWithTask), P.finishWith, ""),
            ("FinishRounds", typeof(MTask), P.finishRounds, "Finish {0} rounds"), ("MakeDoubleJumpsTask", typeof(MTask), P.doubleJumps, "Make {0} double jumps"),
            ("RunWithAnotherHaircut", typeof(MRunWithDifferentHair), P.runWAHC, "Run with another haircut"), ("DoKillsTask", typeof(MTask), P.doKills, "Kill {0} enemies"),
            ("CollectAbilityTask", typeof(MTask), P.collectAbility, "Collect {0} abilities"), ("CollectGemsTask", typeof(MTask), P.gems, "Collect {0} gems"),
            ("JumpAboveObstacleTask", typeof(MAboveObstacleTask), P.jumpAbove, ""), ("CollectEnemySoulTask", typeof(MTask), P.enemySoul, "Collect {0} enemy souls"),
            ("CollectTrophy", typeof(MTask), P.trophy, "Win {0} trophies"), ("JumpAboveEnemyTask", typeof(MAboveEnemyTask), P.jumpEnemy, "Jump over {0} enemies"),
            ("WinRounds", typeof(MTask), P.winRounds, "Win {0} rounds"), ("DoDiesTask", typeof(MTask), P.doDies, "Die {0} times"),
            ("MRunWithSkinPartTask", typeof(MRunWithSkinPartTask), P.runWithSkinPart, "Run wearing {0}"), ("WinRoundsinRow", typeof(MTask), P.winInRow, "Win {0} rounds in a row"),
            ("TotalTrophy", typeof(MTask), P.totalTrophy, "Have {0} trophies"), ("DoKillsTaskWith", typeof(MHitEnemyWith), P.doKillsWith, ""),
            ("CollectBigBoostTask", typeof(MTask), P.bigSoul, "Collect {0} big souls"),
        };
        MTask[] templates = Many(tasks.Length, i =>
        {
            MTask task = (MTask)Engine.NewPrefab(tasks[i].name).AddComponent(tasks[i].type);
            task.mparram = tasks[i].p;
            task.loadID = i;
            Set(task, "message", tasks[i].text);
            Resources.Register("Tasks/" + task.name, task.gameObject);
            return task;
        });
        Func<string, MTask> template = name => Array.Find(templates, t => t.name == name);
        // The per-second-parameter texts (MEndWithTask.EndWith, AboveObstacleSender.AboveTag, the abilities)
        // and what the tasks start in a race: the jump-over senders and the abilities that kill.
        Set(template("FinishWithTask"), "messPerSecondParram", Array.ConvertAll(Enum.GetNames(typeof(MEndWithTask.EndWith)), s => "Finish {0} times with " + s));
        MTask above = template("JumpAboveObstacleTask");
        Set(above, "messPerSecondParram", Array.ConvertAll(Enum.GetNames(typeof(AboveObstacleSender.AboveTag)), s => "Jump over {0} " + s));
        foreach (string sender in new[] { "aboveObstacleSender", "abovePitSender" })
            Set(above, sender, Engine.NewPrefab(sender).AddComponent<AboveObstacleSender>());
        Set(above, "aboveLianaSender", Engine.NewPrefab("aboveLianaSender").AddComponent<AboveLianaSender>());
        Set(above, "aboveRedBlockSender", Engine.NewPrefab("aboveRedBlockSender").AddComponent<AboveRedBlockSender>());
        MTask killWith = template("DoKillsTaskWith");
        Set(killWith, "awailableAbility", new Ability[] { Engine.NewPrefab("Trap").AddComponent<Trap>() });
        Set(killWith, "messPerSecondParram", new[] { "Kill {0} enemies with a trap" });

        // The level-up pop-up with an icon for each reward type the level table pays.
        Resources.Register("PopUps/PopUpLvlCompleted", Blank(UI<PopUpLvlCompleted>(Engine.NewPrefab("PopUpLvlCompleted"), "PopUpLvlCompleted"), "myAnimation"));
        foreach (MReward.Type type in new[] { MReward.Type.SOUL, MReward.Type.GEMS, MReward.Type.TROPHY })
        {
            RewardPanel icon = Blank(UI<RewardPanel>(Engine.NewPrefab("Reward" + type), "Reward" + type));
            icon.type = type;
            Resources.Register("Rewards/" + type, icon);
        }

        // The daily rewards pop-up: a day panel (its two completed marks) copied for each day, the
        // collect button with its image; the warning it shows when a collect is out of its window.
        DailyPanel day = UI<DailyPanel>(Engine.NewPrefab("DailyPanel"), "DailyPanel");
        Set(day, "completed", Many(2, i => Child(day, "Completed" + i)));
        DailyPopUp daily = UI<DailyPopUp>(Engine.NewPrefab("DailyPopUp"), "DailyPopUp");
        Button collect = UI<Button>(daily.gameObject, "CollectBtn");
        collect.image = collect.gameObject.AddComponent<Image>();
        Set(daily, "collectBtn", collect);
        Set(daily, "dailyPanel", Blank(day));
        Resources.Register("PopUps/DailyPopUp", Blank(daily, "myAnimation"));
        Resources.Register("PopUps/Warning3", Engine.NewPrefab("Warning3").AddComponent<PopUp>());
    }
}
