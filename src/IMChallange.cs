/// <summary>
/// A challenge as the task controller and the challenge UI see it; MChallange implements it.
/// </summary>
public interface IMChallange
{
    bool isCompleted { get; }
    float starReward { get; }
    MTask taskRef { get; }
    MSubTask subTaskRef { get; }

    int GetLimmit();
    int GetValue();
    int GetSubValue();
    void Add(MParameter mParrameter);
    void Set(MParameter mParrameter);
    void Clear(MParameter mParrameter);
    void Delete();
    void Skip();
    bool IsSkipForeReward();
    void GenerateTopMess(TopPopMess tppm, float showTime = 2f);
    string GetMessage();
    string GetMainMessageOnly();
    void OnEndRound(int sid);
    void Serialize(int sID);
    IMChallange Copy();
}
