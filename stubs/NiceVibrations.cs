// Stand-in for Nice Vibrations (MoreMountains.NiceVibrations): the phone's motor; a haptic prints its type.
using System;

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes { LightImpact }

    public static class MMVibrationManager
    {
        public static void Haptic(HapticTypes type) { Console.WriteLine("[Haptic] " + type); }
    }
}
