// Stand-in for Firebase Invites (Firebase.Invites). Sending succeeds at once with one new
// invitation id; received invites and errors come only through StandInReceive,
// StandInNotReceived and StandInError.
// The returned tasks are already complete, yet a plain ContinueWith still runs on
// TaskScheduler.Current (the thread pool outside a task), never inline.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Invites
{
    public sealed class Invite
    {
        public string TitleText { get; set; }
        public string MessageText { get; set; }
        public string CallToActionText { get; set; }
        public Uri DeepLinkUrl { get; set; }

        private IDictionary<string, string> _referralParameters = new Dictionary<string, string>();

        /// <summary>
        /// Pre-created, so callers can Add to it.
        /// </summary>
        public IDictionary<string, string> ReferralParameters
        {
            get { return _referralParameters; }
            set { _referralParameters = value; }
        }
    }

    public sealed class SendInviteResult
    {
        public SendInviteResult(IEnumerable<string> invitationIds)
        {
            InvitationIds = invitationIds;
        }

        public IEnumerable<string> InvitationIds { get; private set; }
    }

    public sealed class InviteReceivedEventArgs : EventArgs
    {
        public InviteReceivedEventArgs(string invitationId, Uri deepLink)
        {
            InvitationId = invitationId;
            DeepLink = deepLink;
        }

        public string InvitationId { get; private set; }
        public Uri DeepLink { get; private set; }
    }

    public sealed class InviteErrorReceivedEventArgs : EventArgs
    {
        public InviteErrorReceivedEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; private set; }
    }

    public static class FirebaseInvites
    {
        public static event EventHandler<InviteReceivedEventArgs> InviteReceived;
        public static event EventHandler<EventArgs> InviteNotReceived;
        public static event EventHandler<InviteErrorReceivedEventArgs> ErrorReceived;

        /// <summary>
        /// Prints the invite and returns a completed task with one new invitation id.
        /// </summary>
        public static Task<SendInviteResult> SendInviteAsync(Invite invite)
        {
            var id = Guid.NewGuid().ToString();
            var referral = invite.ReferralParameters == null
                ? ""
                : string.Join(", ", invite.ReferralParameters.Select(p => p.Key + "=" + p.Value));
            UnityEngine.Debug.Log("[FirebaseInvites] SendInvite " + id + ": title \"" + invite.TitleText +
                                  "\", message \"" + invite.MessageText + "\", call to action \"" +
                                  invite.CallToActionText + "\", deep link " + invite.DeepLinkUrl +
                                  ", referral {" + referral + "}");
            return Task.FromResult(new SendInviteResult(new[] { id }));
        }

        public static Task ConvertInvitationAsync(string invitationId)
        {
            UnityEngine.Debug.Log("[FirebaseInvites] ConvertInvitation " + invitationId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Raises InviteReceived at once; a null invitation id is passed as "".
        /// </summary>
        public static void StandInReceive(string invitationId, Uri deepLink)
        {
            UnityEngine.Debug.Log("[FirebaseInvites] Invite received: " + invitationId + " " + deepLink);
            var handler = InviteReceived;
            if (handler != null) handler(null, new InviteReceivedEventArgs(invitationId ?? string.Empty, deepLink));
        }

        /// <summary>
        /// Raises InviteNotReceived at once (start-up without an invite).
        /// </summary>
        public static void StandInNotReceived()
        {
            UnityEngine.Debug.Log("[FirebaseInvites] No invite received");
            var handler = InviteNotReceived;
            if (handler != null) handler(null, EventArgs.Empty);
        }

        /// <summary>
        /// Raises ErrorReceived at once.
        /// </summary>
        public static void StandInError(string message)
        {
            UnityEngine.Debug.Log("[FirebaseInvites] Error: " + message);
            var handler = ErrorReceived;
            if (handler != null) handler(null, new InviteErrorReceivedEventArgs(message));
        }
    }
}
