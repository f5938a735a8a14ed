/*
 * Extension methods that test, add and clear bits in a flags value such as SlotMachineState,
 * reaching its integer by boxing through object.
 */
using System.Runtime.CompilerServices;

namespace Assets.Scripts.Utils
{
    public static class FlagsHelper
    {
        public static bool IsSet<T>(this T flags, T flag) where T : struct
        {
            // The unboxing cast succeeds only when T boxes to an int or an int-backed enum. For
            // Ready|Spins (0x41), IsSet(Spins) gives 0x41 & 0x40, which is true.
            int flagsValue = (int)(object)flags;
            int flagValue = (int)(object)flag;
            return (flagsValue & flagValue) != 0;
        }

        public static void Set<T>(ref this T flags, T flag) where T : struct
        {
            int flagsValue = (int)(object)flags;
            int flagValue = (int)(object)flag;
            flags = (T)(object)(flagsValue | flagValue);
        }

        public static void Unset<T>(ref this T flags, T flag) where T : struct
        {
            int flagsValue = (int)(object)flags;
            int flagValue = (int)(object)flag;
            flags = (T)(object)(flagsValue & ~flagValue);
        }
    }
}
