using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.Skin
{
    /// <summary>
    /// Lobby icons pack: an icon per theme and a border per theme state (label).
    /// </summary>
    public class ThemeIconsData : ScriptableObject
    {
        public List<ThemeIconData> ThemeIcons;
        public List<ThemeState> ThemeStates;

        [Serializable]
        public struct ThemeIconData
        {
            public string ThemeId;
            public Sprite Icon;
        }

        [Serializable]
        public struct ThemeState
        {
            public string StateId;
            public Sprite Border;
        }
    }
}
