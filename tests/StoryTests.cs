using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static StoryDirector.State;

public class StoryTests
{
    static float Tint(string name)
    {
        var b = new MaterialPropertyBlock();
        GameObject.Find(name).GetComponent<MeshRenderer>().GetPropertyBlock(b);
        // The alpha of _Tint in the renderer's block is read; a block without _Tint gives alpha 0.
        return b.GetColor(Shader.PropertyToID("_Tint")).a;
    }

    // deal, injection, trip, chase along the street, finale, credits, dawn
    [Fact]
    public void PlayerRunsTheStoryToCreditsCountingOnlyHisDoors()
    {
        Game.Start("Game");
        var sd = Game.Find<StoryDirector>();
        var sign = new GameObject("Sign").AddComponent<MeshRenderer>();
        var neon = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Neon_Green" };
        neon.SetColor("_EmissionColor", Color.white);
        // Neon sits in slot 1, not slot 0, so the dawn check covers a material that is not the
        // first in the array.
        sign.sharedMaterials = new[] { new Material(neon.shader) { name = "Brick" }, neon };
        var seen = new List<StoryDirector.State> { sd.Phase };
        bool At(StoryDirector.State s)
        {
            // A phase is recorded only when it differs from the last one, and only when At is
            // polled every 0.25 s, so the list holds each phase once, in order.
            if (seen[^1] != sd.Phase) seen.Add(sd.Phase);
            return sd.Phase == s;
        }
        Game.Do("hold W 8");
        Assert.True(Game.Until(() => At(Act1) && sd.Prompt != null, 40f));
        Game.Do("press E");
        Assert.True(Game.Until(() => At(Chase), 60f));
        var night = Tint("Shaft_Moon_Spot");
        Game.Do("down W");
        Assert.True(Game.Until(() => At(Finale), 30f));
        Game.Do("up W");
        // пауза в стоп-кадре удара: после неё время снова идёт как обычно
        for (int i = 0; i < 3000 && Time.timeScale > 0.05f; i++) Game.Do("wait 0.02");
        Game.Do("press Escape", "wait 0.5", "press Escape", "wait 0.1");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Game.Until(() => At(End) && sd.ShowCredits, 80f));
        Assert.Equal(new[] { Act1, Inject, Trip, Chase, Finale, End }, seen);
        // the dealer kicked Door_Alley, the hero ran through Door_Iron: only his counts
        Assert.Null(GameObject.Find("Door_Alley"));
        Assert.Null(GameObject.Find("Door_Iron"));
        Assert.Equal(1, sd.Doors);
        // dawn: the shafts dim, neon goes dark in whichever material slot it sits
        Assert.True(night > 0.3f && Tint("Shaft_Moon_Spot") < night * 0.5f, $"{night}");
        Assert.Equal(Color.black, sign.sharedMaterials[1].GetColor("_EmissionColor"));
    }
}
