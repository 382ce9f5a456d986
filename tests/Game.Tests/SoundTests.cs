/*
 * Drives the sound system through the test engine: channels built by Channels, SoundCalls requests
 * on them, the CSoundHost group player, the menu music object, and the play and stop sound actions
 * fired from event points. Each test builds its scene and advances simulated time with Engine.Run
 * or Engine.Step. It then checks which AudioSources are playing, their volumes, and the order of
 * start and stop events logged through Watch subscriptions. The base class resets the engine after
 * every test, so no channel or subscription carries over from one test to the next.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SoundTests : EngineTest
{
    [Fact]
    public void ChannelsPlayRepeatLoopSingleSoundAndAttenuate()
    {
        // The channels are declared as Fx then Voice, yet the GetChannels check below expects
        // Music first, so a channel added later through AddChannel is listed ahead of the scene's
        // channels.
        var manager = Channels("Fx", "Voice");
        var voice = SoundCalls.GetChannel.Call("Voice");
        // Voice takes one sound at a time with a 0.2 s fade, so starting a second clip there stops
        // the first after the fade instead of mixing the two.
        voice.IsSingleSound = true;
        voice.FadeOutTime = 0.2f;
        var log = new List<string>();
        // Both handlers append to the same log, so the last assertion checks the overall order of
        // start and stop events across both channels.
        Watch<SoundCalls.BeforeSoundStarted>(e => log.Add("start " + e.ChannelName + " " + e.Source.clip.name));
        Watch<SoundCalls.AfterSoundStoped>(e => log.Add("stop " + e.ChannelName + " " + e.Source.clip.name));
        bool done = false;
        // The 0.3 s clip repeated twice lasts 0.6 s: at 0.45 s it is still playing and the
        // callback has not run, and after 0.7 s in total the callback has fired.
        var twice = SoundCalls.PlaySingle.Call(new SoundCalls.PlaySingle { Channel = "Fx", Clip = Clip("twice", 0.3f), Repeats = 2, StopedCallback = () => done = true });
        // With Repeats at int.MinValue the clip is expected to loop: it is still playing at 0.7 s,
        // past three lengths of its 0.2 s clip, and never logs a stop; its 0.5 volume is the base
        // the attenuation check scales.
        var loop = SoundCalls.PlaySingle.Call(new SoundCalls.PlaySingle { Channel = "Fx", Clip = Clip("loop", 0.2f), Repeats = int.MinValue, Volume = 0.5f });
        Engine.Run(0.45f);
        Assert.True(twice.isPlaying);
        Assert.False(done);
        Engine.Run(0.25f);
        Assert.True(done);
        Assert.True(loop.isPlaying);

        var first = SoundCalls.PlaySingle.Call(new SoundCalls.PlaySingle { Channel = "Voice", Clip = Clip("first", 2f) });
        // A 0.1 s step lets the first clip start before the second request, so the log shows start
        // first, start second, then stop first once the 0.2 s fade ends within the next 0.3 s.
        Engine.Step(0.1f);
        var second = SoundCalls.PlaySingle.Call(new SoundCalls.PlaySingle { Channel = "Voice", Clip = Clip("second", 2f) });
        Engine.Run(0.3f);
        Assert.False(first.isPlaying);
        Assert.True(second.isPlaying);

        // Naming Voice the loudest channel lowers the others, so the loop on Fx drops to 0.5 times
        // the manager's AttenuationFactor; passing null restores the base 0.5.
        SoundCalls.SetLoudestChannel.Call("Voice");
        Assert.Equal(0.5f * manager.AttenuationFactor, loop.volume, 4);
        SoundCalls.SetLoudestChannel.Call(null);
        Assert.Equal(0.5f, loop.volume, 4);

        var music = SoundCalls.AddChannel.Call(new SoundCalls.AddChannel { ChannelName = "Music" });
        Assert.Same(music, SoundCalls.GetChannel.Call("Music"));
        Assert.Equal(new[] { "Music", "Fx", "Voice" }, SoundCalls.GetChannels.Call(new SoundCalls.GetChannels()));
        // Playing on a channel name that was never added returns null instead of a source.
        Assert.Null(SoundCalls.PlaySingle.Call(new SoundCalls.PlaySingle { Channel = "Nowhere", Clip = Clip("x", 1f) }));
        // The looping clip and Voice's second clip are still running at this point, so neither has
        // logged a stop.
        Assert.Equal(new[] { "start Fx twice", "start Fx loop", "stop Fx twice", "start Voice first", "start Voice second", "stop Voice first" }, log);
    }

    [Fact]
    public void SoundHostPlaysByNameInSequenceAndShuffled()
    {
        Channels("Fx");
        var host = Make<CSoundHost>("host");
        // Every entry clip lasts 0.1 s, and each Run(0.2f) after a Play lets that clip finish
        // before the next Play.
        CSoundHost.SoundEntry Entry(string name) { return new CSoundHost.SoundEntry { Name = name, Clip = Clip(name, 0.1f) }; }
        host.Groups = new List<CSoundHost.SoundGroup>
        {
            new CSoundHost.SoundGroup { Name = "seq", PlayType = CSoundHost.PlayType.Sequence, SoundChannelName = "Fx", Entries = { Entry("a"), Entry("b") } },
            new CSoundHost.SoundGroup { Name = "mix", PlayType = CSoundHost.PlayType.Shuffle, SoundChannelName = "Fx", Entries = { Entry("c"), Entry("d"), Entry("e") } },
            new CSoundHost.SoundGroup { Name = "any", PlayType = CSoundHost.PlayType.Random, SoundChannelName = "Fx", Entries = { Entry("f"), Entry("g") } },
        };
        // While groups play as Sequence, Shuffle or Random, GetAllNames lists group names; once
        // the only remaining group plays ByName, it lists that group's entry names instead, as
        // checked further down.
        Assert.Equal(new[] { "seq", "mix", "any" }, host.GetAllNames());
        // Random may pick any entry, so only membership is checked.
        Assert.Contains(host.Play(new CSoundHost.PlayParameter { Name = "any" }).clip.name, new[] { "f", "g" });
        Engine.Run(0.2f);
        var played = new List<string>();
        for (int i = 0; i < 3; i++)
        {
            played.Add(host.Play(new CSoundHost.PlayParameter { Name = "seq" }).clip.name);
            Engine.Run(0.2f);
        }
        // Sequence walks the entries in order and wraps around: a, b, then a again.
        Assert.Equal(new[] { "a", "b", "a" }, played);
        played.Clear();
        for (int i = 0; i < 3; i++)
        {
            played.Add(host.Play(new CSoundHost.PlayParameter { Name = "mix" }).clip.name);
            Engine.Run(0.2f);
        }
        // Three Shuffle calls play each of the three entries once in some order, so the names are
        // sorted before comparing.
        played.Sort();
        Assert.Equal(new[] { "c", "d", "e" }, played);

        bool done = false;
        host.Groups.RemoveRange(1, 2);
        host.Groups[0].PlayType = CSoundHost.PlayType.ByName;
        Assert.Equal(new[] { "a", "b" }, host.GetAllNames());
        // ByName plays the entry with the matching name, and the callback runs once its 0.1 s clip
        // ends within the 0.2 s run.
        var source = host.Play(new CSoundHost.PlayParameter { Name = "b", Callback = () => done = true });
        Assert.Equal("b", source.clip.name);
        Engine.Run(0.2f);
        Assert.True(done);
    }

    [Fact]
    public void MenuMusicSurvivesSceneLoad()
    {
        MenuMusic music = null;
        GameObject page = null;
        // Each scene builder stores what it made; after Page loads, music must still be alive, and
        // Unity's equality makes a destroyed object compare equal to null.
        Engine.RegisterScene("Menu", () => music = Make<MenuMusic>("music"));
        Engine.RegisterScene("Page", () => page = new GameObject("page"));
        Application.LoadLevel("Menu");
        Engine.Run(0.1f);
        Application.LoadLevel("Page");
        Engine.Run(0.1f);
        Assert.True(music != null && page != null);
    }

    [Fact]
    public void PlaySoundActionUsesHostSourcePointOrChannelAndStopSoundStopsIt()
    {
        Channels("Fx");
        var speaker = new GameObject("speaker").AddComponent<AudioSource>();
        var spot = new GameObject("spot");
        spot.transform.position = new Vector3(1, 2, 3);
        var hosted = Make<CSoundHost>("hosted");
        // A freshly made CSoundHost already has a first group, which is given the Fx channel and
        // filled here.
        hosted.Groups[0].SoundChannelName = "Fx";
        hosted.Groups[0].Entries.Add(new CSoundHost.SoundEntry { Name = "bell", Clip = Clip("bell", 0.3f) });
        var actions = new GameObject("actions");
        // Adds an action to the shared actions object: with no sound name it carries its own 0.3 s
        // clip, and with a name it plays that host entry; a channel name routes the sound to that
        // channel.
        ActionPlaySound Play(EventPoint point, string channel, string name)
        {
        var a = actions.AddComponent<ActionPlaySound>();
        a.Clip = name == null ? Clip("clip", 0.3f) : null;
        a.SoundName = name;
        a.SoundChannel = channel;
        point.AttachedActions.Add(a);
        return a;
        }
        var play = new EventPoint();
        // One recorder is attached to every OnSoundDone, so its Got list keeps, in order, the
        // target name of each finished sound.
        var done = RecordAction.On(Play(play, null, null).OnSoundDone, actions);
        var playHosted = new EventPoint();
        Play(playHosted, null, "bell").OnSoundDone.AttachedActions.Add(done);
        var playChannel = new EventPoint();
        Play(playChannel, "Fx", null).OnSoundDone.AttachedActions.Add(done);
        var stop = new EventPoint();
        stop.AttachedActions.Add(actions.AddComponent<ActionStopSound>());

        // A target with its own AudioSource plays the clip there and the stop action silences it
        // at once; the recorder still gets speaker first, so stopping also raises OnSoundDone.
        play.Raise(speaker.gameObject);
        Assert.True(speaker.isPlaying);
        stop.Raise(speaker.gameObject);
        Assert.False(speaker.isPlaying);
        // A target without a source gets a new one-shot AudioSource at its position, taken here as
        // the last AudioSource found; after 0.4 s, past the 0.3 s clip, it has been destroyed.
        play.Raise(spot);
        var oneShot = (AudioSource)Object.FindObjectsOfType(typeof(AudioSource))[^1];
        Assert.Equal(spot.transform.position, oneShot.transform.position);
        Engine.Run(0.4f);
        Assert.True(oneShot == null);
        Assert.Equal(new[] { "speaker", "spot" }, done.Got);

        // A target carrying a CSoundHost plays the named entry on the host group's channel, Fx, so
        // the bell shows up among that channel's sources.
        playHosted.Raise(hosted.gameObject);
        var channelSources = SoundCalls.GetChannel.Call("Fx").GetComponents<AudioSource>();
        Assert.Contains(channelSources, s => s.isPlaying && s.clip.name == "bell");
        Engine.Run(0.4f);
        // With a channel named, the action's clip plays on that channel even though the target has
        // no AudioSource; the stop on the same target ends every channel source within 0.1 s, and
        // the recorder ends with the actions name twice.
        playChannel.Raise(actions);
        Assert.Contains(channelSources, s => s.isPlaying && s.clip.name == "clip");
        stop.Raise(actions);
        Engine.Run(0.1f);
        Assert.DoesNotContain(channelSources, s => s.isPlaying);
        Assert.Equal(new[] { "speaker", "spot", "actions", "actions" }, done.Got);
    }
}
