using System;
using Assets.Scripts.Components.Skin;
using Spine.Unity;
using UnityEngine;

namespace Assets.Scripts.Components.BarSpinning
{
	/// <summary>
	/// Serves the art of the current theme's skin: symbols, backs, sounds and the pay table. The
	/// field size and row count come from the theme's config.
	/// </summary>
	public class SkinManager
	{
		private static SkinManager _instance;

		private SkinData _skin;

		public static SkinManager Instance
		{
			get { return _instance ?? (_instance = new SkinManager()); }
		}

		public event Action OnSkinChanged;

		/// <summary>
		/// Columns by rows, e.g. "5x3".
		/// </summary>
		public string FieldSize
		{
			get
			{
				var size = SharedData.GetGameData(SharedData.ThemeId).size;
				return size.cols + "x" + size.rows;
			}
		}

		public AudioClip Music
		{
			get { return _skin.Music; }
		}

		public void SetSkin(SkinData skin)
		{
			_skin = skin;
			if (OnSkinChanged != null) OnSkinChanged();
		}

		private SkinData.SymbolSkin GetSymbol(int symbol, BarSize size)
		{
			return _skin.Symbols.Find(s => s.Id == symbol && size.Equals(new BarSize(s.Columns, s.Rows)));
		}

		public AudioClip GetWinStartAudioClip(int symbol, BarSybmolType type)
		{
			var skin = GetSymbol(symbol, new BarSize(1, 1));
			return skin != null ? skin.WinStart : null;
		}

		public AudioClip GetWinLoopAudioClip(int symbol, BarSybmolType type)
		{
			var skin = GetSymbol(symbol, new BarSize(1, 1));
			return skin != null ? skin.WinLoop : null;
		}

		public AudioClip GetRevealClip()
		{
			return _skin.RevealClip;
		}

		public Sprite GetSymbolBack()
		{
			return _skin.SymbolBack;
		}

		public Sprite GetSymbolBluredBack()
		{
			return _skin.SymbolBluredBack;
		}

		/// <summary>
		/// Null for a symbol drawn by a skeleton.
		/// </summary>
		public Sprite GetSymbolIcon(int symbol, BarSize size)
		{
			var skin = GetSymbol(symbol, size);
			return skin != null ? skin.Icon : null;
		}

		public Sprite GetBluredSymbolIcon(int symbol, BarSize size)
		{
			var skin = GetSymbol(symbol, size);
			return skin != null ? skin.BluredIcon : null;
		}

		/// <summary>
		/// Null for a symbol drawn by a sprite.
		/// </summary>
		public SkeletonDataAsset GetSymbolSkeletonData(int symbol, BarSize size)
		{
			var skin = GetSymbol(symbol, size);
			return skin != null ? skin.Skeleton : null;
		}

		public Sprite GetPayTableBack()
		{
			return _skin.PayTableBack;
		}

		public PayTableData GetPayTableData()
		{
			return _skin.PayTable;
		}

		/// <summary>
		/// Colours repeat when there are more lines than colours.
		/// </summary>
		public Color GetLineColor(int line)
		{
			return _skin.LineColors.Count > 0 ? _skin.LineColors[line % _skin.LineColors.Count] : Color.white;
		}

		/// <summary>
		/// The visible rows of the field.
		/// </summary>
		public int GetBarsCount()
		{
			return SharedData.GetGameData(SharedData.ThemeId).size.rows;
		}
	}
}
