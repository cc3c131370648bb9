/*
 * Plays a random impact clip whenever a collision's relative speed exceeds impactMinMax.x, using a
 * pool of child AudioSources created on demand from a prefab. Volume grows with impact speed.
 * useVariationSettings picks both the clip set and the pitch range. When adjustSoundsToTimeScale
 * is on, each source's pitch is its standard pitch times Time.timeScale, re-applied from Update
 * whenever the time scale changes. muteSounds is applied to existing sources and to each new one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// OnCollisionEnter only fires on an object with a collider.
/// </summary>
[RequireComponent(typeof(Collider))]

public class VariableImpactAudio : MonoBehaviour
{
    /// <summary>
    /// standardPitch is the pitch drawn for the current clip before any time scaling.
    /// </summary>
    private class AudioSourceInfo
    {
        public AudioSource audioSource = null;
        public Transform transform = null;
        public float standardPitch = 1.0f;

        public AudioSourceInfo(AudioSource audioSource)
        {
            if (audioSource != null)
            {
                this.audioSource = audioSource;
                standardPitch = audioSource.pitch;
                transform = audioSource.transform;
            }
        }
    }

    [SerializeField] private bool adjustSoundsToTimeScale = true;
    
    [Space]
    [SerializeField] private Vector2 impactMinMax = new Vector2(1.0f, 100.0f);
    
    [Space]
    [SerializeField] private Vector2 pitchMinMaxNormal = Vector2.one;
    [SerializeField] private Vector2 pitchMinMaxVariation = Vector2.one;
    
    [SerializeField] private bool useVariationSettings = false;
    [SerializeField] private bool muteSounds = false;

    [Space]
    [SerializeField] private GameObject audioSourcePrefab = null;

    [Space]
    [SerializeField] private AudioClip[] soundsNormal = null;
    [SerializeField] private AudioClip[] soundsVariation = null;
    
    /// <summary>
    /// Sources are reused when idle and added only when all are busy.
    /// </summary>
    private List<AudioSourceInfo> audioSourceInfos = new List<AudioSourceInfo>();

    private float lastTimeScale = 1.0f;

    private void Awake()
    {
        AdjustProperties();
    }

    private void Start()
    {
        lastTimeScale = Time.timeScale;
    }

    private void Update()
    {
        // Re-applies pitch only on a time scale change, so playing sources follow slow motion
        // without work in every frame.
        if (adjustSoundsToTimeScale && Time.timeScale != lastTimeScale)
        {
            foreach (AudioSourceInfo audioSourceInfo in audioSourceInfos)
            {
                AdjustAudioSourcePitchToTimeScale(audioSourceInfo);
            }
            lastTimeScale = Time.timeScale;
        }
    }

    private void OnValidate()
    {
        AdjustProperties();
        ToggleMuteAudio(muteSounds, false);
    }

    private void AdjustProperties()
    {
        // x is clamped first, then y. Example: (50, 10) becomes (10, 10).
        impactMinMax.x = Mathf.Clamp(impactMinMax.x, float.NegativeInfinity, impactMinMax.y);
        impactMinMax.y = Mathf.Clamp(impactMinMax.y, impactMinMax.x, float.PositiveInfinity);

        // Keeps x within -3 to 1 and y within 1 to 3, so each range runs from x up to y and
        // includes 1.
        pitchMinMaxNormal.x = Mathf.Clamp(pitchMinMaxNormal.x, -3.0f, 1.0f);
        pitchMinMaxNormal.y = Mathf.Clamp(pitchMinMaxNormal.y, 1.0f, 3.0f);
        
        pitchMinMaxVariation.x = Mathf.Clamp(pitchMinMaxVariation.x, -3.0f, 1.0f);
        pitchMinMaxVariation.y = Mathf.Clamp(pitchMinMaxVariation.y, 1.0f, 3.0f);
    }

    private void OnCollisionEnter(Collision collision)
    {
        float relativeVelocityMagnitude = collision.relativeVelocity.magnitude;

        // The threshold is strict, so a speed exactly equal to impactMinMax.x stays silent.
        if (relativeVelocityMagnitude > impactMinMax.x)
        {
            AudioSourceInfo audioSourceInfo = null;
            foreach (AudioSourceInfo info in audioSourceInfos)
            {
                if (!info.audioSource.isPlaying)
                {
                    audioSourceInfo = info;
                    break;
                }
            }
            
            if (audioSourceInfo == null && audioSourcePrefab != null)
            {
                audioSourceInfo = new AudioSourceInfo(Instantiate(audioSourcePrefab, Vector3.zero, Quaternion.identity, transform).GetComponent<AudioSource>());
                audioSourceInfo.transform.localPosition = Vector3.zero;
                
                if (audioSourceInfo != null)
                {
                    audioSourceInfo.audioSource.mute = muteSounds;
                    audioSourceInfos.Add(audioSourceInfo);
                }
            }

            if (audioSourceInfo != null)
            {
                // Example: a range of (1, 100) and a speed of 50 give 50 / 99, about 0.505. The
                // minimum isn't subtracted from the speed.
                audioSourceInfo.audioSource.volume = relativeVelocityMagnitude / (impactMinMax.y - impactMinMax.x);

                if (!useVariationSettings)
                {
                    // With an empty array, a reused source keeps its previous clip and standard
                    // pitch.
                    if (soundsNormal.Length > 0)
                    {
                        audioSourceInfo.audioSource.clip = soundsNormal[Random.Range(0, soundsNormal.Length)];
                        audioSourceInfo.standardPitch = Random.Range(pitchMinMaxNormal.x, pitchMinMaxNormal.y);
                    }
                }
                else
                {
                    if (soundsVariation.Length > 0)
                    {
                        audioSourceInfo.audioSource.clip = soundsVariation[Random.Range(0, soundsVariation.Length)];
                        audioSourceInfo.standardPitch = Random.Range(pitchMinMaxVariation.x, pitchMinMaxVariation.y);
                    }
                }

                // The pitch is set before Play, so the clip starts at the scaled pitch.
                if (adjustSoundsToTimeScale)
                {
                    AdjustAudioSourcePitchToTimeScale(audioSourceInfo);
                }
                else
                {
                    audioSourceInfo.audioSource.pitch = audioSourceInfo.standardPitch;
                }
                
                audioSourceInfo.audioSource.Play();
            }
        }
    }

    private void AdjustAudioSourcePitchToTimeScale(AudioSourceInfo audioSourceInfo)
    {
        // Example: a standard pitch of 1.2 at a time scale of 0.5 gives 0.6.
        audioSourceInfo.audioSource.pitch = audioSourceInfo.standardPitch * Time.timeScale;
    }

    /// <summary>
    /// Takes effect from the next collision. Clips already playing keep their clip and pitch.
    /// </summary>
    public void SetUseVariationSettings(bool useSettings)
    {
        useVariationSettings = useSettings;
    }

    /// <summary>
    /// The state is stored in muteSounds so sources created later start with it. stopClipPlaying
    /// also halts sources that are already sounding.
    /// </summary>
    public void ToggleMuteAudio(bool doMute, bool stopClipPlaying)
    {
        muteSounds = doMute;
        foreach (AudioSourceInfo audioSourceInfo in audioSourceInfos)
        {
            audioSourceInfo.audioSource.mute = doMute;
            if (stopClipPlaying)
            {
                audioSourceInfo.audioSource.Stop();
            }    
        }
    }
}
