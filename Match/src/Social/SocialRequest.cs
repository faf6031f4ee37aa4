/*
 * Models a serialized inbox request whose kind is stored as a string Id. SocialRequestType enum
 * values carry a SocialRequestAttribute with that Id and a message. Reading RequestType scans
 * every enum value and returns the one whose attribute Id equals Type. The extension methods read
 * the attribute through reflection to build the localized message text and resource values.
 * GetCoinsAmount gives fixed coin amounts per type, with one type taking its amount from config.
 */
namespace Match.Social
{
    using System;
    using Lime;
    using Match;
    using Yuzu;

    public class SocialRequest
    {
        [YuzuMember]
        public string Id;

        [YuzuMember]
        public string FriendId;

        [YuzuMember]
        public string Message;

        [YuzuMember]
        public string Type;

        [YuzuMember]
        public DateTime CreationDateTime;

        [YuzuMember]
        public DateTime? ExpirationDateTime;

        /// <summary>
        /// Recomputed on each read, with no caching, so a change to Type takes effect at once. It
        /// is null when Type matches no attribute Id.
        /// </summary>
        public SocialRequestType? RequestType {
            get {
                return GetRequestType();
            }
        }

        public static bool ValidateRequestType(string requestTypeId)
        {
            return (RequestTypeStringToEnum(requestTypeId) != null);
        }

        private static SocialRequestType? RequestTypeStringToEnum(string requestTypeId)
        {
            SocialRequestType? result = null;
            SocialRequestType testType;
            // If several enum values share an Id, the last one in enum order wins. Values without
            // an attribute have a null Id and match only a null Type.
            foreach (var type in (SocialRequestType[])Enum.GetValues(typeof(SocialRequestType))) {
                testType = type;
                if (testType.GetId() == requestTypeId) {
                    result = type;
                }
            }
            return result;
        }

        private SocialRequestType? GetRequestType()
        {
            return RequestTypeStringToEnum(Type);
        }
    }

    public static class SocialRequestTypeExtensions
    {
        public static SocialRequestAttribute GetAttribute(this SocialRequestType value)
        {
            // Looks up the enum member's field by its name and returns the first
            // SocialRequestAttribute on it, or null if it has none.
            var attributes = value.GetType().GetField(value.ToString()).
                GetCustomAttributes(typeof(SocialRequestAttribute), false) as SocialRequestAttribute[];
            if (attributes.Length == 0)
                return null;
            return attributes[0];
        }

        public static string GetId(this SocialRequestType value)
        {
            SocialRequestAttribute attr = value.GetAttribute();

            if (attr != null)
                return attr.Id;
            return null;
        }

        /// <summary>
        /// Values with no attribute yield 0, so GetMessage treats them as carrying no amount.
        /// </summary>
        public static int GetAdjustedResourceValue(this SocialRequestType value)
        {
            SocialRequestAttribute attr = value.GetAttribute();

            if (attr != null)
                return attr.GetAdjustedResourceValue();
            return 0;
        }

        public static string GetMessage(this SocialRequestType value)
        {
            SocialRequestAttribute attr = value.GetAttribute();

            if (attr != null) {

                // A positive adjusted value is formatted with "N0" and passed to the message as
                // its argument. SendConfigCoins instead passes The.Config.SendCoins. Every other
                // type gets the message with no argument.
                int coinsAmount = value.GetAdjustedResourceValue();

                if (coinsAmount > 0) {
                    return attr.Message.Localize(coinsAmount.Localize("N0")); 
                } else if (value == SocialRequestType.SendConfigCoins) {
                    return attr.Message.Localize(The.Config.SendCoins);
                } else {
                    return attr.Message.Localize();
                }
            }
            return null;
        }

        public static int GetCoinsAmount(this SocialRequestType req)
        {
            switch (req) {
            case SocialRequestType.Send10Coin:
                return 10;
            case SocialRequestType.Send50Coins:
                return 50;
            case SocialRequestType.Send100Coins:
                return 100;
            case SocialRequestType.Send300Coins:
                return 300;
            case SocialRequestType.Send500Coins:
                return 500;
            case SocialRequestType.SendConfigCoins:
                return The.Config.SendCoins;
            default:
                return 0;
            }
        }
    }
}
