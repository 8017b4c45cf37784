// Stand-in for MelonLoader, the mod loader that loads this mod into the game: only the members the mod
// and the example call. The host creates the mod and calls OnInitializeMelon, as the loader would.
using System;
using HarmonyLib;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        protected MelonMod()
        {
            HarmonyInstance = new Harmony(GetType().FullName);
        }

        public Harmony HarmonyInstance { get; }

        public virtual void OnInitializeMelon()
        {
        }
    }

    public static class MelonLogger
    {
        public static void Msg(string text) => Console.WriteLine(text);

        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);

        public static void Error(string text) => Console.WriteLine("[Error] " + text);
    }
}
