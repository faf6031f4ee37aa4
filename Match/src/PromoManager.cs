/*
 * Redeems a promo code by sending a signed GET request to the game server and granting the rewards
 * that come back. DownloadPromoCode builds the URL and GetPromoRequestMessage signs the request
 * with a SHA-256 hex digest. CheckPromoCodes parses the JSON reply into ChestBonus rewards,
 * applies and saves them, and then opens a gift dialog.
 */
using Newtonsoft.Json;
using Rave;
using Rave.API.Promo;
using RaveContainer;
using Com.Dalrivel.Bfglib;
using Lime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Task = System.Threading.Tasks.Task;

namespace Match
{
    /// <summary>
    /// Shape of the server reply: a "rewards" array whose entries hold a "type" and an "amount".
    /// </summary>
    public class RewardsJson
    {
        public List<RewardJson> rewards { get; set; }
    }

    public class RewardJson
    {
        public string type { get; set; }
        public int amount { get; set; }

    }

    /// <summary>
    /// Immutable holder: every field is readonly and is set once in the constructor.
    /// </summary>
    public class SimpleGameBoxMessage
    {
        public readonly string MessageId;
        public readonly string Title;
        public readonly string Body;

        public readonly bool HasPayload;
        public readonly MessageActionType messageActionType;
        public readonly bool Fleeting;
        public readonly long EndTime;

        public readonly Newtonsoft.Json.Linq.JToken Payload;

        public SimpleGameBoxMessage(string _MessageId, string _Title, string _Body, bool _HasPayload, MessageActionType _MessageActionType, bool _Fleeting, long _EndTime, Newtonsoft.Json.Linq.JToken payload)
        {
            MessageId = _MessageId;
            Title = _Title;
            Body = _Body;
            HasPayload = _HasPayload;
            messageActionType = _MessageActionType;
            Fleeting = _Fleeting;
            EndTime = _EndTime;
            Payload = payload;
        }
    }

    public static class PromoManager
    {
        /// <summary>
        /// Ticks, seconds and milliseconds from DateTime's year-one origin to the Unix epoch.
        /// </summary>
        const long UnixEpochTicks = 621355968000000000;
        const long UnixEpochSeconds = 62135596800;
        const long UnixEpochMilliseconds = 62135596800000;

        static async Task<string> DownloadPromoCode(string promoCode)
        {

            // The setting must be non-null, because ToString is called on it directly.
            string gameServiceToken = BfgSettings.Get("game_service_token").ToString();
            var currentUserRaveId = Toolbox.GetRaveID();

            var url = Globals.GameServer + "/redemption/v1/gameTokens/" + gameServiceToken + "/promotions/" + promoCode + "/users/" + currentUserRaveId;

            var response = await The.HttpClient.GetStringAsync(GetPromoRequestMessage(url));
            // A null Value is logged and turned into a null return, which CheckPromoCodes treats
            // as no promo.
            if (response.Value == null)
            {
                Logger.Write("Error: Promo failed.");
                return null;
            }

            return response.Value;
        }

        static HttpRequestMessage GetPromoRequestMessage(string url)
        {
            var guid = Guid.NewGuid().ToString();
            var ts = ToUnixTimeMilliseconds(DateTimeOffset.Now).ToString();

            var uri = new Uri(url);
            // The query is taken without its leading "?". For URLs built by DownloadPromoCode it
            // is empty.
            var query = uri.Query.Length > 0 ? uri.Query.Substring(1) : "";
            // UrlEncode encodes each "/" as "%2f". The Replace then turns "/redemption/v1" into
            // "%2Fredemption%2Fv1". Only "%2f" is uppercased; any other escape keeps its lowercase
            // form.
            var path = HttpUtility.UrlEncode(uri.AbsolutePath);
            path = path.Replace("%2f", "%2F"); //UrlEncode emits lowercase escapes, the signature expects uppercase ones.
            var customSalt = "PROMO_SIGNATURE_SALT";

            // The digest covers the request id, the method, the encoded path, the query, the
            // timestamp and the fixed salt, concatenated with no separators. The id and timestamp
            // are also sent in headers, and they must match the values hashed here.
            var signature = Sha256(guid + "GET" + path + query + ts + customSalt);
            
            Logger.Write("URL |" + url + "| uuid |" + guid + "| ts |" + ts + "| signature |" + signature + "|");
            var request = new HttpRequestMessage { Method = HttpMethod.Get, RequestUri = uri };
            request.Headers.Add("X-REQUEST-ID", guid);
            request.Headers.Add("X-REQUEST-TS", ts);
            request.Headers.Add("X-SIGNATURE", signature);
            return request;
        }

        static string Sha256(string randomString)
        {
            var crypt = new SHA256Managed();
            var hash = new StringBuilder();
            byte[] crypto = crypt.ComputeHash(Encoding.UTF8.GetBytes(randomString));
            foreach (var theByte in crypto)
            {
                // "x2" writes each byte as two lowercase hex digits, so the result is always 64
                // characters long.
                hash.Append(theByte.ToString("x2"));
            }
            return hash.ToString();
        }

        static long ToUnixTimeMilliseconds(DateTimeOffset offset)
        {
            // Ticks divided by 10000 gives milliseconds since year one. At the Unix epoch, Ticks
            // equals UnixEpochTicks, so the division gives 62135596800000 and the result is 0.
            return (offset.UtcDateTime.Ticks / TimeSpan.TicksPerMillisecond) - UnixEpochMilliseconds;
        }

        public static async Task CheckPromoCodes(string promoCode)
        {
            var promoJson = await DownloadPromoCode(promoCode);
            Logger.Write(String.Format("[BFG Promo] {0}", promoJson));
            if (promoJson == null)
            {
                return;
            }
            var rewardJson = JsonConvert.DeserializeObject<RewardsJson>(promoJson);

            List<ChestBonus> rewards = new List<ChestBonus>();
            // The reply must contain a rewards array; foreach throws on a null list.
            foreach (RewardJson reward in rewardJson.rewards)
            {
                ChestBonusType rewardType;
                // The type is parsed case-insensitively, and unrecognised types are skipped.
                // Enum.TryParse also accepts numeric strings.
                if (Enum.TryParse(reward.type, true, out rewardType))
                {
                    rewards.Add(new ChestBonus(rewardType, reward.amount));
                }
            }

            // The rewards are applied before Save, so the saved data includes them. An empty list
            // is still saved and still opens the dialog.
            Toolbox.Apply(rewards, Statistics.Kontagent.Location.PromoCode);
            The.ApplicationData.Save();

            new GiftBoxDialog(rewards.Select(s => s.ToGiftBoxReward()).ToList(), false);
        }

        public static void AddPromoCheatMenu(RainbowDash.Menu menu)
        {
            menu.Section("Promo Codes")
                .Item("Download FizzBuzz", () => CheckPromoCodes("fizzbuzz"));
        }
    }
}
