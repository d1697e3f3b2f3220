using UnityEngine;
using Xunit;

// Шумы: улица, шаги героя и барыги, рассвет — через вызовы StoryDirector
public class FoleyTests
{
    static AudioSource Src(string name) => GameObject.Find(name).GetComponent<AudioSource>();

    [Fact]
    public void StreetStepsAndDawn()
    {
        Game.Start("Game");
        Game.Do("wait 1");
        var street = Src("Foley_Street");
        var hero = Src("Foley_Hero");
        Assert.True(street.isPlaying);
        Assert.Equal("Traffic", street.clip.name);
        Assert.Equal(0, hero.oneShots);
        Game.Do("hold W 3");
        Assert.True(hero.oneShots >= 2);
        Assert.StartsWith("Foot", hero.lastOneShot.name);

        Game.ToChase();
        var d = Game.Find<ProcCharacter>();
        var steps = Src("Foley_Dealer");
        Assert.True(Game.Until(() => d.mode == ProcCharacter.Mode.Taunt, 3f));
        // The count is taken once he taunts, so any step during the next second would show as a
        // change.
        var n = steps.oneShots;
        Game.Do("wait 1");
        Assert.Equal(n, steps.oneShots); // he taunts: no steps
        Game.Do("hold W 1.5");
        Assert.True(steps.oneShots > n); // he runs
        Assert.StartsWith("Foot", steps.lastOneShot.name);

        // ToChase started the scene again, so the street source is looked up in the current scene
        // rather than reused from before the chase.
        street = Src("Foley_Street");
        Game.Do("hold W 10"); // to the finale
        Assert.True(Game.Until(() => !street.isPlaying, 30f));
        var birds = Src("Foley_Birds");
        Assert.True(birds.isPlaying);
        Assert.Equal("Birds", birds.clip.name);
    }
}
