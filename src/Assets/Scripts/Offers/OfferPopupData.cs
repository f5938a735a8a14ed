/*
 * Asset that stores one prefab reference, editable in the Unity editor.
 */
using UnityEngine;

namespace Assets.Scripts.Offers
{
    public class OfferPopupData : ScriptableObject
    {
        public GameObject Prefab;
    }
}
