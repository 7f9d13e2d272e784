/*
 * Singleton that owns the player's current challenges, builds new ones from tasks loaded from
 * Resources, and saves them to player prefs. It sends gameplay parameters only to challenges whose
 * subtask condition currently holds, and it tracks a daily reward chain and a wait-level timer.
 * Awake loads the tasks and the predefined chain. Start then restores saved state, rebuilding when
 * nothing is stored, and schedules the daily popup check. UpdateTaskAllow must run again whenever
 * currentChallanges or subFactors change, because AddMData, SetData, ClearMData and the per-frame
 * task updates reach only challangeValidBySubs.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections.Generic;
using System;

public class MTaskController : Singleton<MTaskController>
{
    List<IMChallange> currentChallanges = new List<IMChallange>();
    List<IMChallange> challangeValidBySubs = new List<IMChallange>();
    /// <summary>
    /// Written by AddMSubFactor and RemoveMSubFactor; UpdateTaskAllow looks up each subtask's
    /// MSubParamName here.
    /// </summary>
    Dictionary<string, float> subFactors = new Dictionary<string, float>(); // это для измерения sub-параметров
    private MTask[] awailableTasks;
    private MSubTask[] awailableSubTasks;

    private MTask[] awailableGenericTasks;
    /// <summary>
    /// Reset to 0 before each batch of builds. Unity's integer Random.Range(0, n) returns 0 when n
    /// is 0 or 1, so the first two challenges in a batch are always local and the third is local
    /// half the time.
    /// </summary>
    int perRoundCounter;
    Dictionary<string, MTask> awailableTasksByName = new Dictionary<string, MTask>();
    /// <summary>
    /// Caps challangeLinearStack so that only the last three picked task indices are kept.
    /// </summary>
    int challangeStackSize = 3;
    Dictionary<int, List<int>> challangeStack = new Dictionary<int, List<int>>();
    List<int> challangeLinearStack = new List<int>();
    /// <summary>
    /// Sets the length of starchance and is the upper clamp for stars on a generated challenge.
    /// </summary>
    int maxStarPerChallange = 3;
    int minChallanges = 3;
    /// <summary>
    /// Index into lastRewardCheme; AddWaitLevel clamps it to the last entry.
    /// </summary>
    int waitLevel;
    #region predefine tasks
    List<MChallange> preDefTaskChain = new List<MChallange>();
    public DaylyReward[] daylyRewards;
    /// <summary>
    /// Index of the next predefined challenge, saved as soon as it is consumed, so the chain
    /// resumes across sessions.
    /// </summary>
    int preDefTaskPointer;
    #endregion


    //=========
    Transform taskHolder;
    /// <summary>
    /// One counter per star count; the longer a star count goes unpicked, the more likely it is to
    /// be forced.
    /// </summary>
    int[] starchance;

    private void Awake()
    {
        // LoadTasks must run first, because the chain below looks tasks up by name and a missing
        // name throws KeyNotFoundException.
        LoadTasks();
        InitInstance();

        starchance = new int[maxStarPerChallange];
        for (int i = 0; i < maxStarPerChallange; i++)
        {
            challangeStack[i] = new List<int>();
        }
        cachedTasks = new List<MTask>(awailableTasks.Length);
        #region fill predefine tasks
        // Integer division makes the first constructor argument 1 for entries 1–3, 2 for entries
        // 4–6 and so on (3/3, 4/3, 5/3 = 1; 6/3 = 2). Generated challenges pass viewLevel in that
        // position.
        int priority = 3;
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["MakeJumpsTask"], null, false, 1, 20));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["UseAbilityTask"], null, false, 1, 5));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectSoulTask"], null, false, 1, 600));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["FinishWithTask"], null, false, 1, 1, 3));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["FinishRounds"], null, false, 1, 3));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["MakeDoubleJumpsTask"], null, false, 1, 20));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["RunWithAnotherHaircut"], null, false, 1, 1));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["DoKillsTask"], null, false, 1, 10));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectAbilityTask"], null, false, 1, 60));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectGemsTask"], null, false, 1, 3));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["FinishRounds"], null, false, 1, 5));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectSoulTask"], null, true, 1, 320));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["JumpAboveObstacleTask"], null, false, 1, 20, 1));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectEnemySoulTask"], null, false, 1, 10));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectSoulTask"], null, false, 1, 1400));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectAbilityTask"], null, true, 1, 25));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["JumpAboveObstacleTask"], null, false, 1, 10, 3));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectTrophy"], null, false, 1, 20));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["JumpAboveEnemyTask"], null, false, 1, 100));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["WinRounds"], null, false, 1, 5));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectSoulTask"], null, false, 1, 2000));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["DoDiesTask"], null, false, 1, 15));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["MRunWithSkinPartTask"], null, false, 2, 1, 33));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["JumpAboveObstacleTask"], null, false, 1, 20, 2));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["WinRoundsinRow"], null, false, 2, 3));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["FinishWithTask"], null, false, 1, 1, 1));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectSoulTask"], null, false, 1, 5000));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["TotalTrophy"], null, false, 2, 150));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["DoKillsTaskWith"], null, false, 1, 10));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["MakeJumpsTask"], null, false, 1, 500));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectBigBoostTask"], null, false, 1, 20));
        preDefTaskChain.Add(new MChallange(priority++ / 3, awailableTasksByName["CollectAbilityTask"], null, false, 1, 300));

        #endregion

    }
    public int RewardsTotal
    {
        get { return rewardsTotal; }
    }
    List<MTask> cachedTasks;
    /// <summary>
    /// -1 means the daily chain has never started (the Deserialize default). Otherwise it is the
    /// index of the next entry in daylyRewards.
    /// </summary>
    public IntEnc rewardsTotal = IntEnc.IntEncZero;
    public DateTime nextUtcDailyTime = new DateTime();
    /// <summary>
    /// Twelve hours between daily rewards, added to server time in CollectDaylyReward and in the
    /// BreakDayChain paths.
    /// </summary>
    public TimeSpan daylyDay = new TimeSpan(12, 0, 0);
    public override void AfterInitInstance()
    {
        // Challenges are activated under this holder, and Update destroys any child that belongs
        // to no current challenge.
        GameObject go = new GameObject("TaskHolder");

        taskHolder = go.transform;
        taskHolder.transform.SetParent(transform, false);


    }


    void Start()
    {
        Deserialize();
        Invoke("TryToShowDaily", 0.5f);
    }

    void TryToShowDaily()
    {
        // An unstarted chain (-1) never triggers the popup from here.
        int totalDaylyRewards = Singleton<MTaskController>.Instance.RewardsTotal;
        if (totalDaylyRewards ==-1)
            return;
        DateTime limit = Singleton<MTaskController>.Instance.nextUtcDailyTime;
        DateTime cuurent = Singleton<ServerTiming>.Instance.utcDateTime;
        // Compares server UTC time, not the device clock, against the saved deadline.
        if (cuurent >= limit)
        {
            Singleton<PopUpController>.Instance.ShowPopUp("DailyPopUp");
        }
    }

    DateTime lastRewardTime = new DateTime();
    TimeSpan rewardTimeRefill = new TimeSpan(3, 0, 0);
    /// <summary>
    /// Wait threshold for each waitLevel; RewardTreshold returns the entry for the current level.
    /// </summary>
    TimeSpan[] lastRewardCheme = new TimeSpan[]
    {
        new TimeSpan(0,0,0),
        new TimeSpan(0,1,0),
        new TimeSpan(0,2,0),
        new TimeSpan(0,10,0),
        new TimeSpan(3,0,0)
    };


    public void AddWaitLevel()
    {
        // For example, from level 4 the increment gives 5, which is clamped back to 4, so the
        // three-hour threshold repeats.
        waitLevel++;
        if (waitLevel > lastRewardCheme.Length - 1)
            waitLevel = lastRewardCheme.Length - 1;
        // Uses the local clock and is saved as ticks; Deserialize parses those ticks back.
        lastRewardTime = DateTime.Now;
        SPlayerPrefs.SetInt("waitLevel", waitLevel);
        SPlayerPrefs.SetString("waitTime", lastRewardTime.Ticks.ToString());
    }

    public TimeSpan RewardTreshold()
    {
        return lastRewardCheme[waitLevel];
    }

    /// <summary>
    /// Returns the time elapsed since lastRewardTime. After more than three hours it resets
    /// waitLevel to 0 through AddWaitLevel, which also restamps the time, but the elapsed value it
    /// returns was computed before that reset.
    /// </summary>
    public TimeSpan TimeLeft()
    {
        TimeSpan currentT = DateTime.Now - Singleton<MTaskController>.Instance.lastRewardTime;
        if (currentT > rewardTimeRefill)
        {
            waitLevel = -1;
            AddWaitLevel();
        }

        return currentT;
    }
    public void BuildChallanges(int level)
    {
        // Builds minChallanges new challenges, then shuffles them by drawing random elements into
        // a fresh list.
        currentChallanges.Clear();
        perRoundCounter = 0;
        List<IMChallange> tempForSort = new List<IMChallange>();
        levelPrice = Singleton<PlayerInfo>.Instance.GetlevelStarCost(level);
        for (int i = 0; i < minChallanges; i++)
        {
            MChallange temp = _buildChallange(level);
            if (temp != null)
                currentChallanges.Add(temp);
        }
        // Built into currentChallanges so each build sees the tasks already taken, then shuffled.
        tempForSort.AddRange(currentChallanges);
        currentChallanges.Clear();
        while (tempForSort.Count > 0)
        {
            int r = UnityEngine.Random.Range(0, tempForSort.Count);
            currentChallanges.Add(tempForSort[r]);
            tempForSort.RemoveAt(r);
        }

        // Validity is refreshed before saving so that new challenges receive parameter data
        // straight away.
        UpdateTaskAllow();
        Serialize();
    }

    Dictionary<int, MReward[]> predefineRewards = new Dictionary<int, MReward[]>();
    /// <summary>
    /// Reward level 2 is fixed and cached. Multiples of 5 give 100 souls per level plus 5 gems (15
    /// gives 1500 souls). Other levels up to 10 give 100 per level, and above 10 give 1000 + 50 per
    /// level over 10 (13 gives 1150). Level 0 falls in the multiple-of-5 case with 0 souls.
    /// </summary>
    public MReward[] GetRewards(int rewardLevel)
    {
        if (predefineRewards.Count == 0)
        {
            //predefine levelRewards

            MReward rewardSouls = new MReward(MReward.Type.SOUL, 100 * 2);
            MReward rewardTrophy = new MReward(MReward.Type.TROPHY, 5);
            MReward rewardGems = new MReward(MReward.Type.GEMS, 1);
            // Level 2 returns this same cached array on every call, while every other level gets a
            // new array.
            predefineRewards[2] = new MReward[] { rewardSouls, rewardTrophy, rewardGems };
        }

        MReward[] output = null;
        if (!predefineRewards.TryGetValue(rewardLevel, out output))
        {
            if (rewardLevel % 5 == 0)
            {
                MReward rewardSouls = new MReward(MReward.Type.SOUL, 100 * rewardLevel);
                MReward rewardGems = new MReward(MReward.Type.GEMS, 5);
                output = new MReward[] { rewardSouls, rewardGems };
            }
            else
            {
                int soulsRewadValue = 0;
                if (rewardLevel <= 10)
                    soulsRewadValue = 100 * rewardLevel;
                else
                    soulsRewadValue = 1000 + (rewardLevel - 10) * 50;
                MReward rewardSouls = new MReward(MReward.Type.SOUL, soulsRewadValue);
                output = new MReward[] { rewardSouls };
            }
        }
        else
        {

        }
        return output;
    }
    int levelPrice = 3;
    /// <summary>
    /// levelPrice here is whatever the last _buildChallange left, its level minus its stars; for
    /// example, level 2 with 2 stars leaves 0 and blocks extra builds.
    /// </summary>
    public void TryToBuildAdditionalChallanges(int level)
    {
        if (levelPrice <= 0)
            return;
        MChallange temp = _buildChallange(level);
        if (temp != null)
            currentChallanges.Add(temp);
        else
        {
        }
        UpdateTaskAllow();
        Serialize();
    }

    /// <summary>
    /// Picks a star count, derives a display level, then returns either the next predefined
    /// challenge or a generated generic task. The task is chosen at random from the eligible ones
    /// and steered away from recently used indices.
    /// </summary>
    MChallange _buildChallange(int level)
    {

        levelPrice = level;
        // Level 7 gives 7/5+1 = 2, so 1–2 stars are possible; level 10 and above reaches the cap
        // of 3.
        int maxStar = Mathf.Clamp((levelPrice / 5) + 1, 1, maxStarPerChallange);
        int viewLevel = level;
        int resultStar = UnityEngine.Random.Range(1, maxStar + 1);
        for (int i = 0; i < maxStar; i++)
        {
            // A counter of 0 or 1 always yields 0, so no override happens. A counter of n
            // overrides with chance (n-1)/n, and higher star indices win because they are checked
            // last.
            if (UnityEngine.Random.Range(0, starchance[i]) != 0)
            {
                resultStar = i + 1;
            }
        }
        // The chosen star count's counter resets to 0 and all others grow, which raises their
        // chance next time.
        for (int i = 0; i < maxStar; i++)
        {
            if (i != resultStar - 1)
                starchance[i]++;
            else
                starchance[i] = 0;
        }

        // Fewer stars than the maximum divides the level down; for example, level 12 with maxStar
        // 3 gives 12/3 = 4 for one star and 12/1 = 12 for three stars.
        viewLevel = level / ((maxStar - resultStar) + 1);
        levelPrice -= resultStar;
        // This is the same list instance, so the additions below are saved by Serialize.
        List<int> usedForTaskId = challangeLinearStack;
        bool local = UnityEngine.Random.Range(0, perRoundCounter++) == 0;
        // A random generic index, mapped below to its position in the eligible list or to 0 if
        // that task is ineligible.
        int taskId = UnityEngine.Random.Range(0, awailableGenericTasks.Length);


        cachedTasks.Clear();

        // The predefined chain takes precedence until exhausted. The star counters and
        // perRoundCounter above have already advanced, and the returned object is the list's own
        // instance.
        if (preDefTaskPointer < preDefTaskChain.Count)
        {
            taskId = 0;
            MChallange output = preDefTaskChain[preDefTaskPointer];
            output.Activate(taskHolder);
            SPlayerPrefs.SetInt("preDefTaskPointer", ++preDefTaskPointer);
            Debug.Log("new challange: v=" + output.value + " l=" + output.limmit + " txt=" + output.GetMessage());
            return output;
        }

        foreach (var task in awailableGenericTasks)
        {
            bool iselegable = true;
            // A LevelRangeMax of 0 or less means no upper bound; the local range also applies to
            // local challenges unless the task is globalOnly.
            if (viewLevel < task.LevelRangeMin || (task.LevelRangeMax > 0 && viewLevel > task.LevelRangeMax))
                iselegable = false;
            if (!task.globalOnly && local)
            {
                if (viewLevel < task.localLevelRangeMin || (task.localLevelRangeMax > 0 && viewLevel > task.localLevelRangeMax))
                    iselegable = false;
            }

            // Tasks already used by a current challenge are excluded, so a batch does not repeat a
            // task.
            for (int i = 0; i < currentChallanges.Count; i++)
            {
                if (currentChallanges[i].taskRef == task)
                {
                    iselegable = false;
                    break;
                }
            }

            if (iselegable)
                cachedTasks.Add(task);

        }
        // When nothing is eligible, the fourth generic task is forced, which requires at least
        // four generic tasks to be loaded.
        if (cachedTasks.Count == 0)
            cachedTasks.Add(awailableGenericTasks[3]);


        int taskPointer = 0;
        for (int i = 0; i < cachedTasks.Count; i++)
        {
            if (cachedTasks[i] == awailableGenericTasks[taskId])
            {
                taskPointer = i;
                break;
            }
        }

        taskId = taskPointer;
        // Steps forward past indices in the recent stack, wrapping around. For example, with
        // taskId 2, stack [2,3] and 5 candidates, it moves 2→3→4.
        for (int i = 0; i < cachedTasks.Count; i++)
        {
            foreach (var oldTask in usedForTaskId)
            {
                if (oldTask == taskId)
                {
                    taskId = (taskId + 1) % cachedTasks.Count;
                    break;
                }
            }
        }
        usedForTaskId.Add(taskId);

        // Trims from the front, keeping the newest challangeStackSize entries.
        while (usedForTaskId.Count > challangeStackSize)
        {
            usedForTaskId.RemoveAt(0);
        }
        MChallange newChallange = new MChallange(viewLevel, cachedTasks[taskId], null, local, resultStar);
        newChallange.Activate(taskHolder);
        newChallange.GenSecParram();


        Debug.Log("new challange: v=" + newChallange.value + " l=" + newChallange.limmit + " txt=" + newChallange.GetMessage());
        return newChallange;
    }

    /// <summary>
    /// Starts a run on every current challenge's task, whether or not its subtask is valid.
    /// </summary>
    public void BeginRace()
    {
        foreach (var challange in currentChallanges)
        {
            challange.taskRef.BeginRun();
        }

    }

    /// <summary>
    /// Restores state in the key layout Serialize writes. "chall" and "clst" keys use PlayerPrefs,
    /// while the others use SPlayerPrefs.
    /// </summary>
    private void Deserialize()
    {
        preDefTaskPointer = SPlayerPrefs.GetInt("preDefTaskPointer");
        // A missing time defaults to 0 ticks, which is DateTime.MinValue.
        lastRewardTime = new DateTime(long.Parse(SPlayerPrefs.GetString("waitTime", "0")));
        waitLevel = SPlayerPrefs.GetInt("waitLevel", 0);


        nextUtcDailyTime = new DateTime(long.Parse(SPlayerPrefs.GetString("nextDailyTime", "0")), DateTimeKind.Utc);
        Debug.Log("nextUtcDailyTime=" + nextUtcDailyTime.Hour + ":" + nextUtcDailyTime.Minute + ":" + nextUtcDailyTime.Second);
        rewardsTotal = SPlayerPrefs.GetInt("rewardsTotal", -1);
        // Existing challenges are deleted before reloading so that no duplicates remain.
        foreach (var challange in currentChallanges)
            challange.Delete();
        currentChallanges.Clear();
        int challangeCount = PlayerPrefs.GetInt("chall");
        for (int i = 0; i < challangeCount; i++)
        {
            int type = SPlayerPrefs.GetInt(i + "type");
            // Only type 0 entries are restored; any other stored type is skipped.
            switch (type)
            {
                case 0: //basic mtask
                    currentChallanges.Add(new MChallange(i));
                    break;
            }
        }

        int stackCount = PlayerPrefs.GetInt("clst_c");
        challangeLinearStack = new List<int>(stackCount);
        for (int i = 0; i < stackCount; i++)
        {
            challangeLinearStack.Add(PlayerPrefs.GetInt("clst" + i, -1));
        }

        // An empty save builds a fresh set, which also saves it.
        if (currentChallanges.Count == 0)
        {
            BuildChallanges(Singleton<PlayerInfo>.Instance.level);
        }

        ReplaceCompletedChallanges();

        UpdateTaskAllow();
    }

    /// <summary>
    /// Completed challenges are collected first and removed afterwards, because removing from a
    /// list while a foreach walks it throws.
    /// </summary>
    public void ReplaceCompletedChallanges()
    {
        List<IMChallange> tempForRemove = new List<IMChallange>();
        foreach (var challange in currentChallanges)
        {
            if (challange.isCompleted)
            {
                tempForRemove.Add(challange);
            }
        }
        foreach (var challange in tempForRemove)
        {
            currentChallanges.Remove(challange);
        }
        bool needForUpdate = false;
        perRoundCounter = 0;
        levelPrice = Singleton<PlayerInfo>.Instance.GetlevelStarCost(Singleton<PlayerInfo>.Instance.level);
        // Loops until the minimum is reached; _buildChallange as shown never returns null.
        while (currentChallanges.Count < minChallanges)
        {
            MChallange temp = _buildChallange(Singleton<PlayerInfo>.Instance.level);
            if (temp != null)
            {
                needForUpdate = true;
                currentChallanges.Add(temp);
            }
        }

        // Saves only when something was added.
        if (needForUpdate)
        {
            Serialize();
            UpdateTaskAllow();
        }
    }

    /// <summary>
    /// Each challenge saves under its list index, matching the MChallange(i) reload in Deserialize.
    /// Entries beyond the stored count are ignored on load.
    /// </summary>
    public void Serialize()
    {
        SPlayerPrefs.SetInt("rewardsTotal", rewardsTotal);
        SPlayerPrefs.SetString("nextDailyTime", nextUtcDailyTime.Ticks.ToString());
        int challangeId = 0;
        PlayerPrefs.SetInt("chall", currentChallanges.Count);
        foreach (var challange in currentChallanges)
        {
            challange.Serialize(challangeId++);
        }

        PlayerPrefs.SetInt("clst_c", challangeLinearStack.Count);
        for (int i = 0; i < challangeLinearStack.Count; i++)
        {
            PlayerPrefs.SetInt("clst" + i, challangeLinearStack[i]);
        }
    }

    public string GetRndChallangeMess()
    {
        return currentChallanges[UnityEngine.Random.Range(0, currentChallanges.Count)].GetMessage();
    }

    /// <summary>
    /// Each frame it prunes orphaned task objects, updates every subtask, and updates only the
    /// tasks of challenges that are valid under current subfactors.
    /// </summary>
    void Update()
    {
        // Stays true if every challenge is completed, and also when the list is empty, either of
        // which triggers a rebuild outside gameplay.
        bool forceNew = true;

        foreach (Transform child in taskHolder)
        {
            bool ok = false;
            foreach (var challange in currentChallanges)
            {
                if (child == challange.taskRef.transform || (challange.subTaskRef && child == challange.subTaskRef.transform))
                {
                    ok = true;
                    break;
                }
            }
            if (!ok)
                Destroy(child.gameObject);
        }

        foreach (var challange in currentChallanges)
        {
            if (challange.subTaskRef != null)
                challange.subTaskRef.TaskUpdate();
            if (!challange.isCompleted)
                forceNew = false;
        }
        // Rebuilds only while not in GAME_PLAY, so completed challenges remain visible during a
        // round.
        if (forceNew && Singleton<GameController>.Instance.gameState != GameController.GameState.GAME_PLAY)
        {
            BuildChallanges(Singleton<PlayerInfo>.Instance.level);
        }

        foreach (var challange in challangeValidBySubs)
        {
            challange.taskRef.TaskUpdate();
        }
    }


    void OnGUI()
    {
    }


    /// <summary>
    /// Parameters reach only challenges that passed UpdateTaskAllow.
    /// </summary>
    public void AddMData(MParameter mParrameter)
    {
        foreach (var challange in challangeValidBySubs)
        {
            challange.Add(mParrameter);
        }
    }

    public void SetData(MParameter mParameter)
    {
        foreach (var challange in challangeValidBySubs)
        {
            challange.Set(mParameter);
        }
    }


    public void ClearMData(MParameter mParrameter)
    {
        foreach (var challange in challangeValidBySubs)
        {
            challange.Clear(mParrameter);
        }
    }

    public void AddMSubFactor(string subFactorName, float subFactor) //если есть into выставляем
    {
        // Overwrites any earlier value for the same name and then refreshes validity.
        subFactors[subFactorName] = subFactor;
        UpdateTaskAllow();
    }

    /// <summary>
    /// Ends the round, replaces completed challenges, and opens the LevelSetting popup only to
    /// refresh it without animation before closing it at once.
    /// </summary>
    public void UpdateChallangeMenuState()
    {
        OnEndRound();
        ReplaceCompletedChallanges();
        PopUpLevelSetting levelSetting = (PopUpLevelSetting)Singleton<PopUpController>.Instance.ShowPopUp("LevelSetting");
        levelSetting.UpdateNoAnim();
        levelSetting.ForceClose();


    }
    public void RemoveMSubFactor(string subFactorName)
    {
        subFactors.Remove(subFactorName);
        UpdateTaskAllow();
    }

    //обновление всех квестов учитывая sub-параметры 
    void UpdateTaskAllow()
    {
        challangeValidBySubs.Clear();
        foreach (var challange in currentChallanges)
        {
            // A challenge without a subtask is always valid. When its factor is present, the
            // subtask's own IsValid decides; when the factor is absent, it is valid only if the
            // subtask compares with COMPARE_NOT_EQUAL.
            bool isValid = (challange.subTaskRef == null);
            if (!isValid)
            {
                float subFactor = -1f;
                if (subFactors.TryGetValue(challange.subTaskRef.MSubParamName, out subFactor))
                    isValid = challange.subTaskRef.IsValid(subFactor, challange.GetSubValue());
                else
                    isValid = (challange.subTaskRef.subCompare == MSubTask.SubCompare.COMPARE_NOT_EQUAL);
            }
            if (isValid)
            {
                challangeValidBySubs.Add(challange);
            }

        }
    }

    /// <summary>
    /// Each challenge receives its list index, the same id Serialize uses.
    /// </summary>
    public void OnEndRound()
    {
        int challangeId = 0;
        foreach (var challange in currentChallanges)
        {
            challange.OnEndRound(challangeId++);
        }
    }


    public float GetSubFactor(string subFactorName, out bool isExist)//выставлен ли в данный момент такий под параметр
    {
        float subValue = -1f;
        // When the name is absent, TryGetValue overwrites subValue with 0, so the result is 0 with
        // isExist false.
        isExist = subFactors.TryGetValue(subFactorName, out subValue);
        return subValue;
    }

    private void LoadTasks()
    {
        // Tasks are keyed by asset name; a later asset with the same name replaces an earlier one
        // in the dictionary.
        awailableTasks = Resources.LoadAll<MTask>("Tasks");
        awailableSubTasks = Resources.LoadAll<MSubTask>("SubTasks");

        foreach (MTask task in awailableTasks)
        {
            task.Build();
            awailableTasksByName[task.name] = task;
        }
        //generate only generic
        List<MTask> genericAwailableTasksList = new List<MTask>();
        // The generic subset keeps load order, which fixes which task sits at index 3 for the
        // fallback.
        foreach (var task in awailableTasks)
        {
            if (task.isGeneric)
                genericAwailableTasksList.Add(task);
        }

        awailableGenericTasks = genericAwailableTasksList.ToArray();

        foreach (MSubTask task in awailableSubTasks)
        {
            task.Build();
        }


        // Seven days; rewardsTotal indexes this array and wraps to 0 after the last entry.
        daylyRewards = new DaylyReward[]
        {
            new DaylyReward(){drt = DaylyRewardType.SOULS, value=300},
            new DaylyReward(){drt = DaylyRewardType.SOULS, value=500},
            new DaylyReward(){drt = DaylyRewardType.GEMS, value=5},
            new DaylyReward(){drt = DaylyRewardType.SOULS, value=2500},
            new DaylyReward(){drt = DaylyRewardType.GEMS, value=10},
            new DaylyReward(){drt = DaylyRewardType.GEMS, value=15},
            new DaylyReward(){drt = DaylyRewardType.GEMS, value=30}
        };
    }


    public struct DaylyReward
    {
        public DaylyRewardType drt;
        public int value;
    }

    public enum DaylyRewardType
    {
        SOULS,
        GEMS,
        SKIN,
        HAT,
        BODY,
        LEGS,
        CHARACTER,
        STARS,
        TROPHY
    }

    /// <summary>
    /// Accepts only the day equal to rewardsTotal. It advances the chain and sets the next time to
    /// server time plus twelve hours. Collecting day 6 takes the counter to 7, which wraps to 0. It
    /// does not save by itself.
    /// </summary>
    public bool CollectDaylyReward(int day)
    {

        if (rewardsTotal == day)
        {
            rewardsTotal++;
            nextUtcDailyTime = Singleton<ServerTiming>.Instance.utcDateTime + daylyDay;
            Debug.Log("CollectDaylyReward nextUtcDailyTime=" + nextUtcDailyTime.Hour + ":" + nextUtcDailyTime.Minute + ":" + nextUtcDailyTime.Second);
            if (rewardsTotal >= daylyRewards.Length) //если все забрал ? значит по новой
                rewardsTotal = 0;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Resets the chain to day 0. An already started chain gets a next time of now, so the reward
    /// is immediately due, while an unstarted one (-1) must wait twelve hours. Each branch then
    /// asks ServerTiming to refresh and recomputes the time in its callback.
    /// </summary>
    public void BreakDayChain()
    {
        Debug.Log("BreakDayChain");
        if (rewardsTotal >= 0)
        {
            Debug.Log("lose chain");
            rewardsTotal = 0;
            nextUtcDailyTime = Singleton<ServerTiming>.Instance.utcDateTime;
            Singleton<ServerTiming>.Instance.CheckTime(endCheck);
            Serialize();
        }
        else
        {
            rewardsTotal = 0;
            nextUtcDailyTime = Singleton<ServerTiming>.Instance.utcDateTime;
            try
            {
                nextUtcDailyTime = nextUtcDailyTime.AddHours(daylyDay.TotalHours);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
            Singleton<ServerTiming>.Instance.CheckTime(endCheck2);
            Serialize();
        }
    }


    /// <summary>
    /// Ignores isOk and resets the deadline to the refreshed server time.
    /// </summary>
    void endCheck(bool isOk)
    {
        Debug.Log("endCheck");
        nextUtcDailyTime = Singleton<ServerTiming>.Instance.utcDateTime;
        Serialize();
    }

    /// <summary>
    /// Ignores isOk and sets the deadline twelve hours after the refreshed server time.
    /// </summary>
    void endCheck2(bool isOk)
    {
        Debug.Log("endCheck2");
        nextUtcDailyTime = Singleton<ServerTiming>.Instance.utcDateTime;
        try {  
            nextUtcDailyTime = nextUtcDailyTime.AddHours(daylyDay.TotalHours);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
        Serialize();
    }



    public int GetChallangeCount()
    {
        return currentChallanges.Count;
    }

    /// <summary>
    /// Returns 0 when no task exists or every loadID is 0 or less.
    /// </summary>
    public int GetMaxTaskLoadID()
    {
        int loadIdMax = 0;
        foreach (MTask task in awailableTasks)
        {
            if (task.loadID > loadIdMax)
                loadIdMax = task.loadID;
        }
        return loadIdMax;
    }


    public int GetMaxSubTaskLoadID()
    {
        int loadIdMax = 0;
        foreach (MSubTask task in awailableSubTasks)
        {
            if (task.loadID > loadIdMax)
                loadIdMax = task.loadID;
        }
        return loadIdMax;
    }

    /// <summary>
    /// A negative ID or one with no match passes null for that part, and the challenge is then
    /// activated under the holder.
    /// </summary>
    public void AttachTaskSubTask(MChallange mChallange, int loadTaskID, int loadSubTaskID)
    {
        MTask task = null;
        MSubTask subTask = null;
        if (loadTaskID >= 0)
        {
            for (int i = 0; i < awailableTasks.Length; i++)
            {
                if (awailableTasks[i].loadID == loadTaskID)
                {
                    task = awailableTasks[i];
                    break;
                }
            }
        }
        if (loadSubTaskID >= 0)
        {
            for (int i = 0; i < awailableSubTasks.Length; i++)
            {
                if (awailableSubTasks[i].loadID == loadSubTaskID)
                {
                    subTask = awailableSubTasks[i];
                    break;
                }
            }
        }
        mChallange.AttachTaskSubTask(task, subTask);
        mChallange.Activate(taskHolder);
    }


    /// <summary>
    /// Throws if id is outside the current list.
    /// </summary>
    public IMChallange GetChallange(int id)
    {
        return currentChallanges[id];
    }

    /// <summary>
    /// Uses reference equality and returns -1 when the challenge is not in the list.
    /// </summary>
    public int GetChallangeID(IMChallange challange)
    {
        for (int i = 0; i < currentChallanges.Count; i++)
        {
            if (currentChallanges[i] == challange)
                return i;
        }
        return -1;
    }

    public bool IsChallangeExist(IMChallange c)
    {
        foreach (var ch in currentChallanges)
        {
            if (ch == c)
                return true;
        }
        return false;
    }
}
