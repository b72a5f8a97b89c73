using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The beeps reach the speaker as tones of utilities' frequencies and lengths.
/// </summary>
public class SoundTests
{
    /// <summary>
    /// Frequency (from the sign changes) and length in ms of a mono 16-bit WAV file.
    /// </summary>
    static (double, int) tone(string _file)
    {
        byte[] wav = File.ReadAllBytes(_file);
        int rate = BitConverter.ToInt32(wav, 24);
        short[] samples = Enumerable.Range(0, (wav.Length - 44) / 2).Select(i => BitConverter.ToInt16(wav, 44 + 2 * i)).ToArray();
        int changes = Enumerable.Range(1, samples.Length - 1).Count(i => samples[i - 1] < 0 != samples[i] < 0);
        return (changes / 2.0 * rate / samples.Length, samples.Length * 1000 / rate);
    }

    [Fact]
    public void Single_double_and_error_beeps_are_tones_of_their_frequency_and_length()
    {
        using (var app = new AppOnPhone())
        {
            string screen = app.Phone.Run(() => { utilities.playSoundSingle(); utilities.playSoundDouble(); utilities.playSoundError(); });

            Assert.Equal(4, screen.Split('\n').Count(line => line.StartsWith("sound: ")));
            var tones = Enumerable.Range(1, 4).Select(n => tone(Path.Combine(app.DataDir, "sound-" + n + ".wav"))).ToArray();
            var expected = new[] { (880.0, 160), (523.25, 110), (523.25, 110), (65.4, 500) };
            for (int i = 0; i < 4; i++)
            {
                Assert.InRange(tones[i].Item1, expected[i].Item1 * 0.95, expected[i].Item1 * 1.05);
                Assert.Equal(expected[i].Item2, tones[i].Item2);
            }
        }
    }
}
