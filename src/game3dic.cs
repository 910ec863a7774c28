/// <summary>
/// One entry of the JSON list in sf["game3dic"]: the question's key and an answer's val.
/// </summary>
public class game3dic
{
    public string key;
    public string val;
}
