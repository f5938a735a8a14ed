using UnityEngine;
using UnityEngine.EventSystems;

public class ClicksDetector : MonoBehaviour, IPointerClickHandler
{
    private Transform _currentOpened;

    private void Update()
    {
        if (_currentOpened == null)
            return;

        if (Input.touchCount > 0)
        {
            var touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
#if UNITY_EDITOR
                if (EventSystem.current.IsPointerOverGameObject())
                    return;
#else
                if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
                    return;
#endif
                Assets.Scripts.UI.Popup.PopupManager.Instance.OnClickForClose();
                _currentOpened = null;
            }
        }
    }

    public void SetActivePopup(GameObject popup)
    {
        _currentOpened = popup.transform;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_currentOpened == null)
            return;

        string gameObjName;
#if UNITY_EDITOR
        gameObjName = eventData.pointerCurrentRaycast.gameObject.name;
#else
        gameObjName = eventData.pointerPressRaycast.gameObject.name;
#endif

        if (gameObjName.Equals("Setting_off"))
        {
            return;
        }

        bool closing = false;
        Transform[] childs = _currentOpened.GetComponentsInChildren<Transform>();
        foreach (var child in childs)
        {
            if (child.name.Equals(gameObjName))
            {
                closing = true;
                break;
            }
        }
        if (!closing)
        {
            Assets.Scripts.UI.Popup.PopupManager.Instance.OnClickForClose();
            _currentOpened = null;
        }
    }
}
