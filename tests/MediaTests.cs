/*
 * Checks the projector and voice from the players' side through Player processes. The slide test
 * gives only alice a home folder holding Desktop/Slides, so only the owner has pictures. It reads
 * which slide shows from the sprite name, which matches the file's name without its extension. The
 * other tests check the error dialog's timer, the video controls, and that the mic and audio
 * buttons reach the other player's AudioSource.
 */
using System.IO;
using StbImageWriteSharp;
using Xunit;

/// <summary>The projector's slides and video, voice chat, audio on and off.</summary>
public class MediaTests
{
    [Fact]
    public void TheOwnerStepsThroughSlidesAndTheMembersSeeThem()
    {
        var home = Directory.CreateTempSubdirectory().FullName;
        var slides = Directory.CreateDirectory(Path.Combine(home, "Desktop/Slides")).FullName;
        foreach (var (w, h) in new[] { (64, 48), (32, 80) })
        {
            using var file = File.Create(Path.Combine(slides, $"{w}x{h}.jpg"));
            // All-zero RGB bytes make a black w×h picture, and the two sizes only serve to give
            // the files different names.
            new ImageWriter().WriteJpg(new byte[w * h * 3], w, h, ColorComponents.RedGreenBlue, file, 90);
        }
        using var alice = Player.Room(out var bob, home);
        using (bob)
        {
            alice.Send("key F2");
            // The order in which the game lists the slides is not assumed: whichever shows first
            // decides which one is second.
            var first = alice.ScreenWith("Slide [").Split("Slide [Image sprite=")[1].Split(' ')[0];
            var second = first == "64x48" ? "32x80" : "64x48";
            bob.WaitFor("Slide received");
            bob.ScreenWith($"Slide [Image sprite={first}");
            alice.Send("key RightArrow", "wait 2", "key RightArrow");
            bob.ScreenWith($"Slide [Image sprite={second}");
            alice.Send("key LeftArrow", "wait 2", "key LeftArrow", "wait 2", "key LeftArrow");
            bob.ScreenWith($"Slide [Image sprite={first}");
            // Three sends: the first slide, the step to the second and the step back. The extra
            // presses at each end send nothing, so the slides do not wrap around.
            Assert.Equal(3, alice.Log.Split("Slide sent").Length - 1);
            // A member pressing F2 keeps the slide on screen and sends none.
            bob.Send("key F2", "wait 5");
            Assert.Contains("Slide [", bob.Screen());
            Assert.DoesNotContain("Slide sent", bob.Log);
            alice.Send("key F2");
            Assert.DoesNotContain("Slide [", alice.ScreenWith("cursor"));
            bob.Send("wait 10");
            Assert.DoesNotContain("Slide [", bob.ScreenWith("Whiteboard"));
        }
    }

    [Fact]
    public void WithoutSlidesTheErrorShowsAndHidesItself()
    {
        using var alice = Player.Host(out _);
        alice.Send("key F2");
        Assert.Contains("Message [Text \"Slides not found.", alice.ScreenWith("ErrorDialog"));
        // No key closes the dialog here, so only its own timer can have hidden it.
        alice.Send("wait 240");
        Assert.DoesNotContain("ErrorDialog", alice.Screen());
    }

    [Fact]
    public void TheProjectorPlaysPausesAndStopsTheVideo()
    {
        using var alice = Player.Host(out _);
        alice.Send("key Escape", "wait 2", "click Tab - Projector", "click PlayPause");
        Assert.Contains("Projector [VideoPlayer playing=True]\n  Screen", alice.ScreenWith("playing=True"));
        alice.Send("click PlayPause");
        Assert.Contains("Projector [VideoPlayer playing=False]\n  Screen", alice.ScreenWith("playing=False"));
        alice.Send("click StopVideo", "wait 2");
        Assert.DoesNotContain("  Screen", alice.Screen());
    }

    [Fact]
    public void TheMicrophonesToneReachesTheOthersWhileItIsOn()
    {
        using var alice = Player.Host(out var roomId);
        alice.Send("click Character1");
        Assert.Contains("Audio [Image sprite=audio_on", alice.ScreenWith("Mic [Image sprite=mic_on"));
        // alice turns her mic off before bob joins, so his copy of her voice should not play.
        alice.Send("click Mic");
        alice.ScreenWith("Mic [Image sprite=mic_off");
        using var bob = new Player(Player.User("bob"));
        bob.Join(roomId);
        bob.ScreenWith("ChooseCharacter");
        bob.Send("click Character2");
        alice.ScreenWith("AudioSource playing=True mute=False loudest=0.50");
        bob.Send("wait 30");
        Assert.Contains("AudioSource playing=False", bob.ScreenWith("Mic [Image sprite=mic_on"));
        alice.Send("click Mic");
        bob.ScreenWith("AudioSource playing=True mute=False loudest=0.50");
    }

    [Fact]
    public void TurningAudioOffMutesTheOthersVoices()
    {
        using var alice = Player.Room(out var bob);
        using (bob)
        {
            // Audio off mutes the other player's voice source but leaves it playing.
            bob.Send("click Audio");
            Assert.Contains("AudioSource playing=True mute=True", bob.ScreenWith("audio_off"));
            bob.Send("click Audio");
            Assert.Contains("AudioSource playing=True mute=False", bob.ScreenWith("audio_on"));
        }
    }
}
