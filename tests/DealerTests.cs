using UnityEngine;
using Xunit;

// Барыга: поворот к герою
public class DealerTests
{
    [Fact]
    public void FacePlayerTurnsAtTurnSpeedWithinFaceRange()
    {
        Game.Start("Game");
        var d = Game.Find<ProcCharacter>();
        var hero = Game.Find<RavePlayerController>().transform;
        float Off() => Vector3.Angle(d.transform.forward, Vector3.Scale(hero.position - d.transform.position, new Vector3(1, 0, 1)));
        d.transform.rotation = Quaternion.Euler(0, 90, 0); // 90° off the hero, 14 m away
        d.facePlayer = true; d.turnSpeed = 60f; d.faceRange = 10f;
        Game.Do("wait 1");
        Assert.InRange(Off(), 89f, 91f); // beyond faceRange: stays
        d.faceRange = 30f;
        Game.Do("wait 0.5");
        // At 60°/s, half a second turns 30°, which leaves about 60° of the starting 90°; 1.5 s
        // more covers the rest.
        Assert.InRange(Off(), 58f, 62f);
        Game.Do("wait 1.5");
        Assert.InRange(Off(), 0f, 1f);
    }
}
