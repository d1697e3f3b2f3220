/*
 * Drives the hero either from the Game scene or straight into the chase. It walks to the dealer
 * until his line appears, punches a door first out of reach and then within reach, and lets the
 * fire charge drain while standing still. Each test reads the scene's RavePlayerController and the
 * text that Game.Screen records.
 */
using System;
using UnityEngine;
using Xunit;

// Герой: путь к барыге, удар, заряд огня и смерть
public class PlayerTests
{
    [Fact]
    public void WalkingToTheDealerStartsTheDeal()
    {
        Game.Start("Game");
        var pc = Game.Find<RavePlayerController>();
        Game.Do("hold W 3");
        // Three seconds of holding W yields z between 3 and 4.5, a speed of about 1 to 1.5 m/s.
        Assert.InRange(pc.transform.position.z, 3f, 4.5f); // act 1: a slow withdrawal walk
        Assert.DoesNotContain("БАРЫГА", Game.Screen.ToString());
        Game.Do("hold W 5");
        // A further 5 s reaches the dealer, and the greeting may take up to 5 s more to appear.
        Assert.True(Game.Until(() => Game.Screen.ToString().Contains("Чё припёрся?"), 5f));
    }

    [Fact]
    public void PunchBreaksTheDoorInReachAndAddsItsBonus()
    {
        Game.ToChase();
        var pc = Game.Find<RavePlayerController>();
        var door = GameObject.Find("Door_Iron").GetComponent<Breakable>();
        var bonus = door.fireBonus;
        Game.Do("hold W 2.4"); // the door ~5 m ahead: out of reach
        var c = pc.fireCharge;
        Game.Do("click");
        Assert.True(door);
        // Using <= allows for drain during the click while requiring that the missed punch adds
        // nothing.
        Assert.True(pc.fireCharge <= c);
        Game.Do("hold W 0.4"); // ~1.5 m ahead
        pc.fireCharge = c = 2f; // room below the cap of 5
        Game.Do("click");
        Assert.False(door);
        // The gain must fall in [bonus − 0.05, bonus]; for a bonus of 1 that is 0.95 to 1, leaving
        // slack for drain between the click and the read.
        Assert.InRange(pc.fireCharge - c, bonus - 0.05f, bonus);
    }

    [Fact]
    public void StandingStillTheChargeDrainsToOneDeath()
    {
        var deaths = 0;
        // The handler is kept in a variable so that finally can remove the same delegate from the
        // static event.
        Action count = () => deaths++;
        Game.ToChase();
        var t0 = Time.time;
        RavePlayerController.OnPlayerDeath += count;
        try
        {
            Assert.True(Game.Until(() => deaths > 0, 50f));
            Assert.InRange(Time.time - t0, 35f, 45f); // about 40 s from full
            Assert.True(Game.Until(() => Game.Screen.ToString().Contains("ТЫ СДОХ"), 3f));
        }
        finally
        {
            RavePlayerController.OnPlayerDeath -= count;
        }
        // This is checked after unsubscribing: a count of 1 means the death fired once, despite up
        // to 3 s more of waiting for the death text.
        Assert.Equal(1, deaths);
    }
}
