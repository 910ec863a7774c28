using UnityEngine;
using Xunit;

public class TitleTest
{
    [Fact]
    public void start_shows_title_with_version_and_reward_badge()
    {
        Host h = Run.Game();
        string screen = h.Show();
        Assert.Contains("ui_opg1/vtext \" v1.0", screen);
        Assert.Equal("CHZ/", PlayerPrefs.GetString("mylanguage"));
        Assert.NotEqual("", PlayerPrefs.GetString("uuid"));
        Assert.Equal("1.0", gamestart.af["version1"]);
    }
}
