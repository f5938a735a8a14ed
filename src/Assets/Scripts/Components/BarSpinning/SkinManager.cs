using System;
using Assets.Scripts.Components.Skin;
using Spine.Unity;
using UnityEngine;

namespace Assets.Scripts.Components.BarSpinning
{
	/// <summary>
	/// Serves the art of the current theme's skin: symbols, backs, sounds and the pay table.
	/// </summary>
	public class SkinManager
	{
		private static SkinManager _instance;

		public static SkinManager Instance
		{
			get { return _instance ?? (_instance = new SkinManager()); }
		}

		public event Action OnSkinChanged;

		public string FieldSize { get; private set; }

		public AudioClip GetWinStartAudioClip(int symbol, BarSybmolType type)
		{
			return null;
		}

		public AudioClip GetWinLoopAudioClip(int symbol, BarSybmolType type)
		{
			return null;
		}

		public AudioClip GetRevealClip()
		{
			return null;
		}

		public Sprite GetSymbolBack()
		{
			return null;
		}

		public Sprite GetSymbolBluredBack()
		{
			return null;
		}

		public Sprite GetSymbolIcon(int symbol, BarSize size)
		{
			return null;
		}

		public Sprite GetBluredSymbolIcon(int symbol, BarSize size)
		{
			return null;
		}

		public SkeletonDataAsset GetSymbolSkeletonData(int symbol, BarSize size)
		{
			return null;
		}

		public Sprite GetPayTableBack()
		{
			return null;
		}

		public PayTableData GetPayTableData()
		{
			return null;
		}

		public Color GetLineColor(int line)
		{
			return Color.white;
		}

		public int GetBarsCount()
		{
			return 0;
		}
	}
}
