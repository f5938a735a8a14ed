/*
 * Describes the mini game data loaded from an asset bundle. MiniGameRunner picks the asset whose
 * MiniGameType matches the current game, then the VisualData whose ThemeId matches the slot theme.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.MiniGames {
	[System.Serializable]
	public class MiniGameData : ScriptableObject {
		public string MiniGameType;
		public List<VisualData> VisualSettings;

		[System.Serializable]
		public class VisualData {
			public string ThemeId;
			public GameObject[] PrefabForCells;
			public string CellFillingType;
			public List<Sprite> AdditionalSprites;
			public GameObject UIBotomPanel;
			public GameObject Field;
			public AudioClip CellOpened;
			public AudioClip AllCellsOpened;
		}
	}
}
