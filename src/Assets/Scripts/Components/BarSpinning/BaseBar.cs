/*
 * Drives the look of one reel symbol. On Init it loads a Spine skeleton for the symbol id and
 * size, or falls back to a plain and a blurred sprite when none exists, and records which optional
 * Spine clips the skeleton has. Later public calls move the symbol between idle, rotating,
 * winning, anticipation and sticky looks. They do this by starting Spine clips through
 * WaitStateAndPlayAnim, setting the Animator integer "bar" through WaitUnityAnims, and changing
 * the sorting layer and order of the icon and of each SpiteSettings renderer. Two-step Spine
 * sequences queue their second clip in _nextSpineAnimClipName/_nextSpineAnimLoop, and a one-shot
 * Complete handler plays it. Init has to run first, because the other calls read the sorting
 * defaults, _spineRenderer and the clip flags it fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using Animation = Spine.Animation;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Components.BarSpinning
{
    public class BaseBar : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private SpriteRenderer _spriteBlurRenderer;
        [SerializeField] private SpriteRenderer _backgroundBlurRenderer;
        [SerializeField] private SkeletonAnimation _spineAnimation;
        [SerializeField] private Animator _barAnimator;
        [SerializeField] private SpriteRenderer _backRenderer;
        /// <summary>
        /// Extra renderers, each with its own layer and order per state; FixAnimationRenderers
        /// drops the entries without a renderer on every Init, so later loops can use .Renderer
        /// directly.
        /// </summary>
        [SerializeField] private SpiteSettings[] _animationRenderers;

        /// <summary>
        /// Cached in the Spine branch of Init; only the Spine paths of the layer methods, Stick,
        /// UnStick and Reveal use it.
        /// </summary>
        private Renderer _spineRenderer;

        [SerializeField]
        private string _spineLayerName = "front";
        [SerializeField]
        private int _spineSortingOrder = 10;
        /// <summary>
        /// Working order actually applied; the _default* fields are filled from the serialized
        /// values while still zero, and auto-sort by row overwrites them on each Init.
        /// </summary>
        private int _defaultSpineSortingOrder;

        [SerializeField]
        private string _spineWinLayerName = "front";
        [SerializeField]
        private int _spineWinSortingOrder = 10;
        private int _defaultSpineWinSortingOrder;

        [SerializeField]
        private string _spriteLayerName = "front";
        [SerializeField]
        private int _spriteSortingOrder = 10;
        private int _defaultSpriteSortingOrder;

        [SerializeField]
        private string _spriteWinLayerName = "front";
        [SerializeField]
        private int _spriteWinSortingOrder = 10;
        private int _defaultSpriteWinSortingOrder;

        [SerializeField]
        private string _spriteAnticipationLayerName = "front";
        [SerializeField]
        private int _spriteAnticipationSortingOrder = 10;

        [SerializeField]
        private string _stickyLayerName = "front";
        [SerializeField]
        private int _stickySortingOrder = 10;
        private int _defaultSpriteStickySortingOrder;

        private Sprite _simpleSprite;
        private Sprite _blurSprite;
        private Sprite _backBlurSprite;
        private Sprite _backSprite;

        /// <summary>
        /// Clip that StateOnComplete plays once the current one-shot clip finishes;
        /// PlayWinAnimation, Stick, UnStick, stopSpineAnim and SwitchSymbol set it before
        /// subscribing the handler.
        /// </summary>
        private string _nextSpineAnimClipName;
        private bool _nextSpineAnimLoop;

        /// <summary>
        /// Set by PlayWinAnimation and cleared by StopWinAnimation, so repeated calls of either are
        /// ignored until the other one runs.
        /// </summary>
        private bool _wasWin;
        /// <summary>
        /// Stored by AnimateBackground so that a later Init re-applies the anticipation look.
        /// </summary>
        private bool _anticipation;
        /// <summary>
        /// Picks between the win layers and the no-line layers in ChangeLayerToWin.
        /// </summary>
        private bool _onWinOnLine;

        [SerializeField] private bool _autoSortByRow;

        public int ID { get; private set;}

        /// <summary>
        /// True when the skeleton has no "WinStart" clip; the win then plays "WinLoop" directly
        /// instead of chaining WinStart → WinLoop and WinStop → next clip.
        /// </summary>
        private bool _newWinSpineStates;
        /// <summary>
        /// True when the skeleton has no "StickyStart" clip; sticking then jumps straight to
        /// "StickyLoop", and unsticking straight to "Idle".
        /// </summary>
        private bool _newStikedSpineStates;
        private bool _hasStickyAnim;
        private bool _hasBounceAnim;
        public bool HasSwitchAnim { get; private set; }
        private BarSybmolType _sybmolType;
        private bool _isStickyState;
        /// <summary>
        /// Length of "WinLoop" (Spine) or of the "bar_win_on_{FieldSize}" Animator clip (sprites);
        /// Init only overwrites it when a matching clip is found, so otherwise it keeps the last
        /// value.
        /// </summary>
        private float _winAnimsDuration;
        private float _switchToWildDuration;
        private float _switchToRetriggeredDuration;

        /// <summary>
        /// Looked up again on every read, so the result follows the current ID and SymbolType.
        /// </summary>
        public AudioClip WinStartAudioClip => SkinManager.Instance.GetWinStartAudioClip(ID, SymbolType);
        public AudioClip WinLoopAudioClip => SkinManager.Instance.GetWinLoopAudioClip(ID, SymbolType);

        [SerializeField] private TextMeshPro _text;
        /// <summary>
        /// Last text passed to SetText; SwitchToBlur writes it back into the label.
        /// </summary>
        private string _previusText;

        /// <summary>
        /// Theme ids for which Init disables both the back renderer and the blurred back renderer.
        /// </summary>
        private List<string> _noBackThemes = new List<string>
        {
            "GodsOfEgypt", "WantedWilds", "Jungle"
        };

        /// <summary>
        /// True between SwitchToBlur and SwitchToSimple; guards both against repeats and makes
        /// stopSpineAnim choose "Rotation" over "Idle".
        /// </summary>
        private bool _isBluredState;

        /// <summary>
        /// Maps the start state onto the private Init flags: Default passes skipIn through, while
        /// Rotating (blurred) and Sticky force skipIn to true, so the Animator gets 10 instead of
        /// 1. Rotating plays the Rotation clip but does not set _isBluredState, so a later
        /// SwitchToBlur still runs. Any other state value does nothing, not even set ID.
        /// </summary>
        public void Init(int id, BarSize barSize, int row, BarVisualState startState, bool skipIn = true)
        {
            switch (startState)
            {
                case BarVisualState.Default:
                    Init(id, row, false, false, skipIn, barSize);
                    break;
                case BarVisualState.Rotating:
                    Init(id, row, true, false, true, barSize);
                    break;
                case BarVisualState.Sticky:
                    Init(id, row, false, true, true, barSize);
                    break;
            }
        }

        /// <summary>
        /// Each _default* order is copied only while it is still zero, so an order set by an
        /// earlier Init is kept. The Start* values of the renderer settings are refreshed on every
        /// call. Indexing the array writes into the struct elements in place.
        /// </summary>
        private void PrepareDefaultSortingOrder()
        {
            if (_defaultSpriteSortingOrder == 0)
            {
                _defaultSpriteSortingOrder = _spriteSortingOrder;
            }
            if (_defaultSpineSortingOrder == 0)
            {
                _defaultSpineSortingOrder = _spineSortingOrder;
            }
            if (_defaultSpriteWinSortingOrder == 0)
            {
                _defaultSpriteWinSortingOrder = _spriteWinSortingOrder;
            }
            if (_defaultSpineWinSortingOrder == 0)
            {
                _defaultSpineWinSortingOrder = _spineWinSortingOrder;
            }
            if (_defaultSpriteStickySortingOrder == 0)
            {
                _defaultSpriteStickySortingOrder = _stickySortingOrder;
            }

            for (int i = 0; i < _animationRenderers.Length; i++)
            {
                _animationRenderers[i].StartSortingOrder = _animationRenderers[i].DefaultSortingOrder;
                _animationRenderers[i].StartWinSortingOrder = _animationRenderers[i].WinSortingOrder;
                _animationRenderers[i].StartAnticipationSortingOrder = _animationRenderers[i].AnticipationSortingOrder;
                _animationRenderers[i].StartNoLineSortingOrder = _animationRenderers[i].NoLineSortingOrder;
            }
        }

        /// <summary>
        /// ID is stored before the active check, so an inactive bar records its id but loads no
        /// visuals and starts no coroutines.
        /// </summary>
        private void Init(int id, int row, bool asBlured, bool asSticked, bool skipIn, BarSize barSize)
        {
            ID = id;
            if (!isActiveAndEnabled)
            {
                return;
            }
            // Cleared first so that later checks of skeletonDataAsset reflect only this symbol's
            // lookup and not a skeleton left from a previous symbol.
            _spineAnimation.skeletonDataAsset = null;

            FixAnimationRenderers();
            PrepareDefaultSortingOrder();

            // A lower row gets a lower order. For example, with a sprite order of 10, row 0 gives
            // 10 and row 2 gives 8. Negative rows are clamped to 0, so an order never goes above
            // its configured value.
            if (_autoSortByRow)
            {
                if (row < 0)
                {
                    row = 0;
                }

                _defaultSpriteSortingOrder = _spriteSortingOrder - row;
                _defaultSpineSortingOrder = _spineSortingOrder - row;
                _defaultSpriteWinSortingOrder = _spriteWinSortingOrder - row;
                _defaultSpineWinSortingOrder = _spineWinSortingOrder - row;
                _defaultSpriteStickySortingOrder = _stickySortingOrder - row;

                for (int i = 0; i < _animationRenderers.Length; i++)
                {
                    _animationRenderers[i].StartSortingOrder = _animationRenderers[i].DefaultSortingOrder - row;
                    _animationRenderers[i].StartWinSortingOrder = _animationRenderers[i].WinSortingOrder - row;
                    _animationRenderers[i].StartAnticipationSortingOrder =
                        _animationRenderers[i].AnticipationSortingOrder - row;
                    _animationRenderers[i].StartNoLineSortingOrder = _animationRenderers[i].NoLineSortingOrder - row;
                }
            }

            if (_backRenderer != null)
            {
                _backSprite = SkinManager.Instance.GetSymbolBack();
                _backRenderer.sprite = _backSprite;
            }

            if (_backgroundBlurRenderer != null)
            {
                _backBlurSprite = SkinManager.Instance.GetSymbolBluredBack();
                _backgroundBlurRenderer.sprite = _backBlurSprite;
                if (_noBackThemes.Contains(SharedData.ThemeId))
                {
                    _backgroundBlurRenderer.enabled = false;
                }
            }

            // A skeleton takes priority over sprites; the sprite renderer is hidden and every
            // later state change goes through Spine clips.
            var skeleton = SkinManager.Instance.GetSymbolSkeletonData(id, barSize);
            if (skeleton != null)
            {
                _spriteRenderer.gameObject.SetActive(false);

                _spineRenderer = _spineAnimation.GetComponent<Renderer>();
                
                _spineRenderer.sortingLayerName = _spineLayerName;
                _spineRenderer.sortingOrder = _defaultSpineSortingOrder;

                _spineAnimation.skeletonDataAsset = skeleton;

                if (_text != null)
                {
                    // Keeps the label one order above the skeleton so it draws on top.
                    _text.sortingOrder = _defaultSpineSortingOrder + 1;
                }

                _spineAnimation.gameObject.SetActive(true);

                // Sticky bars skip the idle or rotation clip here because Stick, called at the end
                // of Init, chooses their clip.
                if (!asSticked)
                {
                    StartCoroutine(WaitStateAndPlayAnim(asBlured ? "Rotation" : "Idle", !asBlured));
                }

                // The presence flags are reset before the scan so a previous skeleton's clips do
                // not carry over; the three durations are not reset.
                Animation[] animations = _spineAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items;

                _newWinSpineStates = true;
                _newStikedSpineStates = true;
                _hasStickyAnim = false;
                _hasBounceAnim = false;
                HasSwitchAnim = false;

                for (int i = 0; i < animations.Length; i++)
                {
                    if (animations[i].Name.Equals("WinStart"))
                    {
                        _newWinSpineStates = false;
                    }
                    if (animations[i].Name.Equals("WinLoop"))
                    {
                        _winAnimsDuration = animations[i].Duration;
                    }

                    if (animations[i].Name.Equals("StickyStart"))
                    {
                        _newStikedSpineStates = false;
                    }
                    if(animations[i].Name.Equals("StickyLoop"))
                    {
                        _hasStickyAnim = true;
                    }
                    if(animations[i].Name.Equals("StickyRetriggerIdle"))
                    {
                        HasSwitchAnim = true;
                    }
                    if (animations[i].Name.Equals("Bounce"))
                    {
                        _hasBounceAnim = true;
                    }
                    if (animations[i].Name.Equals("ToWild"))
                    {
                        _switchToWildDuration = animations[i].Duration;
                    }
                    if (animations[i].Name.Equals("StickyRetriggerStart"))
                    {
                        _switchToRetriggeredDuration = animations[i].Duration;
                    }
                }
            }
            else
            {
                // Sprite path: both plain and blurred icons are assigned, and the Animator clip
                // for the current field size gives the win duration.
                _simpleSprite = SkinManager.Instance.GetSymbolIcon(id, barSize);
                _blurSprite = SkinManager.Instance.GetBluredSymbolIcon(id, barSize);

                _spriteRenderer.gameObject.SetActive(true);
                _spineAnimation.gameObject.SetActive(false);

                _spriteBlurRenderer.sprite = _blurSprite;
                _spriteRenderer.sprite = _simpleSprite;

                _spriteRenderer.sortingLayerName = _spriteLayerName;
                _spriteRenderer.sortingOrder = _defaultSpriteSortingOrder;

                AnimationClip[] animations = _barAnimator.runtimeAnimatorController.animationClips;

                for (int i = 0; i < animations.Length; i++)
                {
                    if (animations[i].name.Equals($"bar_win_on_{SkinManager.Instance.FieldSize}"))
                    {
                        _winAnimsDuration = animations[i].length;
                    }
                }
            }

            if (_backRenderer != null && _noBackThemes.Contains(SharedData.ThemeId))
            {
                _backRenderer.enabled = false;
            }

            // Logs when the symbol has neither a skeleton nor both sprites.
            if (_spineAnimation.skeletonDataAsset == null)
            {
                if (_simpleSprite == null || _blurSprite == null)
                {
                    Debug.LogError($"In theme {SharedData.ThemeId} settings not set Sprite or Spine Animation for symbol id {id}");
                }
            } 

            _barAnimator.enabled = true;

            // Animator "bar" state: 10 when the entry is skipped, 1 otherwise.
            StartCoroutine(WaitUnityAnims(skipIn ? 10 : 1));

            if (_anticipation)
            {
                AnimateBackground(true);
            }

            // Runs last so the sticky layer and order override the defaults set above.
            if (asSticked)
            {
                Stick();
            }
        }

        /// <summary>
        /// Polls once per frame end until the Animator is initialized, then sets "bar". This file
        /// uses the values 1 (default), 2 (win and reveal), 4 (blur), 5 (anticipation) and 10
        /// (skip-in).
        /// </summary>
        private IEnumerator WaitUnityAnims(int state)
        {
            while (!_barAnimator.isInitialized)
            {
                yield return new WaitForEndOfFrame();
            }

            _barAnimator.SetInteger("bar", state);
        }
        /// <summary>
        /// Makes two passes. The first keeps the indices of entries that have a renderer, reassigns
        /// each kept material's shader from Shader.Find by the same name, and disables renderers
        /// named "shadow". The second copies the kept entries into a compact array; for example,
        /// [A, null, B] keeps [0, 2] and becomes [A, B]. Reading Renderer.material gives each
        /// renderer its own material instance.
        /// </summary>
        private void FixAnimationRenderers()
        {
            var list = new List<int>(_animationRenderers.Length);
            int i;
            for (i = 0; i < _animationRenderers.Length; i++)
            {
                if (_animationRenderers[i].Renderer == null) continue;
                list.Add(i);
                _animationRenderers[i].Renderer.material.shader =
                    Shader.Find(_animationRenderers[i].Renderer.material.shader.name);
                if (_animationRenderers[i].Renderer.name.Equals("shadow"))
                {
                    _animationRenderers[i].Renderer.enabled = false;
                }
            }

            var settingsArray = new SpiteSettings[list.Count];
            var index = 0;

            for (i = 0; i < _animationRenderers.Length; i++)
            {
                if (list.Contains(i))
                {
                    settingsArray[index++] = _animationRenderers[i];
                }
            }

            _animationRenderers = settingsArray;
        }

        /// <summary>
        /// An inactive bar returns without setting _wasWin, so a later call can still play. Spine
        /// clip choice: StickyWild plays StickyWildWin looped, StickySpecialRetrigger plays
        /// StickyRetriggerWin looped, a skeleton without WinStart plays WinLoop looped, and any
        /// other plays WinStart once, after which StateOnComplete starts WinLoop. Sprite bars only
        /// get Animator state 2.
        /// </summary>
        public void PlayWinAnimation(bool onLine)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (_wasWin)
            {
                return;
            }

            _wasWin = true;
            _onWinOnLine = onLine;

            if (_spineAnimation.skeletonDataAsset != null)
            {
                if(_sybmolType == BarSybmolType.StickyWild)
                {
                    StartCoroutine(WaitStateAndPlayAnim("StickyWildWin", true));
                }
                else if (_sybmolType == BarSybmolType.StickySpecialRetrigger)
                {
                    StartCoroutine(WaitStateAndPlayAnim("StickyRetriggerWin", true));
                }
                else if (_newWinSpineStates)
                {
                    StartCoroutine(WaitStateAndPlayAnim("WinLoop", true));
                }
                else
                {
                    _spineAnimation.state.Complete += StateOnComplete;
                    _nextSpineAnimClipName = "WinLoop";
                    _nextSpineAnimLoop = true;
                    StartCoroutine(WaitStateAndPlayAnim("WinStart", false));
                }
            }

            StartCoroutine(WaitUnityAnims(2));
        }

        /// <summary>
        /// Unsubscribes first so each subscription fires once. It then plays the queued clip on
        /// track 0, logging when the name cannot be set. After WinStop finishes, the extra
        /// renderers go back to their default layer and start order, unless the queued clip is
        /// Rotation.
        /// </summary>
        private void StateOnComplete(TrackEntry trackEntry)
        {
            _spineAnimation.state.Complete -= StateOnComplete;
            
            try
            {
                _spineAnimation.state.SetAnimation(0, _nextSpineAnimClipName, _nextSpineAnimLoop);
            }
            catch (Exception)
            {
                Debug.LogError("StateOnComplete: not found anim clip by name " + _nextSpineAnimClipName);
            }

            if (trackEntry.Animation.Name == "WinStop" && _nextSpineAnimClipName != "Rotation")
            {
                if (_animationRenderers != null)
                {
                    for (int i = 0; i < _animationRenderers.Length; i++)
                    {
                        _animationRenderers[i].Renderer.sortingLayerName =
                            _animationRenderers[i].DefaultLayerName;
                        _animationRenderers[i].Renderer.sortingOrder =
                            _animationRenderers[i].StartSortingOrder;
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed by stopSpineAnim for skeletons without WinStop chaining; on the next
        /// completion it unsubscribes and restores every extra renderer to its default layer and
        /// start order.
        /// </summary>
        private void WinLoopOnComplete(TrackEntry trackEntry)
        {
            _spineAnimation.state.Complete -= WinLoopOnComplete;
            if (_animationRenderers != null)
            {
                for (int i = 0; i < _animationRenderers.Length; i++)
                {
                    _animationRenderers[i].Renderer.sortingLayerName =
                        _animationRenderers[i].DefaultLayerName;
                    _animationRenderers[i].Renderer.sortingOrder =
                        _animationRenderers[i].StartSortingOrder;
                }
            }
        }

        /// <summary>
        /// A sticky bar keeps its sticky layer and order even while winning; otherwise the win
        /// layer and order are used, with the Spine label kept one order above.
        /// </summary>
        public void ChangeLayerToWinOnIcon()
        {
            if (_spineAnimation.skeletonDataAsset != null)
            {
                _spineRenderer.sortingLayerName = !_isStickyState ? _spineWinLayerName : _stickyLayerName;
                _spineRenderer.sortingOrder = !_isStickyState ? _defaultSpineWinSortingOrder : _defaultSpriteStickySortingOrder;

                if (_text != null)
                {
                    _text.sortingOrder = _spineRenderer.sortingOrder + 1;
                }
            }
            else
            {
                _spriteRenderer.sortingLayerName = !_isStickyState ? _spriteWinLayerName : _stickyLayerName;
                _spriteRenderer.sortingOrder = !_isStickyState ? _defaultSpriteWinSortingOrder : _defaultSpriteStickySortingOrder;
            }
        }

        /// <summary>
        /// Find on a List copy returns a copy of the struct, or a default one with a null Renderer
        /// when no name matches, hence the null check. Renderer is a reference, so setting it
        /// through the copy still changes the real renderer. The lambda reads .Renderer.name, which
        /// depends on FixAnimationRenderers having removed null entries.
        /// </summary>
        public void ChangeLayerToWin(string rendereName)
        {
            var settings = _animationRenderers.ToList().Find(r => r.Renderer.name.Equals(rendereName));
            if (settings.Renderer == null)
            {
                return;
            }

            if (_onWinOnLine)
            {
                settings.Renderer.sortingLayerName = settings.WinLayerName;
                settings.Renderer.sortingOrder = settings.StartWinSortingOrder;
            }
            else
            {
                settings.Renderer.sortingLayerName = settings.NoLineLayerName;
                settings.Renderer.sortingOrder = settings.StartNoLineSortingOrder;
            }
        }

        /// <summary>
        /// _wasWin is cleared even on an inactive bar so the next PlayWinAnimation is accepted; the
        /// Spine reset and Animator state 1 only run while active.
        /// </summary>
        public void StopWinAnimation()
        {
            if (!_wasWin)
            {
                return;
            }

            _wasWin = false;

            if (isActiveAndEnabled)
            {
                if (_spineAnimation!=null && _spineAnimation.skeletonDataAsset != null)
                {
                    stopSpineAnim();
                }

                if (_barAnimator != null)
                {
                    StartCoroutine(WaitUnityAnims(1));
                }
            }
        }

        /// <summary>
        /// Uses the same lookup rules as ChangeLayerToWin and restores the default layer and start
        /// order of one named renderer.
        /// </summary>
        public void ChangeLayerToDefault(string rendereName)
        {
            var settings = _animationRenderers.ToList().Find(r => r.Renderer.name.Equals(rendereName));
            if (settings.Renderer == null)
            {
                return;
            }
            settings.Renderer.sortingLayerName = settings.DefaultLayerName;
            settings.Renderer.sortingOrder = settings.StartSortingOrder;
        }

        /// <summary>
        /// Mirror of ChangeLayerToWinOnIcon: sticky bars keep the sticky layer, others return to
        /// the default icon layer and order.
        /// </summary>
        public void ChangeLayerToDefaultOnIcon()
        {
            if (_spineAnimation.skeletonDataAsset != null)
            {
                _spineRenderer.sortingLayerName = !_isStickyState ? _spineLayerName : _stickyLayerName;
                _spineRenderer.sortingOrder = !_isStickyState ? _defaultSpineSortingOrder : _defaultSpriteStickySortingOrder;

                if (_text != null)
                {
                    _text.sortingOrder = _spineRenderer.sortingOrder + 1;
                }
            }
            else
            {
                _spriteRenderer.sortingLayerName = !_isStickyState ? _spriteLayerName : _stickyLayerName;
                _spriteRenderer.sortingOrder = !_isStickyState ? _defaultSpriteSortingOrder : _defaultSpriteStickySortingOrder;
            }
        }


        /// <summary>
        /// The flag is stored only while active. Null renderers are skipped here. The Spine
        /// renderer also takes the sprite anticipation layer and order fields. Animator state is 5
        /// when on and 1 when off.
        /// </summary>
        public void AnimateBackground(bool activate)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            _anticipation = activate;

            if (_animationRenderers!=null)
            {
                for (int i = 0; i < _animationRenderers.Length; i++)
                {
                    if (_animationRenderers[i].Renderer == null) continue;
                    _animationRenderers[i].Renderer.sortingLayerName = activate
                        ? _animationRenderers[i].AnticipationLayerName
                        : _animationRenderers[i].DefaultLayerName;

                    _animationRenderers[i].Renderer.sortingOrder = activate
                        ? _animationRenderers[i].StartAnticipationSortingOrder
                        : _animationRenderers[i].StartSortingOrder;
                }
            }
            
                
            if (_spineAnimation.skeletonDataAsset == null)
            {
                _spriteRenderer.sortingLayerName = activate ? _spriteAnticipationLayerName : _spriteLayerName;
                _spriteRenderer.sortingOrder = activate ? _spriteAnticipationSortingOrder : _defaultSpriteSortingOrder;
            }
            else
            {
                _spineRenderer.sortingLayerName = activate ? _spriteAnticipationLayerName : _spineLayerName;
                _spineRenderer.sortingOrder = activate ? _spriteAnticipationSortingOrder : _defaultSpineSortingOrder;
            }

            StartCoroutine(WaitUnityAnims(activate ? 5 : 1));
        }

        /// <summary>
        /// The Rotation clip plays once, not looped. The label is reset to the last SetText value,
        /// and the Animator goes to state 4.
        /// </summary>
        public void SwitchToBlur()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (_isBluredState)
            {
                return;
            }
            _isBluredState = true;

            if (_spineAnimation.skeletonDataAsset != null)
            {
                StartCoroutine(WaitStateAndPlayAnim("Rotation", false));
            }

            StartCoroutine(WaitUnityAnims(4));

            if (_text != null)
            {
                _text.text = _previusText;
            }
        }

        /// <summary>
        /// The blur flag is checked before the active check, so calling this on an inactive bar
        /// leaves the flag set. StickyWild clears the flag but keeps its clip and Animator state.
        /// </summary>
        public void SwitchToSimple()
        {
            if (!_isBluredState)
            {
                return;
            }

            if (!isActiveAndEnabled)
            {
                return;
            }

            _isBluredState = false;

            if (_sybmolType == BarSybmolType.StickyWild)
            {
                return;
            }

            if (_spineAnimation.skeletonDataAsset != null)
            {
                StartCoroutine(WaitStateAndPlayAnim("Idle", true));
            }

            StartCoroutine(WaitUnityAnims(1));
        }

        /// <summary>
        /// Waits until the Spine state exists, then replaces whatever plays on track 0. Errors from
        /// setting a clip the skeleton does not have are swallowed silently, so optional clips such
        /// as Bounce or Rotation simply do nothing when absent.
        /// </summary>
        private IEnumerator WaitStateAndPlayAnim(string animClipname, bool loop)
        {
            while (_spineAnimation.state == null)
            {
                yield return new WaitForEndOfFrame();
            }

            try
            {
                _spineAnimation.state.SetAnimation(0, animClipname, loop);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// _isStickyState is set first so the layer methods pick the sticky layer from now on. A
        /// skeleton without StickyLoop changes only sorting, not its clip; with StickyStart, that
        /// clip plays once before StateOnComplete starts StickyLoop.
        /// </summary>
        public void Stick()
        {
            _isStickyState = true;
            if (_spineAnimation.skeletonDataAsset != null)
            {
                if (_hasStickyAnim)
                {
                    if (_newStikedSpineStates)
                    {
                        StartCoroutine(WaitStateAndPlayAnim("StickyLoop", true));
                    }
                    else
                    {
                        _spineAnimation.state.Complete += StateOnComplete;
                        _nextSpineAnimClipName = "StickyLoop";
                        _nextSpineAnimLoop = true;
                        StartCoroutine(WaitStateAndPlayAnim("StickyStart", false));
                    }
                }
                _spineRenderer.sortingLayerName = _stickyLayerName;
                _spineRenderer.sortingOrder = _defaultSpriteStickySortingOrder;
            }
            else
            {
                _spriteRenderer.sortingLayerName = _stickyLayerName;
                _spriteRenderer.sortingOrder = _defaultSpriteStickySortingOrder;
            }
        }

        /// <summary>
        /// StickyWild bars return right after clearing the flag, keeping their clip and sticky
        /// sorting. Others go to Idle directly, or via StickyStop when the skeleton has
        /// StickyStart, and get the default icon layer back.
        /// </summary>
        public void UnStick()
        {
            _isStickyState = false;
            if(_sybmolType == BarSybmolType.StickyWild)
            {
                return;
            }
            if (_spineAnimation.skeletonDataAsset != null)
            {
                if (_newStikedSpineStates)
                {
                    StartCoroutine(WaitStateAndPlayAnim("Idle", true));
                }
                else
                {
                    _spineAnimation.state.Complete += StateOnComplete;
                    _nextSpineAnimClipName = "Idle";
                    _nextSpineAnimLoop = true;
                    StartCoroutine(WaitStateAndPlayAnim("StickyStop", false));
                }
                _spineRenderer.sortingLayerName = _spineLayerName;
                _spineRenderer.sortingOrder = _defaultSpineSortingOrder;
            }
            else
            {
                _spriteRenderer.sortingLayerName = _spriteLayerName;
                _spriteRenderer.sortingOrder = _defaultSpriteSortingOrder;
            }
        }

        /// <summary>
        /// Clears the component's animation name and loop. For skeletons with WinStart, it queues
        /// Rotation (once) when blurred or Idle (looped) otherwise, and a sticky bar with
        /// StickyStart overrides that with StickyLoop. The sticky types instead start their own
        /// idle loop directly.
        /// </summary>
        private void stopSpineAnim()
        {
            _spineAnimation.AnimationName = string.Empty;
            _spineAnimation.loop = false;

            if (_sybmolType == BarSybmolType.StickyWild)
            {
                StartCoroutine(WaitStateAndPlayAnim("StickyWild", true));
            }
            else if (_sybmolType == BarSybmolType.StickySpecialRetrigger)
            {
                StartCoroutine(WaitStateAndPlayAnim("StickyRetriggerIdle", true));
            }
            else
            {
                if (!_newWinSpineStates)
                {
                    if (_isBluredState)
                    {
                        _nextSpineAnimClipName = "Rotation";
                        _nextSpineAnimLoop = false;
                    }
                    else
                    {
                        _nextSpineAnimClipName = "Idle";
                        _nextSpineAnimLoop = true;
                    }
                }

                if (_isStickyState && !_newStikedSpineStates)
                {
                    _nextSpineAnimClipName = "StickyLoop";
                    _nextSpineAnimLoop = true;
                }
            }

            // Only the renderer named "reel_bg" is reset here; the others are restored when
            // WinStop or the next clip completes.
            if (_animationRenderers != null)
            {
                for (int i = 0; i < _animationRenderers.Length; i++)
                {
                    if (_animationRenderers[i].Renderer.name == "reel_bg")
                    {
                        _animationRenderers[i].Renderer.sortingLayerName =
                            _animationRenderers[i].DefaultLayerName;
                        _animationRenderers[i].Renderer.sortingOrder =
                            _animationRenderers[i].StartSortingOrder;
                    }
                }
            }

            // Only Normal symbols start a follow-up here. Without WinStart they go straight to
            // Rotation or Idle, with WinLoopOnComplete restoring the renderers later. With
            // WinStart they play WinStop, and StateOnComplete then plays the queued clip.
            if (_sybmolType == BarSybmolType.Normal)
            {
                if (_newWinSpineStates)
                {
                    if (_isBluredState)
                    {
                        StartCoroutine(WaitStateAndPlayAnim("Rotation", false));
                    }
                    else
                    {
                        _spineAnimation.state.Complete += WinLoopOnComplete;
                        StartCoroutine(WaitStateAndPlayAnim("Idle", true));
                    }
                }
                else
                {
                    _spineAnimation.state.Complete += StateOnComplete;
                    StartCoroutine(WaitStateAndPlayAnim("WinStop", false));
                }
            }
        }

        public void Show()
        {
            StartCoroutine(WaitUnityAnims(1));
        }

        /// <summary>
        /// Setting this writes the type directly with no animation; SwitchSymbol is the animated
        /// path.
        /// </summary>
        public BarSybmolType SymbolType
        {
            get => _sybmolType;
            set => _sybmolType = value;
        }

        /// <summary>
        /// Returns the seconds the caller should wait, or 0 when nothing happened, and logs when
        /// the type is unchanged. Normal→StickyWild plays ToWild then StickyWild (2).
        /// StickySpecialRetrigger→StickyWild plays StickyRetriggerStop then StickyWild (0.2).
        /// StickyWild→StickySpecialRetrigger plays StickyRetriggerStart then StickyRetriggerIdle
        /// (0.4). Any→Normal plays StickyWildDelete once with no follow-up (0.5). These times are
        /// fixed constants, not clip lengths.
        /// </summary>
        public float SwitchSymbol(BarSybmolType newType)
        {
            if (_sybmolType == newType)
            {
                Debug.LogError("SwitchSymbol already is " + newType);
                return 0;
            }

            switch (newType)
            {
                case BarSybmolType.StickyWild:
                    _spineAnimation.state.Complete += StateOnComplete;
                    _nextSpineAnimClipName = "StickyWild";
                    _nextSpineAnimLoop = true;
                    if (_sybmolType == BarSybmolType.Normal)
                    {
                        StartCoroutine(WaitStateAndPlayAnim("ToWild", false));
                        _sybmolType = newType;
                        return 2f;
                    }
                    if (_sybmolType == BarSybmolType.StickySpecialRetrigger)
                    {
                        StartCoroutine(WaitStateAndPlayAnim("StickyRetriggerStop", false));
                        _sybmolType = newType;
                        return 0.2f;
                    }
                    return 0;
                case BarSybmolType.StickySpecialRetrigger:
                    if (_sybmolType == BarSybmolType.StickyWild)
                    {
                        _spineAnimation.state.Complete += StateOnComplete;
                        _nextSpineAnimClipName = "StickyRetriggerIdle";
                        _nextSpineAnimLoop = true;
                        StartCoroutine(WaitStateAndPlayAnim("StickyRetriggerStart", false));
                        _sybmolType = newType;
                        return 0.4f;
                    }
                    // Normal goes to StickySpecialRetrigger through the wild clips (ToWild then
                    // StickyWild), and the stored type becomes StickySpecialRetrigger.
                    if (_sybmolType == BarSybmolType.Normal)
                    {
                        Debug.LogError("SwitchSymbol to Wild form " + _sybmolType);
                        _spineAnimation.state.Complete += StateOnComplete;
                        _nextSpineAnimClipName = "StickyWild";
                        _nextSpineAnimLoop = true;
                        StartCoroutine(WaitStateAndPlayAnim("ToWild", false));
                        _sybmolType = newType;
                        return 2f;
                    }
                    return 0;
                case BarSybmolType.Normal:
                    StartCoroutine(WaitStateAndPlayAnim("StickyWildDelete", false));
                    _sybmolType = newType;
                    return 0.5f;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unlike SwitchSymbol, these durations come from the clip lengths Init found; they are 0
        /// for a clip the skeleton never had, unless an earlier Init stored a value.
        /// </summary>
        public float GetShowComboTime()
        {
            switch (_sybmolType)
            {
                case BarSybmolType.Normal:
                    return _winAnimsDuration;
                case BarSybmolType.StickyWild:
                    return _switchToWildDuration;
                case BarSybmolType.StickySpecialRetrigger:
                    return _switchToRetriggeredDuration;
                default:
                    return _winAnimsDuration;
            }
        }

        /// <summary>
        /// Font size is reset to 8 on every call, and the text is kept for SwitchToBlur.
        /// </summary>
        public void SetText(string txt)
        {
            if (_text == null)
            {
                return;
            }

            _text.fontSize = 8;
            _text.text = txt;
            _previusText = txt;
        }

        /// <summary>
        /// Raises the icon one order above its default, sets Animator state 2 and plays WinLoop
        /// once. It returns _winAnimsDuration so the caller can wait for it. _wasWin is not set.
        /// </summary>
        public float Reveal()
        {
            if (_spineAnimation.skeletonDataAsset != null)
            {
                _spineRenderer.sortingOrder = _defaultSpineSortingOrder + 1;
            }
            else
            {
                _spriteRenderer.sortingOrder = _defaultSpriteSortingOrder + 1;
            }

            StartCoroutine(WaitUnityAnims(2));

            StartCoroutine(WaitStateAndPlayAnim("WinLoop", false));
            return _winAnimsDuration;
        }

        /// <summary>
        /// Plays only on Normal symbols whose skeleton had a "Bounce" clip when Init scanned it.
        /// </summary>
        public void Bounce()
        {
            if (!_hasBounceAnim)
            {
                return;
            }

            if(_sybmolType!=BarSybmolType.Normal)
            {
                return;
            }

            StartCoroutine(WaitStateAndPlayAnim("Bounce", false));
        }

        /// <summary>
        /// Serialized per-renderer settings. The Start* fields are hidden working values that Init
        /// derives from the matching serialized orders (minus the row when auto-sorting), and they
        /// are what the layer methods apply. Because this is a struct, writes through the array
        /// index change the element in place, while Find returns a copy.
        /// </summary>
        [Serializable]
        public struct SpiteSettings
        {
            public Renderer Renderer;
            public string DefaultLayerName;
            public int DefaultSortingOrder;
            [HideInInspector]
            public int StartSortingOrder;
            public string WinLayerName;
            public int WinSortingOrder;
            [HideInInspector]
            public int StartWinSortingOrder;
            public string AnticipationLayerName;
            public int AnticipationSortingOrder;
            [HideInInspector]
            public int StartAnticipationSortingOrder;
            public string NoLineLayerName;
            public int NoLineSortingOrder;
            [HideInInspector]
            public int StartNoLineSortingOrder;
        }
    }

}
