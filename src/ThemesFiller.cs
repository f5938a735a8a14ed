/*
 * Builds and refreshes a scrollable list of game theme tiles from server data, then animates and
 * opens the chosen theme. OnGamesListRecived creates one tile per game on its first call. On later
 * calls it adds tiles for new ids and refreshes the rest, and either way it sets ThemesRecived.
 * MoveTheme flies a copy of the chosen tile's sprite toward a target point, then either starts a
 * download or sends a PrepareGame request, whose reply OnPrepareGameResponse stores in SharedData.
 * Both paths go through ScreensManager to switch screens, and dragging the list disables every
 * tile before the scroll begins.
 */
using System;
using System.Collections.Generic;
using static Assets.Scripts.Components.Skin.ThemeIconsData;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.Network;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ThemesFiller : ScrollRect
{
	[SerializeField]
	private RectTransform _themeIconsRoot;

	[SerializeField]
	private GameObject _themeIconPrefab;

	[SerializeField]
	private Sprite _defaultIcon;

	[SerializeField]
	private RectTransform _movePos;

	[SerializeField]
	private RectTransform _iconForMove;

	[SerializeField]
	private Image _icon;

	[SerializeField]
	private Vector2 _iconScale;

	[SerializeField]
	private float _iconMoveSpeed;

	[SerializeField]
	private float _iconScaleSpeed;

	/// <summary>
	/// Null until the first games list arrives; that null check chooses between building every tile
	/// and updating existing ones.
	/// </summary>
	private List<ThemeIcon> _allThemes;

	/// <summary>
	/// Set by MoveTheme; OnDisable re-activates its object.
	/// </summary>
	private ThemeIcon _chosenIcon;

	public bool ThemesRecived { get; private set; }

	public void OnGamesListRecived(Dictionary<string, GameConfig> games, Dictionary<string, GameStatus> statuses)
	{
		if (_allThemes == null)
		{
			_allThemes = new List<ThemeIcon>(games.Count);
			// The loop runs over games, not statuses, so statuses must contain every game id or
			// its indexer throws.
			foreach (string gameId in games.Keys)
			{
				GameObject iconObject = UnityEngine.Object.Instantiate(_themeIconPrefab);
				iconObject.name = gameId;
				iconObject.transform.SetParent(_themeIconsRoot, false);
				ThemeIconData themeIconData = SharedData.ThemeIcons.Find((ThemeIconData i) => i.ThemeId.Equals(gameId));
				ThemeState labelState;
				// An empty label falls back to the state named Default.
				if (!string.IsNullOrEmpty(statuses[gameId].label))
				{
					labelState = SharedData.ThemeStates.Find((ThemeState i) => i.StateId.Equals(statuses[gameId].label));
				}
				else
				{
					labelState = SharedData.ThemeStates.Find((ThemeState i) => i.StateId.Equals("Default"));
				}
				// A missing border is only logged; the tile is still built with that state.
				if (labelState.Border == null)
				{
					Debug.LogException(new Exception("Border not found for label " + statuses[gameId].label));
				}
				// An icon entry with an empty ThemeId counts as not found, so the tile gets
				// _defaultIcon.
				Sprite icon = !string.IsNullOrEmpty(themeIconData.ThemeId) ? themeIconData.Icon : _defaultIcon;
				ThemeIcon themeIcon = iconObject.GetComponentInChildren<ThemeIcon>();
				themeIcon.Init(gameId, icon, labelState, statuses[gameId].status, statuses[gameId].rangeLevel, statuses[gameId].forceDefault);
				_allThemes.Add(themeIcon);
				themeIcon.transform.parent.gameObject.SetActive(true);
			}
		}
		else
		{
			// Later lists are driven by statuses: unknown ids get a new tile built as above, while
			// known ones only get a status and range refresh.
			foreach (KeyValuePair<string, GameStatus> gameStatus in statuses)
			{
				ThemeIcon themeIcon = _allThemes.Find((ThemeIcon t) => t.ThemeId.Equals(gameStatus.Key));
				if (themeIcon == null)
				{
					GameObject newObject = UnityEngine.Object.Instantiate(_themeIconPrefab);
					newObject.name = gameStatus.Key;
					newObject.transform.SetParent(_themeIconsRoot, false);
					ThemeIconData newIconData = SharedData.ThemeIcons.Find((ThemeIconData i) => i.ThemeId.Equals(gameStatus.Key));
					ThemeState newLabelState;
					if (!string.IsNullOrEmpty(gameStatus.Value.label))
					{
						newLabelState = SharedData.ThemeStates.Find((ThemeState i) => i.StateId.Equals(gameStatus.Value.label));
					}
					else
					{
						newLabelState = SharedData.ThemeStates.Find((ThemeState i) => i.StateId.Equals("Default"));
					}
					if (newLabelState.Border == null)
					{
						Debug.LogException(new Exception("Border not found for label " + gameStatus.Value.label));
					}
					Sprite newIcon = !string.IsNullOrEmpty(newIconData.ThemeId) ? newIconData.Icon : _defaultIcon;
					themeIcon = newObject.GetComponentInChildren<ThemeIcon>();
					themeIcon.Init(gameStatus.Key, newIcon, newLabelState, gameStatus.Value.status, gameStatus.Value.rangeLevel, gameStatus.Value.forceDefault);
					_allThemes.Add(themeIcon);
					themeIcon.transform.parent.gameObject.SetActive(true);
				}
				else
				{
					// ReInit leaves the icon, label and forceDefault as they were set at creation.
					themeIcon.ReInit(gameStatus.Value.status, gameStatus.Value.rangeLevel);
				}
			}
		}
		ThemesRecived = true;
	}

	public void MoveTheme(string themeid)
	{
		_chosenIcon = _allThemes.Find((ThemeIcon t) => t.ThemeId == themeid);
		if (_chosenIcon != null)
		{
			_icon.sprite = _chosenIcon.Sprite;
			// For the start point, x adds the tile's anchored x to its parent's, so a tile at 120
			// in content scrolled to -300 starts at -180. The y value is the tile's own.
			Vector2 offset = (_chosenIcon.transform.parent as RectTransform).anchoredPosition + (_chosenIcon.transform.parent.parent as RectTransform).anchoredPosition;
			_iconForMove.anchoredPosition = new Vector2(offset.x, (_chosenIcon.transform.parent as RectTransform).anchoredPosition.y);
			// DOTween takes the second argument as a duration in seconds.
			_iconForMove.DOAnchorPos(_movePos.anchoredPosition, _iconMoveSpeed, false);
			_iconForMove.DOScale(new Vector3(_iconScale.x, _iconScale.y, 1f), _iconScaleSpeed);
		}
		// A theme without an icon in the list has no tile to download or open it.
		if (_chosenIcon == null)
		{
			return;
		}
		// Runs on both the download path and the request path.
		UnityEngine.Object.FindObjectOfType<ScreensManager>().PrepareSwitchToSlots();
		if (!_chosenIcon.IsDownloaded)
		{
			_chosenIcon.DownloadAndRun();
			return;
		}
		BaseGameRequest baseGameRequest = new BaseGameRequest();
		baseGameRequest.gameName = themeid;
		// The reply goes to OnPrepareGameResponse, which stores strips and bonus progress and then
		// calls CancelWaitSwitchToSlots.
		WebRequestManager.Instance.Send<BaseGameRequest, PrepareGameResponse>(Commands.PrepareGame, baseGameRequest, OnPrepareGameResponse);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Cleared so ThemesRecived reports false until the next games list arrives.
		ThemesRecived = false;
		if (_chosenIcon != null)
		{
			_chosenIcon.gameObject.SetActive(true);
		}
	}

	private void OnPrepareGameResponse(PrepareGameResponse data)
	{
		SharedData.Strips = data.stripsInfo;
		SharedData.CollectBonusGame = data.bonusProgress;
		UnityEngine.Object.FindObjectOfType<ScreensManager>().CancelWaitSwitchToSlots();
	}

	public override void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
	{
		// Every icon is disabled before the scroll itself starts dragging; before the first games
		// list there are none.
		if (_allThemes != null)
		{
			foreach (ThemeIcon themeIcon in _allThemes)
			{
				themeIcon.Disable();
			}
		}
		base.OnBeginDrag(eventData);
	}
}
