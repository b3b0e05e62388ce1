/*
 * Checks the classroom from the players' side. Each test starts one or two game processes through
 * Player, drives them with input commands and asserts on the text screen they print. Most steps
 * wait with ScreenWith until a state has synced instead of reading a single frame. Avatar cuts an
 * avatar's position, rotation and state out of such a screen, and Alone gives a host with avatar 1
 * and nobody else in the room.
 */
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The classroom: avatars, movement and its sync, the mode switch, the whiteboard, the in-game menu.</summary>
public class ClassroomTests
{
    /// <summary>The avatar's position, rotation and state on that line of the screen.</summary>
    static string Avatar(string screen, string name) => Regex.Match(screen, name + @" \[avatar (.*)\]").Groups[1].Value;

    /// <summary>
    /// The room ID is thrown away, and waiting for the avatar line makes sure the character has
    /// spawned before the test sends any input.
    /// </summary>
    static Player Alone()
    {
        var alice = Player.Host(out _);
        alice.Send("click Character1");
        alice.ScreenWith("character1 [avatar");
        return alice;
    }

    [Fact]
    public void AnAvatarAppearsForEveryoneWithItsNickname()
    {
        using var alice = Player.Room(out var bob);
        // bob comes back through an out parameter, so this nested using ends his process first and
        // alice's after it.
        using (bob)
        {
            var screen = alice.Screen();
            Assert.Matches(new Regex("character1 \\[avatar .*\\]\n  FirstPersonCamera\n  GroundCheck\n  Canvas\n    Nickname \\[Text \"alice"), screen);
            // A remote avatar is named by a 17-digit number, as a Steam id is, and carries no
            // FirstPersonCamera.
            Assert.Matches(new Regex("[0-9]{17} \\[avatar .*\\]\n  GroundCheck\n  Canvas\n    Nickname \\[Text \"bob"), screen);
            Assert.DoesNotContain("ChooseCharacter", screen);
            Assert.Matches(new Regex("[0-9]{17} \\[avatar .*\\]\n  GroundCheck\n  Canvas\n    Nickname \\[Text \"alice"), bob.Screen());
        }
    }

    [Fact]
    public void TheAvatarWalksWhereItFacesOnTheFloorAndTheOthersFollow()
    {
        using var alice = Player.Room(out var bob);
        using (bob)
        {
            alice.Send("axis Vertical=1", "wait 20");
            Assert.Matches(@"position=\(0\.00, 0\.00, [0-9.]+\) rotation=\(0\.00, 0\.00, 0\.00\) state=1", Avatar(alice.ScreenWith("state=1"), "character1"));
            // Mouse X turns the avatar to a positive y angle. Walking back then pushes x negative,
            // while z stays positive from the earlier forward walk, and state 2 shows on the walk
            // back.
            alice.Send("axis Vertical=0", "axis Mouse X=1", "wait 20", "axis Mouse X=0", "axis Vertical=-1", "wait 20");
            Assert.Matches(@"position=\(-[0-9.]+, 0\.00, [0-9.]+\) rotation=\(0\.00, [0-9.]+, 0\.00\) state=2", Avatar(alice.ScreenWith("state=2"), "character1"));
            alice.Send("axis Vertical=0", "key C");
            var screen = alice.ScreenWith("state=0");
            Assert.Contains("ThirdPersonCamera", screen);
            Assert.DoesNotContain("FirstPersonCamera", screen);
            // bob's screen is polled for alice's exact avatar text, so her position, rotation and
            // state must all have reached him.
            Assert.Contains(Avatar(screen, "character1"), bob.ScreenWith(Avatar(screen, "character1")));
        }
    }

    [Fact]
    public void InWhiteboardModeTheAvatarStaysStill()
    {
        using var alice = Alone();
        alice.Send("key LeftControl", "axis Vertical=1", "wait 20", "axis Vertical=0");
        var screen = alice.ScreenWith("mode_whiteboard");
        Assert.Contains("position=(0.00, 0.00, 0.00)", Avatar(screen, "character1"));
        // A second LeftControl switches back to character mode.
        alice.Send("key LeftControl");
        alice.ScreenWith("Mode [Image sprite=mode_character");
    }

    [Fact]
    public void OnlyTheOwnerWritesOnTheWhiteboardAndEveryoneReadsIt()
    {
        using var alice = Player.Room(out var bob);
        using (bob)
        {
            alice.Send("key LeftControl", "type Hello", "key Return", "type World", "key Backspace");
            Assert.Contains("Whiteboard [Text \"Hello\\nWorl\"]", alice.ScreenWith("Worl"));
            bob.ScreenWith("Whiteboard [Text \"Hello\\nWorl\"]");
            // bob is not the owner, so his typing leaves the board at alice's text, and the wait
            // gives any change time to show.
            bob.Send("key LeftControl", "type Bob", "key Backspace", "wait 10");
            bob.ScreenWith("mode_whiteboard");
            Assert.Contains("Whiteboard [Text \"Hello\\nWorl\"]", bob.Screen());
            Assert.Contains("Whiteboard [Text \"Hello\\nWorl\"]", alice.Screen());
        }
    }

    [Fact]
    public void TheInGameMenuFreesTheCursorAndSwitchesTabs()
    {
        using var alice = Alone();
        // Hovering the projector tab greys it to 125 without switching panels.
        alice.Send("key Escape", "wait 2", "hover Tab - Projector");
        var screen = alice.ScreenWith("color=125,125,125,255");
        Assert.Contains("Panel - Room", screen);
        Assert.DoesNotContain("Panel - Projector", screen);
        Assert.Contains("cursor visible=True lockState=None", screen);
        alice.Send("click Tab - Projector");
        screen = alice.ScreenWith("Panel - Projector");
        Assert.Contains("Tab - Projector [Image sprite=none color=26,145,45,255] [Toggle on=True]", screen);
        Assert.Contains("Tab - Room [Image sprite=none color=145,145,145,255] [Toggle on=False]", screen);
        Assert.DoesNotContain("Panel - Room", screen);
        alice.Send("key Escape");
        Assert.Contains("cursor visible=False lockState=Locked", alice.ScreenWith("cursor visible=False"));
    }

    [Fact]
    public void AMemberWhoLeavesDisappears()
    {
        using var alice = Player.Room(out var bob);
        // Disposing bob closes his input, which ends his game and makes it leave the room.
        bob.Dispose();
        alice.WaitFor(" left");
        Assert.DoesNotContain("Nickname [Text \"bob", alice.Screen());
    }
}
