/*
 * Runs a set of simple effects and particle systems through a view's lifecycle. OnViewInit calls
 * Init on each effect, then rewinds and hides each particle system. OnViewEnterEnd starts the
 * effects and plays the particles, and hides each particle system once its duration has passed.
 * OnViewExitBegin stops the effects and hides the particles at once.
 */
using SYVORIX.UIFrame;
using System.Collections;
using UnityEngine;

public class EffectAttachment : MonoBehaviour, IAY_ViewAttachment
{
    [SerializeField]
    ISimpleEffect[] m_OnEnterEffects = new ISimpleEffect[0];
    [SerializeField]
    ParticleSystem[] m_OnEnterParticles = new ParticleSystem[0];

    void Start()
    {
        
    }

    private void OnViewInit()
    {
        foreach (ISimpleEffect item in m_OnEnterEffects)
        {
            item.Init();
        }
        foreach (ParticleSystem particle in m_OnEnterParticles)
        {
            particle.time = 0f;
            particle.Stop();
            particle.gameObject.SetActive(false);
        }
    }

    IEnumerator StopParticleOnComplete(ParticleSystem particle)
    {
        // Waits one play length plus a small margin, so the last frame finishes before the object
        // is hidden.
        yield return new WaitForSeconds(particle.duration+0.05f);
        particle.Stop();
        particle.gameObject.SetActive(false);
    }

    private void OnViewEnterEnd()
    {
        foreach (ISimpleEffect item in m_OnEnterEffects)
        {
            item.StartEffect();
        }
        foreach (ParticleSystem particle in m_OnEnterParticles)
        {
            // The object is turned on before Play, because a particle system on an inactive object
            // does not run.
            particle.gameObject.SetActive(true);
            particle.time = 0f;
            particle.Play();
            StartCoroutine(StopParticleOnComplete(particle));
        }
    }

    private void OnViewExitBegin()
    {
        foreach (ISimpleEffect item in m_OnEnterEffects)
        {
            item.StopEffect();
        }
        foreach (ParticleSystem particle in m_OnEnterParticles)
        {
            particle.Stop();
            particle.gameObject.SetActive(false);
        }
    }
}
