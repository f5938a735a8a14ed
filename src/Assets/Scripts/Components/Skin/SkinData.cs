using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

namespace Assets.Scripts.Components.Skin
{
    /// <summary>
    /// A theme's skin pack, served by SkinManager: the symbols by id and size, the backs, the
    /// sounds, the pay table and the line colours.
    /// </summary>
    public class SkinData : ScriptableObject
    {
        /// <summary>
        /// One symbol at one size; a symbol has a sprite or a skeleton.
        /// </summary>
        [Serializable]
        public class SymbolSkin
        {
            public int Id;
            public int Columns = 1;
            public int Rows = 1;
            public Sprite Icon;
            public Sprite BluredIcon;
            public SkeletonDataAsset Skeleton;
            public AudioClip WinStart;
            public AudioClip WinLoop;
        }

        public List<SymbolSkin> Symbols;
        public Sprite SymbolBack;
        public Sprite SymbolBluredBack;
        public AudioClip RevealClip;
        public AudioClip Music;
        public Sprite PayTableBack;
        public PayTableData PayTable;
        public List<Color> LineColors;
    }
}
