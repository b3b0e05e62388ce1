/*
 * Starts a game with no user and checks where the version check leads: to the main menu when
 * versions match, to an exit-and-update prompt when version 0.9 is served, and to a connection
 * failure when nothing answers. The second Player argument gives the version source, either from
 * Player.Serve or as a plain address. The lang argument sets the system language that the menu
 * text follows.
 */
using Xunit;

/// <summary>The version check (Init scene) and the main menu.</summary>
public class StartTests
{
    [Fact]
    public void TheGameOfTheServersVersionOpensTheMenu()
    {
        using var player = new Player(null);
        var screen = player.ScreenWith("CreateRoom");
        Assert.Contains("InputField - Join Room", screen);
        Assert.DoesNotContain("ControllerChecker", screen);
    }

    [Fact]
    public void AnOutdatedGameOffersExitAndUpdate()
    {
        using var player = new Player(null, Player.Serve("0.9"));
        var screen = player.ScreenWith("The application is outdated");
        Assert.Contains("Exit [Image sprite=none color=255,255,255,255] [Button interactable=True]\n      Text [Text \"Exit\"]", screen);
        Assert.Contains("Text [Text \"Update\"]", screen);
        player.Send("click Update");
        // Update must produce an OpenURL call in the log before Exit is tried.
        player.WaitFor("OpenURL https://app-site.example/virtual_school");
        player.Send("click Exit");
        Assert.True(player.HasExited);
    }

    [Fact]
    public void NoVersionServerIsAConnectionFailure()
    {
        // Port 1 on the loopback address is expected to have no server listening, which gives the
        // failure screen.
        using var player = new Player(null, "http://127.0.0.1:1/virtual_school/version.html");
        var screen = player.ScreenWith("Connection failure");
        // Unlike the outdated case, a connection failure offers no Exit button.
        Assert.DoesNotContain("Exit", screen);
    }

    [Theory]
    [InlineData("pt_BR.UTF-8", "ou crie uma sala", "Entre em uma sala", "Criar", "Entrar")]
    [InlineData("it_IT.UTF-8", "o crea una stanza", "Entra in una stanza", "Crea", "Entra")]
    [InlineData("fr_FR.UTF-8", "or create a room", "Join a room", "Create", "Join")]
    public void TheMenuSpeaksTheSystemsLanguage(string lang, string createText, string joinText, string create, string join)
    {
        using var player = new Player(null, lang: lang);
        var screen = player.ScreenWith("CreateRoom");
        Assert.Contains($"CreateRoomText [Text \"{createText}\"]", screen);
        Assert.Contains($"JoinRoomText [Text \"{joinText}\"]", screen);
        // Each button line is matched together with its indented child Text line, which ties the
        // label to that exact button.
        Assert.Contains($"CreateRoom [Image sprite=none color=255,255,255,255] [Button interactable=True]\n      Text [Text \"{create}\"]", screen);
        Assert.Contains($"JoinRoom [Image sprite=none color=255,255,255,255] [Button interactable=True]\n      Text [Text \"{join}\"]", screen);
    }
}
