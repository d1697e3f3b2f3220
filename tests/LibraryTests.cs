/*
 * Checks three library pieces through reflection and the Game helper. It calls every public static
 * AudioClip-returning method on Synth and checks that the clip is audible. It runs PixelFire at
 * level 1 and then at level 0. It tests BurnUI.Hover against a node placed in a fresh canvas.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class LibraryTests
{
    // every public generator gives a sounding clip within ±1
    [Fact]
    public void SynthGeneratorsMakeAudibleClips()
    {
        var gens = typeof(Synth).GetMethods().Where(m => m.IsStatic && m.ReturnType == typeof(AudioClip)).ToList();
        // The count floor keeps a reflection filter that matches nothing from letting the loop
        // pass vacuously.
        Assert.True(gens.Count > 30);
        foreach (var m in gens)
        {
            // A parameter without a default gets Activator.CreateInstance of its type, which is
            // zero for numeric types.
            var args = m.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : Activator.CreateInstance(p.ParameterType)).ToArray();
            var c = (AudioClip)m.Invoke(null, args);
            // GetData fills interleaved frames, so the buffer holds samples × channels floats.
            var d = new float[c.samples * c.channels];
            c.GetData(d, 0);
            // A peak of at most 1 rules out clipping, and one sample above 0.01 rules out silence;
            // m.Name labels the failing generator.
            Assert.True(c.length > 0f && d.All(v => Math.Abs(v) <= 1f) && d.Any(v => Math.Abs(v) > 0.01f), m.Name);
        }
    }

    // the fire lights its rows at level 1 and dies out at 0
    [Fact]
    public void PixelFireBurnsAndDiesOut()
    {
        var f = new PixelFire(16, 16);
        for (int i = 0; i < 40; i++) f.Step(1f);
        var px = f.tex.GetPixels32();
        // In the 16×16 pixel array, row y starts at index y × 16, so y from 8 to 15 covers the
        // upper eight rows.
        for (int y = 8; y < 16; y++)
        {
            Assert.Contains(px.Skip(y * 16).Take(16), p => p.a > 0);
        }
        for (int i = 0; i < 40; i++) f.Step(0f);
        Assert.All(f.tex.GetPixels32(), p => Assert.Equal(0, p.a));
    }

    // hover only over an active node
    [Fact]
    public void HoverNeedsAnActiveNodeUnderTheMouse()
    {
        Game.Start("Menu");
        var c = BurnUI.MakeCanvas(null, "Test", 0);
        var n = BurnUI.Place(BurnUI.Node(c.transform, "Node"), new Vector2(.5f, .5f), new Vector2(.5f, .5f), Vector2.zero, new Vector2(200, 100));
        var m = Input.mousePosition;
        // The mouse command moves relative to the current position, so this offset lands the
        // pointer at screen centre, where the centred node sits.
        Game.Do($"mouse {Screen.width / 2 - m.x} {Screen.height / 2 - m.y}");
        Assert.True(BurnUI.Hover(n));
        // A point 300 px right of centre is past the node's 100 px half-width.
        Game.Do("mouse 300 0");
        Assert.False(BurnUI.Hover(n));
        // The pointer goes back to centre so that only SetActive(false) can explain the false
        // result.
        Game.Do("mouse -300 0");
        n.gameObject.SetActive(false);
        Assert.False(BurnUI.Hover(n));
    }
}
