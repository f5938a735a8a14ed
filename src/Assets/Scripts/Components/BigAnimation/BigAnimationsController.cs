using UnityEngine;

namespace Assets.Scripts.Components.BigAnimation
{
    /// <summary>
    /// Tells whether a big-win animation is on screen (combos are skipped) and still playing
    /// (queued popups wait).
    /// </summary>
    public class BigAnimationsController : MonoBehaviour
    {
        public bool HasBigAnimation { get; private set; }

        public bool InPlayState { get; private set; }
    }
}
