/*
 * Shows one screen's objects and hides the others. SwitchToScreen maps a ScreensManager.Screen
 * value to a routine that turns off the other two inspector-assigned lists and turns on the chosen
 * one. The mini-game routine differs: it turns on only the entry named after the current
 * MiniGameSharedData.MiniGameType, plus every entry whose name matches no SpinResult.MiniGameType
 * member.
 */
using UnityEngine;

using System.Collections.Generic;

public class ScreenObjectsSwitcher : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> _slotsObjects;
    [SerializeField]
    private List<GameObject> _lobbyObjects;
    [SerializeField]
    private List<GameObject> _miniGameObjects;

    public void SwitchToScreen(ScreensManager.Screen screen)
    {
        // Any Screen value other than the three listed leaves every object as it was.
        switch (screen)
        {
            case ScreensManager.Screen.Lobby:
                SwitchToLobby();
                break;
            case ScreensManager.Screen.Slots:
                SwitchToSlots();
                break;
            case ScreensManager.Screen.MiniGame:
                SwitchToMinigame();
                break;
        }
    }

    private void SwitchToLobby()
    {
        DeactivateObjects(_miniGameObjects);
        DeactivateObjects(_slotsObjects);

        ActivateObjects(_lobbyObjects);
    }

    private void SwitchToSlots()
    {
        DeactivateObjects(_miniGameObjects);
        DeactivateObjects(_lobbyObjects);

        ActivateObjects(_slotsObjects);
    }

    private void SwitchToMinigame()
    {
        DeactivateObjects(_lobbyObjects);
        DeactivateObjects(_slotsObjects);

        // Find returns null when no entry has that exact, case-sensitive name, and SetActive then
        // throws NullReferenceException. Entries in _miniGameObjects are not turned off here, so
        // one left on from an earlier mini-game stays on until a switch to Lobby or Slots.
        _miniGameObjects.Find(mgo => mgo.name.Equals(Assets.Scripts.Components.MiniGames.MiniGameSharedData.MiniGameType.ToString())).SetActive(true);
            

        // Entries named after none of the five types come on for every mini-game. For example,
        // take entries Match3, ChooseOne and Frame with current type Match3. Find turns on Match3,
        // this loop turns on Frame, and ChooseOne keeps whatever state it had.
        for (int i = 0; i < _miniGameObjects.Count; i++)
        {
            if (!_miniGameObjects[i].name.Equals(Assets.Scripts.Network.Protocol.SpinResult.MiniGameType.ChooseOne.ToString()))
            {
                if (!_miniGameObjects[i].name.Equals(Assets.Scripts.Network.Protocol.SpinResult.MiniGameType.CollectBonus.ToString()))
                {
                    if (!_miniGameObjects[i].name.Equals(Assets.Scripts.Network.Protocol.SpinResult.MiniGameType.Match3.ToString()))
                    {
                        if (!_miniGameObjects[i].name.Equals(Assets.Scripts.Network.Protocol.SpinResult.MiniGameType.TwoMultiplier.ToString()))
                        {
                            if (!_miniGameObjects[i].name.Equals(Assets.Scripts.Network.Protocol.SpinResult.MiniGameType.UntilItStop.ToString()))
                            {
                                _miniGameObjects[i].SetActive(true);
                            }
                        }
                    }
                }
            }
        }
    }

    private void ActivateObjects(IList<GameObject> objects)
    {
        for (int i = 0; i < objects.Count; i++)
        {
            objects[i].SetActive(true);
        }
    }

    private void DeactivateObjects(IList<GameObject> objects)
    {
        for (int i = 0; i < objects.Count; i++)
        {
            objects[i].SetActive(false);
        }
    }
}
