using System.Collections.Generic;
using RalbeVex.Private;
using UnityEngine;

namespace RalbeVex.Public
{
    /// <summary>
    /// Sound effects by name. Short sounds go to the device's native audio; the others play through the engine,
    /// on an AudioSource of a kept object, the clip from Resources by its name (where the device reads Resources/name.mp3).
    /// </summary>
    public static class AY_AudioMgr
    {
        private const string KEY_SOUND_MUTE = "sound_mute";

        private static HashSet<string> muteSources = new HashSet<string>();
        private static AudioSource audioSource;

        public static bool soundMute
        {
            get { return AY_Data.GetBool("sys", KEY_SOUND_MUTE, false); }
            set { AY_Data.SetBool("sys", KEY_SOUND_MUTE, value, true); }
        }

        /// <summary>
        /// Mute while a source (an interstitial, a share sheet) holds the screen.
        /// </summary>
        public static void SetAudioMute(string controlSource, bool isMute)
        {
            if (isMute)
            {
                muteSources.Add(controlSource);
            }
            else
            {
                muteSources.Remove(controlSource);
            }
        }

        public static void PlaySound(string name)
        {
            if (CanPlay())
            {
                AY_Android.PlaySound(name);
            }
        }

        public static void PlaySoundByUnity(string name)
        {
            if (CanPlay())
            {
                Source.PlayOneShot(Resources.Load<AudioClip>(name));
            }
        }

        public static void PlayLongSound(string name)
        {
            if (CanPlay())
            {
                Source.clip = Resources.Load<AudioClip>(name);
                Source.Play();
            }
        }

        private static bool CanPlay()
        {
            return !soundMute && muteSources.Count == 0;
        }

        private static AudioSource Source
        {
            get
            {
                if (audioSource == null)
                {
                    GameObject go = new GameObject("AY_AudioMgr");
                    Object.DontDestroyOnLoad(go);
                    audioSource = go.AddComponent<AudioSource>();
                }
                return audioSource;
            }
        }
    }
}
