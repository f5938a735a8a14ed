/*
 * Kinds of reel symbol: normal, sticky retrigger special, or sticky wild.
 */
using Assets.Scripts.Components.WinCombo;
using UnityEngine;

namespace Assets.Scripts.Components.BarSpinning
{
    public enum BarSybmolType
    {
        Normal = 0,
        StickySpecialRetrigger = 1,
        StickyWild = 2
    }
}
