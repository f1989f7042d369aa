/*
 * Sends the warning popup that reports a blocked clip. Any exception from the send is swallowed,
 * so notifying can't break the caller.
 */
using BoneLib.Notifications;
using System;
using System.Collections.Generic;

namespace MapCopyrightSilencer
{
    public static partial class AudioSilencer
    {
        /// <summary>
        /// Compares names ignoring case, so "Song" and "song" count as one entry.
        /// </summary>
        private static readonly HashSet<string> NotifiedClipNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private static void SendNotification(string clipName, float length, string customMsg = null)
        {
            try
            {
                // A custom message replaces the default wholly. The length rounds half to even, so
                // 92.5 shows as "(92s)".
                string message = customMsg ?? $"Blocked music:\n{clipName} ({Math.Round(length)}s)";
                Notifier.Send(new Notification
                {
                    Title = "Copyright Silencer",
                    Message = message,
                    Type = NotificationType.Warning,
                    PopupLength = 3.5f,
                    ShowTitleOnPopup = true
                });
            }
            catch
            {
                // Ignore errors if BoneLib notifications fail or are not loaded yet
            }
        }
    }
}
