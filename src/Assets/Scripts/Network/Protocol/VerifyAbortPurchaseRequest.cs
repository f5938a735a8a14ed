/*
 * Adds an abortReason string to whatever BasePurchaseRequest declares, and marks the class
 * Serializable.
 */
using System;

namespace Assets.Scripts.Network.Protocol
{
    [Serializable]
    public class VerifyAbortPurchaseRequest: BasePurchaseRequest
    {
        public string abortReason;
    }
}
