using System;
using UnityEngine;

namespace Bihar
{
    /// Shared game state that Unity forgets to make: money, mostly. Anything that
    /// has to outlive a scene change or be visible to more than one object goes here.
    public static class GameState
    {
        public static int Money { get; private set; } = 50;

        public static event Action<int, int> MoneyChanged;     // new total, change

        public static bool CanAfford(int rupees) => Money >= rupees;

        public static bool Spend(int rupees)
        {
            if (Money < rupees) return false;
            Money -= rupees;
            MoneyChanged?.Invoke(Money, -rupees);
            return true;
        }

        public static void Earn(int rupees)
        {
            Money += rupees;
            MoneyChanged?.Invoke(Money, rupees);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetOnPlay()
        {
            // Domain reload is off, so a re-entered play mode mustn't start rich or mid-action.
            Money = 50;
            MoneyChanged = null;
        }
    }
}
