/*
 * Drives separate game instances through Player by sending click and key commands, then reads back
 * their rendered screen trees and logs to check creating, joining and leaving rooms. In the
 * multi-player tests the host starts first and a second Player joins with the id the host got;
 * both sides' logs are then checked. Each Player is disposed by its using declaration when the
 * test ends.
 */
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Rooms: create, join from a second copy of the game, leave.</summary>
public class RoomTests
{
    [Fact]
    public void CreatingARoomOpensTheClassroomWithItsId()
    {
        using var alice = Player.Host(out var roomId);
        // Room ids are all digits, so joining with "abc" fails as an invalid id, while "12345"
        // gets the different connection error.
        Assert.Matches(new Regex("^[0-9]+$"), roomId);
        Assert.Contains($"lobby id: {roomId}", alice.Log);
    }

    [Fact]
    public void WithoutSteamCreatingARoomShowsTheErrorDialog()
    {
        // A null user is expected to end in the error dialog instead of a room.
        using var player = new Player(null);
        player.ScreenWith("CreateRoom");
        player.Send("click CreateRoom");
        var screen = player.ScreenWith("ErrorDialog");
        Assert.Contains("Message [Text \"Steam is not open. Open Steam and try again.\"]", screen);
        // The dialog's controls must be interactable, or the OK click below could not close it.
        Assert.DoesNotContain("interactable=False", screen);
        player.Send("click OK");
        Assert.DoesNotContain("ErrorDialog", player.Screen());
    }

    [Fact]
    public void ASecondPlayerJoinsTheRoomByItsId()
    {
        using var alice = Player.Host(out var roomId);
        using var bob = new Player(Player.User("bob"));
        bob.Join(roomId);
        Assert.Equal(roomId, bob.RoomId());
        Assert.Contains("members: 2/20", bob.Log);
        // The host's log names the joiner as bob followed by hex characters, so the pattern
        // matches only that shape.
        Assert.Matches(new Regex("bob[0-9a-f]+joined"), alice.WaitFor("joined"));
    }

    [Fact]
    public void JoiningWithABadIdShowsWhy()
    {
        using var bob = new Player(Player.User("bob"));
        bob.Join("abc");
        Assert.Contains("Message [Text \"Invalid ID.\"]", bob.ScreenWith("ErrorDialog"));
        bob.Send("click OK");
        bob.Join("12345");
        Assert.Contains("Message [Text \"Unable to connect. Verify the room ID and your internet connection.\"]", bob.ScreenWith("ErrorDialog"));
        // Checked again after the second error, so a failed connection must also leave the dialog
        // clickable.
        Assert.DoesNotContain("interactable=False", bob.Screen());
    }

    [Fact]
    public void LeavingGoesBackToTheMenuAndTheOthersSeeIt()
    {
        using var alice = Player.Host(out var roomId);
        using var bob = new Player(Player.User("bob"));
        bob.Join(roomId);
        bob.RoomId();
        bob.Send("key Escape");
        bob.ScreenWith("Leave");
        bob.Send("click Leave");
        Assert.Contains("CreateRoomText [Text \"or create a room\"]", bob.ScreenWith("CreateRoom"));
        // The leading space keeps WaitFor from stopping at another word that contains "left".
        Assert.Matches(new Regex("bob[0-9a-f]+ left"), alice.WaitFor(" left"));
    }
}
