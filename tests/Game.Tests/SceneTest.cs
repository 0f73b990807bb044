using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test builds the tutorial scene with the example's builder and runs it in fast frames.</summary>
public abstract class SceneTest
{
    protected SceneTest()
    {
        Host.RealTime = false;
        TutorialScene.Build();
        Host.Frame();
    }

    protected static T Find<T>(string path) => Host.Find<T>(path);
    protected static PlayerControl Player => Find<PlayerControl>("Player");
    protected static Quest CurrentQuest => (Quest)TutorialScene.Get(Find<GameControl>("Game"), "currentQuest");

    protected static void WalkTo(float x, float z)
    {
        Host.Click(x, z);
        Assert.True(Host.WaitUntil(() => Vector3.Distance(Player.transform.position, new Vector3(x, 0f, z)) < 0.01f, 5f));
        Host.Frame();
    }

    protected static string Logged(Action action)
    {
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }
}
