/*
 * Creates its AudioSources in Init: the hero source goes under the player controller, or under the
 * director when there is none, and the dealer and street sources go under this object. Init must
 * run before the step methods, which use those sources. Step clips are synthesized on first use
 * and cached. Dawn adds a looping bird source, and from then on Update cross-fades the street loop
 * out and the birds in.
 */
using System.Collections.Generic;
using UnityEngine;

// Шумы: тяжёлые шаги героя, бег барыги, ночная улица — а на рассвете птицы.
public class Foley : MonoBehaviour
{
    const float StreetVol = 0.35f, BirdsVol = 0.5f, FadeTime = 3f;
    AudioSource street, birds, hero, dealer;
    /// <summary>
    /// The key is surface × 100 + seed; it stays unique while seeds are below 100. Hero seeds run
    /// 1–6 and dealer seeds 11–14.
    /// </summary>
    readonly Dictionary<int, AudioClip> feet = new();
    int heroSeed, dealerSeed;
    float nextDealer;
    bool dawn;

    public void Init(StoryDirector d)
    {
        var pc = FindAnyObjectByType<RavePlayerController>();
        hero = Source("Foley_Hero", pc ? pc.transform : d.transform);
        dealer = Source("Foley_Dealer", transform);
        dealer.pitch = 1.1f;                    // барыга легче и быстрее
        street = Source("Foley_Street", transform);
        street.clip = Synth.Traffic(); street.loop = true; street.volume = StreetVol; street.Play();
    }

    AudioSource Source(string name, Transform parent)
    {
        var go = new GameObject(name); go.transform.SetParent(parent, false);
        var a = go.AddComponent<AudioSource>();
        a.playOnAwake = false;
        return a;
    }

    // шаги синтезируются один раз на пару (покрытие, зерно)
    AudioClip Foot(Synth.Surf s, int seed)
    {
        int key = (int)s * 100 + seed;
        if (!feet.TryGetValue(key, out var c)) feet[key] = c = Synth.Foot(s, seed);
        return c;
    }

    public void HeavyStep(float volume)
    {
        // The seed advances by 1 to 4 modulo 6, which can never land on the same value. For
        // example, seed 2 advanced by 1 + 3 gives 6 % 6 = 0.
        heroSeed = (heroSeed + 1 + (int)(Random.value * 4f)) % 6;   // зерно не повторяется подряд
        var s = Random.value < 0.25f ? Synth.Surf.Wet : Synth.Surf.Concrete;   // иногда лужа
        hero.PlayOneShot(Foot(s, 1 + heroSeed), volume);
    }

    public void DealerStep(Vector3 at, bool running)
    {
        // Steps are ignored unless the dealer is running, and at most one plays per 0.3 s of
        // scaled time.
        if (!running || Time.time < nextDealer) return;
        nextDealer = Time.time + 0.3f;
        dealerSeed = (dealerSeed + 1) % 4;
        dealer.transform.position = at;
        // источник плоский: тише с расстоянием до героя
        float near = Mathf.Clamp01(1f - Vector3.Distance(at, hero.transform.position) / 40f);
        dealer.PlayOneShot(Foot(Synth.Surf.Concrete, 11 + dealerSeed), 0.7f * near);
    }

    public void Dawn()
    {
        // Only the first call has any effect, so the bird source is created once.
        if (dawn) return;
        dawn = true;
        birds = Source("Foley_Birds", transform);
        birds.clip = Synth.Birds(); birds.loop = true; birds.volume = 0f; birds.Play();
    }

    // рассвет: улица стихает, птицы набирают голос (по реальному времени — финал бывает в замедлении)
    void Update()
    {
        if (!dawn) return;
        // Each fade covers its full range in FadeTime, whatever the starting volume: the street
        // goes from 0.35 to 0, and the birds from 0 to 0.5, in 3 s.
        float k = Time.unscaledDeltaTime / FadeTime;
        street.volume = Mathf.MoveTowards(street.volume, 0f, StreetVol * k);
        birds.volume = Mathf.MoveTowards(birds.volume, BirdsVol, BirdsVol * k);
        // The street source is stopped once it is silent.
        if (street.volume <= 0f && street.isPlaying) street.Stop();
    }
}
