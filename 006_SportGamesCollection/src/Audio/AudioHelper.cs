/*
 * Converts between linear gain and decibels using dB = 20·log10(gain), so 1 gives 0 dB and 0.5
 * about -6 dB. A gain of exactly 0 maps to -80 dB.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace SportGamesCollection.Audio
{
    public class AudioHelper
    {
        public static float LinearToDb(float linear)
        {
            if (linear == 0f)
                return -80f;
            return Mathf.Log10(Mathf.Max(linear, 0.00001f)) * 20;
        }

        public static float DbToLinear(float db)
        {
            return Mathf.Pow(10.0f, db / 20.0f);
        }
    }
}
