using UnityEngine;

/// <summary>
/// The particle effects of Resources "Prefabs/Particles/" (ParticleMachine): a ParticleSystem with its renderer, whose
/// look ParticleMachine sets (on the renderer's material); the fire also carries its smoke as its first child. And the
/// materials "Materials/ParticlesAdditive" and "Materials/ParticlesAlpha" that the effects copy.
/// </summary>
public static class ParticlePrefabs
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Register()
    {
        string[] names = { "mtrailsmoke", "mtrailfire", "shockwave1", "shockwave2", "sparks1", "explosion1", "explosion2", "gaussHit",
            "missileburst", "bulletricochet", "largericochet", "sizzle1", "Fire1", "flamerFire", "ppcsparks", "lasersparks" };
        foreach (string name in names)
        {
            GameObject effect = new GameObject(name);
            Resources.Register("Prefabs/Particles/" + name, effect);
            effect.AddComponent<ParticleSystem>();
            effect.AddComponent<ParticleSystemRenderer>().sharedMaterial = new Material(Shader.Find(ParticleMachine.m3shader_Add));
        }
        Resources.Register("Materials/ParticlesAdditive", new Material(Shader.Find(ParticleMachine.m3shader_Add)));
        Resources.Register("Materials/ParticlesAlpha", new Material(Shader.Find(ParticleMachine.m3shader_StdParticle)));
        GameObject smoke = new GameObject("Smoke");
        smoke.transform.SetParent(Resources.Load<GameObject>("Prefabs/Particles/Fire1").transform, false);
        smoke.AddComponent<ParticleSystem>();
        smoke.AddComponent<ParticleSystemRenderer>().sharedMaterial = new Material(Shader.Find(ParticleMachine.m3shader_Add));
    }
}
