/*
 * Tracks one challenge: a target count (limmit), the current progress and a star reward, tied to a
 * task template and an optional subtask template. The constructors set the target and reward.
 * Activate then clones the templates under a holder transform, and Add, Set, Clear and Skip act on
 * those clones. Every progress change goes through _add, which decides when to show a top message
 * and awards the stars once, when the target is reached. Serialize and DeSerialize store the state
 * under keys prefixed with the slot id, and OnEndRound saves before it resets per-round progress.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MChallange : IMChallange
{
    public MTask _taskRef;
    public MSubTask _subTaskRef;
    private bool isSkipForeReward = true;
    public bool isPerRound;
    public IntEnc limmit;
    public IntEnc value;
    public IntEnc subValue;
    public static int uniqueTaskID = 0;
    private int seccondParram;
    private int _uniqueID;
    public float starReward
    {
        get;
        protected set;
    }
    public bool isCompleted
    {
        get;
        protected set;
    }
    public int uniqueID
    {
        get
        {
            return _uniqueID;
        }
    }
    public MTask taskRef
    {
        get
        {
            return _taskRef;
        }
    }
    public MSubTask subTaskRef
    {
        get
        {
            return _subTaskRef;
        }
    }
    private bool wasActivated;
    /// <summary>
    /// Templates given at construction or reattached on load; _taskRef and _subTaskRef hold the
    /// clones that Activate makes from them.
    /// </summary>
    MTask instantTaskRef;
    MSubTask instantTsubTaskRef;
    protected MChallange()
    {
    }
    public MChallange(int sID)
    {
        DeSerialize(sID);
    }
    /// <summary>
    /// The target comes from the task's local or global progress curve at this level and is rounded
    /// down to a step that grows with its size.
    /// </summary>
    public MChallange(int level, MTask taskRef, MSubTask mSubTask, bool isPerRound, int stars)
    {
        AttachTaskSubTask(taskRef, mSubTask);
        isSkipForeReward = UnityEngine.Random.Range(0, 2) == 0;
        subValue = 1;
        // The task's forcePrice replaces the given stars only when the level has reached
        // forcePriceMinLvl and forcePrice is non-zero.
        starReward = level < taskRef.forcePriceMinLvl || taskRef.forcePrice == 0 ? stars : taskRef.forcePrice;
        // A task marked globalOnly can never count per round, whatever the caller asks.
        this.isPerRound = isPerRound && !taskRef.globalOnly;
        if (this.isPerRound)
            limmit = (int)Mathf.Ceil(taskRef.progressLocalCurve.Evaluate(level));
        else
            limmit = (int)Mathf.Ceil(taskRef.progressCurve.Evaluate(level));
        // Example: a curve value of 737.2 is ceiled to 738, then truncated to 147 steps of 5,
        // giving 735; 1234 becomes 1000 with steps of 500. Only targets up to 50 are raised to at
        // least 1.
        if (limmit <= 50)
        {
            limmit = ((int)(limmit / (IntEnc)1f)) * 1;
            limmit = Mathf.Max(limmit, 1);
        }
        else if (limmit <= 1000)
        {
            limmit = ((int)(limmit / (IntEnc)5f)) * 5;
        }
        else if (limmit < 100000)
        {
            limmit = ((int)(limmit / (IntEnc)500f)) * 500;
        }
        else if (limmit < 1000000)
        {
            limmit = ((int)(limmit / (IntEnc)5000f)) * 5000;
        }
        else
        {
            limmit = ((int)(limmit / (IntEnc)10000f)) * 10000;
        }
        value = 0;

    }
    /// <summary>
    /// Takes an explicit target and star count instead of using the curves; the target is still
    /// forced to at least 1.
    /// </summary>
    public MChallange(int level, MTask taskRef, MSubTask mSubTask, bool isPerRound, int stars, int limmit, int secondParram = 0)
    {
        this.seccondParram = secondParram;
        AttachTaskSubTask(taskRef, mSubTask);
        isSkipForeReward = UnityEngine.Random.Range(0, 2) == 0;
        subValue = 1;
        starReward = stars;

        this.isPerRound = isPerRound && !taskRef.globalOnly;
        this.limmit = Mathf.Max(limmit, 1);
        value = 0;

    }
    public int GetLimmit()
    {
        return limmit;
    }
    public int GetValue()
    {
        return value;
    }
    public int GetSubValue()
    {
        return subValue;
    }
    public bool IsPerRound()
    {
        return isPerRound;
    }
    public void AttachTaskSubTask(MTask taskRef, MSubTask mSubTask)
    {
        instantTaskRef = taskRef;
        instantTsubTaskRef = mSubTask;
    }
    /// <summary>
    /// Runs its body only once. It clones the templates under holder, and until then taskRef and
    /// subTaskRef are null, which Add, Set, Clear and _add need filled.
    /// </summary>
    public void Activate(Transform holder)
    {
        if (!wasActivated)
        {
            wasActivated = true;
            if (instantTaskRef)
            {
                _taskRef = GameObject.Instantiate(instantTaskRef);
                _taskRef.transform.SetParent(holder);
                _taskRef.SetSecParram(seccondParram);
                _taskRef.name = _taskRef.name;
            }
            if (instantTsubTaskRef != null)
            {
                _subTaskRef = GameObject.Instantiate(instantTsubTaskRef);
                _subTaskRef.transform.SetParent(holder);
                _subTaskRef.name = _subTaskRef.name;
            }
        }
    }
    public void GenSecParram()
    {
        if (_taskRef)
            _taskRef.GenSecparram();
    }
    /// <summary>
    /// Templates are stored by loadID, or -1 when absent. The isfr and ihs flags go to PlayerPrefs
    /// instead of SPlayerPrefs, so DeSerialize must read them from the same place.
    /// </summary>
    public virtual void Serialize(int sID)
    {
        SPlayerPrefs.SetInt(sID + "type", 0);
        SPlayerPrefs.SetInt(sID + "limmit", limmit);
        SPlayerPrefs.SetInt(sID + "value", value);
        SPlayerPrefs.SetInt(sID + "sparram", seccondParram);
        SPlayerPrefs.SetInt(sID + "subValue", subValue);
        SPlayerPrefs.SetInt(sID + "starReward", (int)starReward);
        SPlayerPrefs.SetInt(sID + "isCompleted", isCompleted ? 1 : 0);
        SPlayerPrefs.SetInt(sID + "isPerRound", isPerRound ? 1 : 0);


        SPlayerPrefs.SetInt(sID + "taskRef", instantTaskRef ? instantTaskRef.loadID : -1);
        SPlayerPrefs.SetInt(sID + "subTaskRef", instantTsubTaskRef ? instantTsubTaskRef.loadID : -1);
        PlayerPrefs.SetInt(sID + "isfr", isSkipForeReward ? 1 : 0);
        PlayerPrefs.SetInt(sID + "ihs", isFirstShow ? 1 : 0);
    }

    bool isFirstShow;
    bool isFullShow;
    /// <summary>
    /// The stored target is clamped to at least 1, and MTaskController receives the loadIDs so it
    /// can reattach the templates. isFullShow is not stored, so the completion message can show
    /// again after a load.
    /// </summary>
    public virtual void DeSerialize(int sID)
    {
        limmit = Mathf.Max(1, SPlayerPrefs.GetInt(sID + "limmit"));
        value = SPlayerPrefs.GetInt(sID + "value");
        seccondParram = SPlayerPrefs.GetInt(sID + "sparram", 0);
        subValue = SPlayerPrefs.GetInt(sID + "subValue");
        starReward = SPlayerPrefs.GetInt(sID + "starReward");
        isCompleted = SPlayerPrefs.GetInt(sID + "isCompleted") == 1;
        isPerRound = SPlayerPrefs.GetInt(sID + "isPerRound") == 1;
        int taskLoadID = SPlayerPrefs.GetInt(sID + "taskRef");
        int subTaskLoadID = SPlayerPrefs.GetInt(sID + "subTaskRef");
        isFirstShow = PlayerPrefs.GetInt(sID + "ihs", 0) == 1;
        isSkipForeReward = PlayerPrefs.GetInt(sID + "isfr", 0) == 1;
        Singleton<MTaskController>.Instance.AttachTaskSubTask(this, taskLoadID, subTaskLoadID);
    }

    /// <summary>
    /// The copy shares the same cloned task objects and takes neither the templates nor the second
    /// parameter.
    /// </summary>
    public virtual IMChallange Copy()
    {
        return new MChallange()
        {
            _taskRef = _taskRef,
            _subTaskRef = _subTaskRef,
            isPerRound = isPerRound,
            limmit = limmit,
            value = value,
            subValue = subValue,
            starReward = starReward,
            isCompleted = isCompleted
        };
    }
    /// <summary>
    /// Reference equality on the clones, so two challenges match only if they point at the same
    /// instances.
    /// </summary>
    public bool Compare(MChallange other)
    {
        return _taskRef == other._taskRef && _subTaskRef == other._subTaskRef;
    }
    public virtual string GetProgress()
    {
        return value + " / " + limmit;
    }
    /// <summary>
    /// Progress counts only when both the parameter kind and its second value match the task.
    /// </summary>
    public virtual void Add(MParameter mParrameter)
    {
        if (taskRef.mparram == mParrameter.mparram && taskRef.GetSecParram() == mParrameter.value2)
        {

            _add(mParrameter.value);
        }
    }
    public virtual void Set(MParameter mParrameter)
    {
        if (taskRef.mparram == mParrameter.mparram && taskRef.GetSecParram() == mParrameter.value2)
        {

            // Goes through _add(0) so that messages and completion are checked on the new value.
            value = mParrameter.value;
            _add(0);
        }
    }
    public virtual void Clear(MParameter mParrameter)
    {
        if (taskRef.mparram == mParrameter.mparram && taskRef.GetSecParram() == mParrameter.value2)
        {
            value = 0;
            _add(0);
        }
    }
    public virtual void Skip()
    {
        // Adding the full target always reaches it, so _add clamps the value and awards the stars
        // if the challenge was not already complete.
        _add(limmit);
        isCompleted = true;
    }
    public bool IsSkipForeReward()
    {
        return isSkipForeReward;
    }
    public void GenerateTopMess(float showTime = 2f)
    {
        Singleton<TopPopMessGenerator>.Instance.ShowMess(TopPopMess.Type.CHALLANGE, GetMessage(), value + " / " + limmit, Singleton<MTaskController>.Instance.GetChallangeID(this), null, showTime);
    }
    public void GenerateTopMess(TopPopMess tppm, float showTime = 2f)
    {
        Singleton<TopPopMessGenerator>.Instance.ShowMessWithPopMess(tppm, TopPopMess.Type.CHALLANGE, GetMessage(), value + " / " + limmit, Singleton<MTaskController>.Instance.GetChallangeID(this), null, showTime);
    }
    /// <summary>
    /// A negative value is reset to 0 first. The first update in each round and the update that
    /// reaches the target each show a message; tasks whose target is at most forceShowLimmit show
    /// one on every update until the target is reached. Example: limmit 10, value 8, v 5 gives 13,
    /// which is clamped to 10, and the stars are awarded.
    /// </summary>
    private void _add(int v)
    {


        if (value < 0) value = 0;
        bool showMess = false;
        if (!isFirstShow)
        {
            showMess = true;
            isFirstShow = true;
        }
        if (!isFullShow)
        {
            if (value + v >= limmit)
            {
                showMess = true;
                isFullShow = true;
            }
        }
        value += v;
        if (showMess || (limmit <= _taskRef.forceShowLimmit && !isFullShow))
            GenerateTopMess();
        if (value >= limmit)
        {
            value = limmit;
            // Guards against paying the star reward twice.
            if (!isCompleted)
            {
                Debug.Log("Finish challange : [" + GetMainMessageOnly() + "]");
                Singleton<PlayerInfo>.Instance.AddStarAndSerrialize(starReward, false);
            }
            isCompleted = true;

        }
    }




    /// <summary>
    /// Leaves the challenge empty: target 1, no task clones, no reward, not completed.
    /// </summary>
    public void Delete()
    {

        limmit = 1;
        value = 0;
        subValue = 0;
        if (_taskRef)
            _taskRef.Delete();
        _taskRef = null;
        if (_subTaskRef)
            _subTaskRef.Delete();
        _subTaskRef = null;
        isCompleted = false;
        starReward = 0;

    }

    public virtual void OnEndRound(int sid)
    {
        // Saving comes before the per-round reset, so the stored value is the progress at the end
        // of the round; clearing isFirstShow lets the next round's first update show a message
        // again.
        Serialize(sid);
        if (isPerRound)
        {
            value = 0;
        }
        isFirstShow = false;
    }

    public virtual string GetMessage()
    {
        // The task's format string gets the target as its argument, then the subtask text for
        // subValue and, for per-round challenges, the localized IN_A_RUN suffix.
        return string.Format(taskRef.GetMessage(), (int)limmit) + (subTaskRef != null ? " " + subTaskRef.GetMessage(subValue) : String.Empty) + " " + (isPerRound ? Singleton<LocalizationController>.Instance.GetStr("IN_A_RUN") :
            String.Empty);
    }
    public virtual string GetMainMessageOnly()
    {
        // Uses the task's short message when it has one, otherwise the full one, and leaves out
        // the subtask text.
        return string.Format(taskRef.GetShortMessage() != null ? taskRef.GetShortMessage() : taskRef.GetMessage(), (int)limmit) + " " + (isPerRound ? Singleton<LocalizationController>.Instance.GetStr("IN_A_RUN") :
            String.Empty);
    }

}
