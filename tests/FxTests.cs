using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

public class FxTests
{
    // shaft + halo under the canopy, only a halo for a blinking sign, dust from a broken door
    [Fact]
    public void AtmosphereLightsLampsAndDustsBrokenDoors()
    {
        Game.Start("Game");
        Game.Do("wait 0.1");
        Assert.NotNull(GameObject.Find("Shaft_FlickerLight_1"));
        Assert.NotNull(GameObject.Find("Halo_FlickerLight_1"));
        Assert.NotNull(GameObject.Find("Halo_BlinkLight_1"));
        Assert.Null(GameObject.Find("Shaft_BlinkLight_1"));
        var dust = GameObject.Find("Burst_Dust").GetComponent<ParticleSystem>();
        var before = dust.particleCount;
        GameObject.Find("Door_Iron").GetComponent<Breakable>().Break(Vector3.forward);
        Game.Do("wait 0.1");
        Assert.True(dust.particleCount > before);
    }

    // withdrawal vignette beats, trip hue flows; _BR_Trip only once withdrawal is gone
    [Fact]
    public void PostFxPulsesInWithdrawalAndFlowsInTrip()
    {
        Game.Start("Game");
        var lomka = GameObject.Find("PostFX_Withdrawal").GetComponent<Volume>();
        lomka.profile.TryGet(out Vignette vig);
        GameObject.Find("PostFX_Trip").GetComponent<Volume>().profile.TryGet(out ColorAdjustments col);
        float lo = 1f, hi = 0f, hue = col.hueShift.value;
        // This samples 40 × 0.02 s = 0.8 s of vignette intensity to catch the low and the high of
        // the beat.
        for (int i = 0; i < 40; i++)
        {
            Game.Do("wait 0.02");
            lo = Mathf.Min(lo, vig.intensity.value);
            hi = Mathf.Max(hi, vig.intensity.value);
        }
        // удар 0.15 при силе 1; кадр (1/60 с) может лечь после пика, тогда виден лишь ~0.62 удара
        Assert.True(hi - lo > 0.06f, $"{lo}..{hi}");
        Assert.NotEqual(hue, col.hueShift.value);
        // While the withdrawal volume is active, the trip value stays at exactly 0.
        Assert.Equal(0f, Shader.GetGlobalFloat("_BR_Trip"));
        // withdrawal switched off: the trip is no longer held back
        lomka.gameObject.SetActive(false);
        Game.Do("wait 0.1");
        Assert.True(Shader.GetGlobalFloat("_BR_Trip") > 0.3f);
        // The volume is reactivated so that later only its weight dropping to 0 in the Trip phase
        // can release the trip.
        lomka.gameObject.SetActive(true);
        var sd = Game.Find<StoryDirector>();
        Game.Do("hold W 8");
        Assert.True(Game.Until(() => sd.Prompt != null, 40f));
        Game.Do("press E");
        Assert.True(Game.Until(() => sd.Phase == StoryDirector.State.Trip && lomka.weight == 0f, 60f));
        Game.Do("wait 0.1");
        Assert.True(Shader.GetGlobalFloat("_BR_Trip") > 0.3f);
    }

    // a car drives along its street and comes back to the start after its range
    [Fact]
    public void CityCarWrapsAfterItsRange()
    {
        Game.Start("Game");
        var car = GameObject.Find("CityCar_1").transform;
        float last = car.position.z, far = last;
        Assert.True(Game.Until(() =>
        {
            var z = car.position.z;
            // A drop of more than 100 m between two polls counts as the wrap back to the start,
            // not as normal driving.
            var back = z < last - 100f;
            far = Mathf.Max(far, z); last = z;
            return back;
        }, 20f));
        // Polls are 0.25 s apart, so the farthest z seen lies just short of the end of the range,
        // between 110 and 120.
        Assert.True(far > 110f && far <= 120f && last < 10f, $"{far} {last}");
    }
}
