/*
 * Pairs a bar's Transform with a spin result position.
 */
using Assets.Scripts.Network.Protocol;
using UnityEngine;

namespace Assets.Scripts.Components.BarSpinning
{
    public class SpoofedBar
    {
        public Transform Transform;
        public SpinResult.Position Position { get; set; }
    }
}
