using System;
using Xamarin.Forms;

namespace Xamarin_Layouts
{
    /// <summary>
    /// The device's speaker, registered in DependencyService by the platform.
    /// </summary>
    public interface ISpeaker
    {
        /// <summary>
        /// Plays mono 16-bit PCM samples at the given rate.
        /// </summary>
        void Play(short[] _samples, int _sampleRate);
    }

    /// <summary>
    /// Plays the beeps of utilities.playSound* as sine tones.
    /// </summary>
    public static class SoundPlayer
    {
        public static int m_SAMPLE_RATE = 8000;

        public static void PlaySound(double _frequency, int _duration)
        {
            short[] samples = new short[m_SAMPLE_RATE * _duration / 1000];

            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = (short)(Math.Sin(2 * Math.PI * _frequency * i / m_SAMPLE_RATE) * short.MaxValue);
            }

            DependencyService.Get<ISpeaker>().Play(samples, m_SAMPLE_RATE);
        }
    }
}
