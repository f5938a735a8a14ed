/*
 * Recolours and moves TextMeshPro labels on a button to match its pointer state. Awake records
 * each label's starting colour and position as a None entry and hooks pointer down, up, enter and
 * exit into the EventTrigger. Those handlers, together with the per-frame interactable check in
 * Update, set the current state. applyTextMeshProStyle then copies the matching entry onto every
 * label that has one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

[DisallowMultipleComponent]
[RequireComponent(typeof(EventTrigger))]
[RequireComponent(typeof(Button))]
[AddComponentMenu("Branetix/UI/TextStateSwap")]
public class TextStateSwap : MonoBehaviour
{
	private Button _btn;

	/// <summary>
	/// One label and its per-state looks, filled in the inspector; saveDefault appends a None entry
	/// at runtime.
	/// </summary>
	[System.Serializable]
	private class TextState
	{
		public TextMeshProUGUI Text;
		public List<TextStateData> States;
	}

	[System.Serializable]
	private class TextStateData
	{
		public ButtonState State;
		public Color Color;
		public Vector2 Position;
	}

	private enum ButtonState
	{
		None,
		Highlighted,
		Pressed,
		Disabled
	}

	[SerializeField]
	private TextState[] _texts;

	/// <summary>
	/// Starts true in Awake, so a button that is already non-interactable switches to Disabled on
	/// the first Update.
	/// </summary>
	private bool _wasInteractable;
	private bool _stylesApplyed;
	private ButtonState _currentButtonState;

	void Awake()
	{
		_btn = GetComponent<Button>();
		saveDefault();
		setupEventTriggers();

		_wasInteractable = true;
	}

	private void setupEventTriggers()
	{
		EventTrigger eventTrigger = GetComponent<EventTrigger>();

		// An entry the inspector already has for an event type is reused, so the listener joins it
		// instead of a second entry being created.
		EventTrigger.Entry entry = eventTrigger.triggers.Find(
			t => t.eventID == EventTriggerType.PointerDown
		);

		if (entry == null) {
			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerDown;
			eventTrigger.triggers.Add(entry);
		}

		entry.callback.AddListener(OnMouseDown);

		entry = eventTrigger.triggers.Find(
			t => t.eventID == EventTriggerType.PointerUp
		);

		if (entry == null) {
			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerUp;
			eventTrigger.triggers.Add(entry);
		}

		entry.callback.AddListener(OnMouseUp);

		entry = eventTrigger.triggers.Find(
			t => t.eventID == EventTriggerType.PointerEnter
		);

		if (entry == null) {
			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerEnter;
			eventTrigger.triggers.Add(entry);
		}

		entry.callback.AddListener(OnMouseEnter);

		entry = eventTrigger.triggers.Find(
			t => t.eventID == EventTriggerType.PointerExit
		);

		if (entry == null) {
			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerExit;
			eventTrigger.triggers.Add(entry);
		}

		entry.callback.AddListener(OnMouseExit);
	}

	private void saveDefault()
	{
		// Null labels get no default entry. The default is appended after any inspector entries
		// and List.Find returns the first match, so a None entry set in the inspector wins over
		// the recorded starting look.
		foreach (var textState in _texts) {
			if (textState.Text == null) {
				continue;
			}

			TextStateData textData = new TextStateData { State = ButtonState.None, Color = textState.Text.color, Position = textState.Text.rectTransform.anchoredPosition };

			textState.States.Add(textData);

		}
	}

	public void OnMouseDown(BaseEventData data)
	{
		// Pointer events are ignored while disabled; only Update leaves the Disabled state, once
		// the button becomes interactable again.
		if (_currentButtonState == ButtonState.Disabled || !_btn.interactable) {
			return;
		}

		_currentButtonState = ButtonState.Pressed;
		applyTextMeshProStyle();
	}
	public void OnMouseUp(BaseEventData data)
	{
		if (_currentButtonState == ButtonState.Disabled || !_btn.interactable) {
			return;
		}

		_currentButtonState = ButtonState.None;
		applyTextMeshProStyle();
	}
	public void OnMouseEnter(BaseEventData data)
	{
		if (_currentButtonState == ButtonState.Disabled || !_btn.interactable) {
			return;
		}

		_currentButtonState = ButtonState.Highlighted;
		applyTextMeshProStyle();
	}
	public void OnMouseExit(BaseEventData data)
	{
		if (_currentButtonState == ButtonState.Disabled || !_btn.interactable) {
			return;
		}

		_currentButtonState = ButtonState.None;
		applyTextMeshProStyle();
	}


	/// <summary>
	/// Polls interactable every frame and reacts only to a change: true to false forces Disabled,
	/// false to true returns to None.
	/// </summary>
	private void Update()
	{
		if (_btn.interactable && !_wasInteractable) {
			_currentButtonState = ButtonState.None;
			applyTextMeshProStyle();
			_wasInteractable = true;
		}

		if (!_btn.interactable && _wasInteractable) {
			_currentButtonState = ButtonState.Disabled;
			applyTextMeshProStyle();
			_wasInteractable = false;
		}
	}

	private void applyTextMeshProStyle()
	{
		// A label with no entry for the current state keeps its present colour and position.
		for (int i = 0; i < _texts.Length; i++) {
			TextStateData state = _texts[i].States.Find(
				s => s.State == _currentButtonState
			);
			
			if (state == null) {
				continue;
			}

			_texts[i].Text.color = state.Color;
			_texts[i].Text.rectTransform.anchoredPosition = state.Position;
		}
	}
}
