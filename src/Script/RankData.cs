/// <summary>
/// A plain rank entry. SetValue overwrites all four fields in one call.
/// </summary>
public class RankData
{
    public int userid;
    public int rank;
    public int score;
    public string nickname;

    public void SetValue(int userid, int rank, int score, string nickname)
    {
        this.userid = userid;
        this.rank = rank;
        this.score = score;
        this.nickname = nickname;
    }
}
