/*
 * Holds the reply to an authenticate call. It adds scan id, channel, product info entries,
 * colours, timestamp and reward events to the module settings it inherits. The JsonIgnore
 * properties are computed on each read from the deserialized lists and the inherited status, so
 * they reflect whatever those lists hold at that moment. Product name, image URL and brand come
 * from the first info entry whose Name maps to the matching code. The image and reward lookups
 * guard against a null or empty list.
 */
using RestSharp;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System;

namespace RalviDor.Core
{
    public class AuthenticateResponse : ModulesResponse
    {
        [JsonProperty("scanid")]
        public long ScanId { get; set; }

        [JsonProperty("channel_id")]
        public Int32 ChannelId { get; set; }

        [JsonProperty("info")]
        public List<ProductInfo> ProductInfoCollection { get; set; }

        [JsonProperty("pi_colors")]
        public ColorSettings ProductInsightColors { get; set; }

        /// <summary>
        /// Kept as the raw string from the "ts" field; no date parsing happens here.
        /// </summary>
        [JsonProperty("ts")]
        public String ScanDate { get; set; }

        [JsonProperty("events")]
        public List<RewardEventModel> RewardEvents { get; set; }

        /// <summary>
        /// Excluded from JSON, so it stays false after deserialization until code sets it.
        /// </summary>
        [JsonIgnore]
        public Boolean IsAnswered { get; set; }
        	
		[JsonIgnore]
		public String ProductName
		{
			get
			{
				// Checked first so that a null or empty list yields an empty string instead of a
				// null dereference.
				if (ProductInfoEmpty)
					return String.Empty;

                // Only the first entry whose Name maps to ProductName is used, and its Content is
                // returned as is, even when that Content is null.
                var info = ProductInfoCollection.FirstOrDefault(p => p.NameCode == ProductInfoName.ProductName);

                if (info != null)
                    return info.Content;

                return String.Empty;
			}
		}

		[JsonIgnore]
		public String ProductImageURL
		{
			get
			{
				if (ProductInfoEmpty)
					return String.Empty;

                var info = ProductInfoCollection.FirstOrDefault(p => p.NameCode == ProductInfoName.ProductImage);

				if (info != null)
                    return info.Content;

				return String.Empty;
			}
		}

        [JsonIgnore]
        public String BrandName
        {
            get
            {
                if (ProductInfoEmpty)
                    return String.Empty;

                var info = ProductInfoCollection.FirstOrDefault(p => p.NameCode == ProductInfoName.Brand);

                if (info != null)
                    return info.Content;

                return String.Empty;
            }
        }

        /// <summary>
        /// True for seven status values: Databar, Online, ScanDatabar and Sold, together with their
        /// product insight variants. Any other status gives false.
        /// </summary>
        [JsonIgnore]
        public Boolean PartnersBrand {
            get {
                return
                    AitStatus == AitResponseStatus.Databar ||
                    AitStatus == AitResponseStatus.Online ||
                    AitStatus == AitResponseStatus.DatabarAndProductInsight ||
                    AitStatus == AitResponseStatus.ScanDatabar ||
                    AitStatus == AitResponseStatus.ScanDatabarAndProductInsight ||
                    AitStatus == AitResponseStatus.Sold ||
                    AitStatus == AitResponseStatus.SoldAndProductInsight;
            }
        }

        [JsonIgnore]
        public Boolean HasRewardEvents
        {
            get
            {
                return RewardEvents != null && RewardEvents.Any();
            }
        }

        [JsonIgnore]
        public Boolean ProductInfoEmpty
        {
            get
            {
                return ProductInfoCollection == null || !ProductInfoCollection.Any();
            }
        }

        [JsonIgnore]
        public Boolean HasImages
        {
            get
            {
                // A null list gives false. An entry counts only when its class is Common or
                // ProductInsight and its type is CarouselImage or Image, so a Video entry of class
                // Common does not count.
                if (ProductInfoCollection != null)
                {
                    return ProductInfoCollection.Any(i =>
                        (i.ClassCode == ProductInfoClass.Common || i.ClassCode == ProductInfoClass.ProductInsight) &&
                        (i.TypeCode == ProductInfoType.CarouselImage || i.TypeCode == ProductInfoType.Image));
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns the first reward event whose ActionType matches, or null when there are no
        /// events or none of them matches.
        /// </summary>
        public RewardEventModel RewardEventForAction(UserActionType actionType)
        {
            if (HasRewardEvents)
            {
                return RewardEvents.FirstOrDefault(e => e.ActionType == actionType);
            }

            return null;
        }
    }

    /// <summary>
    /// Colour pair from the "pi_colors" field, kept as the raw strings the server sends.
    /// </summary>
    public class ColorSettings
    {
        [JsonProperty("bg_color")]
        public string BgColor { get; set; }

        [JsonProperty("fg_color")]
        public string FgColor { get; set; }
    }
}
