/*
 * ScriptableObject holding parameters for one spinner phase: its type, a vector, S, T, V, A and a
 * VFromPreviusPhase flag.
 */
using System;
using Assets.Scripts.Components.BarSpinning;
using UnityEngine;

[System.Serializable]
public class ReelSpinnerData : ScriptableObject
{
    public BaseBarSpinner.PhaseType Phase;
    public Vector2 Vector;
    public float S;
    public float T;
    public float V;
    public float A;
    public bool VFromPreviusPhase;

    public override string ToString()
    {
        return String.Format("{0}: S={1}, T={2}, V={3}, A={4}", Phase, S, T, V, A);
    }
}
