/*
 * Hooks that a pooled item implements for fast instantiation and destruction.
 */
using UnityEngine;

public interface IFastPoolItem
{
    void OnFastInstantiate();

    void OnFastDestroy();
}
