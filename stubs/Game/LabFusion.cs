// Stand-in for the LabFusion multiplayer mod: whether you host, the players on the server with their
// network rigs and avatars, and the pop-ups. The example host fills the players and draws the pop-ups.
using System.Collections.Generic;
using Il2CppSLZ.Marrow;

namespace LabFusion.Network
{
    public static class NetworkInfo
    {
        public static bool IsHost { get; set; }
    }
}

namespace LabFusion.Player
{
    public class MetadataVariable(string value)
    {
        public string GetValue() => value;
    }

    public class PlayerMetadata(string username)
    {
        public MetadataVariable Username { get; } = new(username);
    }

    public class PlayerID(byte smallId, string username, bool isMe)
    {
        public byte SmallID => smallId;
        public bool IsMe => isMe;
        public PlayerMetadata Metadata { get; } = new(username);
    }

    public static class PlayerIDManager
    {
        public static List<PlayerID> PlayerIDs { get; } = new();
    }
}

namespace LabFusion.Entities
{
    public class AvatarSetter
    {
        public string AvatarBarcode { get; set; }
    }

    public class RigRefs
    {
        public RigManager RigManager { get; set; }
    }

    public class NetworkPlayer
    {
        public AvatarSetter AvatarSetter { get; } = new();
        public RigRefs RigRefs { get; } = new();
    }

    public static class NetworkPlayerManager
    {
        public static Dictionary<byte, NetworkPlayer> Players { get; } = new();

        public static bool TryGetPlayer(byte smallId, out NetworkPlayer player) => Players.TryGetValue(smallId, out player);
    }
}

namespace LabFusion.UI.Popups
{
    public enum NotificationType
    {
        INFORMATION,
        WARNING,
        ERROR,
        SUCCESS,
    }

    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public NotificationType Type { get; set; }
        public bool SaveToMenu { get; set; }
        public bool ShowPopup { get; set; }
    }

    public static class Notifier
    {
        /// <summary>Every notification sent, in order, for the host to draw.</summary>
        public static List<Notification> Sent { get; } = new();

        public static void Send(Notification notification) => Sent.Add(notification);
    }
}
