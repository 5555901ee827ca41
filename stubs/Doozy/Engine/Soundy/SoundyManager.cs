// Stand-in for Doozy's Soundy SoundyManager (sound stand-in: plays nothing).
namespace Doozy.Engine.Soundy
{
    public static class SoundyManager
    {
        public static void Play(string databaseName, string soundName)
        {
        }

        public static void StopAllSounds()
        {
        }
    }
}
