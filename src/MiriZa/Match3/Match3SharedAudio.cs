using UnityEngine;

namespace MiriZa.Match3
{
    /// <summary>
    /// Sounds of the match-3 board, played through the game's shared AudioSource
    /// </summary>
    public static class Match3SharedAudio
    {
        public static void PlaySound(AudioClip clip, float volume = 1f)
        {
            SharedAudio.Play(clip, volume);
        }
    }
}
