/*
 * ScriptableObject asset holding pay table display data: a combo cell size, icons, and symbol
 * entries that pair an icon and header with a server id.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Network.Protocol;
using UnityEngine;

namespace Assets.Scripts.Components.Skin
{
    public class PayTableData : ScriptableObject
    {
        public Vector2 ComboCellSize;
        public List<SymbolInfo> SymobolDescriptions; 
        public List<Sprite> Icons;

        [Serializable]
        public struct SymbolInfo
        {
            public Sprite Icon;
            public string Header;
            public int ServerId;
        }
    }
}
