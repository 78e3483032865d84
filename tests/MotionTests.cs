using StandIn;
using UnityEngine;
using Xunit;

// The engine is one per process, as in Unity, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MotionTests
{
    // Job 17: a tumbler turns to its on/off angle with a click; a panel button sinks while held
    // or clicked and springs back. Built as a small scene of its own.
    [Fact]
    public void TumblerTurnsAndButtonSinksAndSpringsBack()
    {
        TumblerController tumbler = null;
        PhysicalButtonController button = null;
        Engine.AddScene("Bench", () =>
        {
            tumbler = new GameObject("Tumbler").AddComponent<TumblerController>();
            tumbler.onRotation = new Vector3(-30f, 0f, 0f);
            tumbler.clickSound = new AudioClip();
            button = new GameObject("Button").AddComponent<PhysicalButtonController>();
        });
        Engine.Start("Bench", typeof(GameManager).Assembly);
        Engine.Step();

        tumbler.TurnOn();
        for (int i = 0; i < 50; i++) Engine.Step();
        Assert.Equal(330f, tumbler.transform.localEulerAngles.x, 2);
        tumbler.TurnOff();
        for (int i = 0; i < 50; i++) Engine.Step();
        Assert.Equal(0f, tumbler.transform.localEulerAngles.x, 2);
        Assert.Equal(2, tumbler.GetComponent<AudioSource>().oneShots.Count);

        for (int i = 0; i < 30; i++)
        {
            button.HoldDown();
            Engine.Step();
        }
        Assert.Equal(-0.02f, button.transform.localPosition.z, 3);
        for (int i = 0; i < 30; i++) Engine.Step();
        Assert.Equal(0f, button.transform.localPosition.z, 3);
        button.SingleClick();
        Engine.Step();
        Assert.True(button.transform.localPosition.z < -0.005f);
    }
}
