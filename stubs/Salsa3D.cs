// Stand-in for the SALSA lip-sync component (CrazyMinnow.SALSA.Salsa3D): holds the clip it plays and
// says so in the log; no mouth is animated.
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    public class Salsa3D : MonoBehaviour
    {
        public AudioClip audioClip;

        public void SetAudioClip(AudioClip clip)
        {
            audioClip = clip;
        }

        public void Play()
        {
            Debug.Log("Salsa3D: lip-syncing " + (audioClip == null ? "nothing" : audioClip.name));
        }
    }
}
