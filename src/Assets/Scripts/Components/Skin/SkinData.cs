using UnityEngine;

namespace Assets.Scripts.Components.Skin
{
    /// <summary>
    /// A theme's skin pack, served by SkinManager.
    /// </summary>
    public class SkinData : ScriptableObject
    {
    }
}
