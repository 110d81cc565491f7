using System.Collections.Generic;
using RalbeVex.Private;

namespace RalbeVex.Public
{
    /// <summary>
    /// Sound effects by name. Short sounds go to the device's native audio; the sounds played are kept in
    /// LastSounds (newest last), since nothing else can hear them.
    /// </summary>
    public static class AY_AudioMgr
    {
        private const string KEY_SOUND_MUTE = "sound_mute";
        private const int lastSoundsLimit = 10;

        private static HashSet<string> muteSources = new HashSet<string>();
        private static List<string> lastSounds = new List<string>();

        public static IList<string> LastSounds
        {
            get { return lastSounds; }
        }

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
            if (Record(name))
            {
                AY_Android.PlaySound(name);
            }
        }

        public static void PlaySoundByUnity(string name)
        {
            Record(name);
        }

        public static void PlayLongSound(string name)
        {
            Record(name);
        }

        private static bool Record(string name)
        {
            if (soundMute || muteSources.Count > 0)
            {
                return false;
            }
            lastSounds.Add(name);
            if (lastSounds.Count > lastSoundsLimit)
            {
                lastSounds.RemoveAt(0);
            }
            return true;
        }
    }
}
