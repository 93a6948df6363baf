/*
 * On each enable, stops and clears every particle system under this object, then replays them one
 * frame later.
 */
using System.Collections;
using UnityEngine;

public class CFX_ShurikenThreadFix : MonoBehaviour
{
    private ParticleSystem[] systems;

    void OnEnable()
    {
        //Pause system on enable
        systems = GetComponentsInChildren<ParticleSystem>();
        foreach (var ps in systems)
        {
            ps.Stop(true);
            ps.Clear(true);
        }
        // Started by name, so renaming WaitFrame breaks the restart.
        StartCoroutine("WaitFrame");
    }

    IEnumerator WaitFrame()
    {
        yield return null;
        //Restart systems on next frame
        foreach (var ps in systems)
        {
            ps.Play(true);
        }
    }
}
