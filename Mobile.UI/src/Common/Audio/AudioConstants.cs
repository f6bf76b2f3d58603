/*
 * Shared recording settings: mono, 44100 Hz, 128000 bit rate.
 */
namespace Mobile.UI.Common.Audio
{
    internal static class AudioConstants
    {
        public static int Channels = 1;
        public static double SampleRate = 44100;
        public static int BitRate = 128000;
    }
}
