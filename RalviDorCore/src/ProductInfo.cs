/*
 * Describes one product info entry from the server. It mixes generic fields with type-specific
 * ones such as nutrition data, expert and certificate ids, supplier materials, map points and
 * contact details. Three computed properties turn the free-text type, class and name strings into
 * enum codes that AuthenticateResponse filters on. Type and class are resolved through lookup
 * tables that are built anew on each read. The name is matched against a fixed chain of
 * case-insensitive comparisons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace RalviDor.Core
{
    public class ProductInfo
    {
        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("type")]
        public String Type { get; set; }

        [JsonProperty("content")]
        public String Content { get; set; }

        [JsonProperty("class")]
        public String Class { get; set; }

        [JsonProperty("nutrition_info")]
        public NutritionInfoModel NutritionInfo { get; set; }

        [JsonProperty("expert_id")]
        public long? ExpertId { get; set; }

        [JsonProperty("certificate_id")]
        public long? CertificateId { get; set; }

        [JsonProperty("logo")]
        public String Logo { get; set; }

        [JsonProperty("hide_content")]
        public Boolean HideContent { get; set; }

        [JsonProperty("bg_color")]
        public String BgColor { get; set; }

        [JsonProperty("font_color")]
        public String FontColor { get; set; }

        [JsonProperty("has_orig")]
        public Boolean HasOrigImage { get; set; }

        [JsonProperty("events")]
        public List<RewardEventModel> RewardEvents { get; set; }

        [JsonProperty("lid")]
        public int? LabelId { get; set; }

        [JsonProperty("pid")]
        public int? ParticipantId { get; set; }

        [JsonProperty("supplier_info")]
        public List<RawMaterial> SupplierInfo { get; set; }

        [JsonProperty("map")]
        public IList<RawMap> Map { get; set; }

        /// <summary>
        /// These capitalized keys map to the gdti_ properties and are separate from the lowercase
        /// "name" field above.
        /// </summary>
        [JsonProperty("Name")]
        public String gdti_Name { get; set; }

        [JsonProperty("Email")]
        public String gdti_Email { get; set; }

        [JsonProperty("Phone")]
        public String gdti_Phone { get; set; }

        [JsonProperty("Title")]
        public String gdti_Title { get; set; }

        [JsonProperty("Company")]
        public String gdti_Company { get; set; }

        [JsonProperty("Photo")]
        public String gdti_Photo { get; set; }

        [JsonProperty("Description")]
        public String gdti_Description { get; set; }

        /// <summary>
        /// Raw integer from the "timeout" field; its unit is not defined here.
        /// </summary>
        [JsonProperty("timeout")]
        public Int32 Timeout { get; set; }

        [JsonProperty("gifts")]
        public IList<string> Gifts { get; set; }

        /// <summary>
        /// False when the event list is null or empty.
        /// </summary>
        [JsonIgnore]
        public Boolean HasRewardEvents
        {
            get
            {
                return RewardEvents != null && RewardEvents.Any();
            }
        }

        [JsonIgnore]
        public ProductInfoType TypeCode
        {
            get
            {
                // Searches the table for the entry whose text equals Type exactly, with case and
                // spacing significant, so "carousel image" does not match "Carousel Image".
                var pair = ProductInfoTypeCodes.FirstOrDefault(i => String.Equals(i.Value, Type));
                if (!pair.Equals(null))
                    return pair.Key;
                return ProductInfoType.Unknown;
            }
        }

        [JsonIgnore]
        public ProductInfoClass ClassCode
        {
            get
            {
                // A null or empty class means Common. Other values are trimmed and lowercased
                // before the lookup, so " Product_Insight " resolves to ProductInsight.
                if (String.IsNullOrEmpty(Class))
                    return ProductInfoClass.Common;

                var pair = ProductInfoClassCodes.FirstOrDefault(c => String.Equals(c.Value, Class.Trim().ToLower()));
                if (!pair.Equals(null))
                    return pair.Key;
                return ProductInfoClass.Common;
            }
        }

        /// <summary>
        /// Maps each type code to the exact text the server uses; a new dictionary is created on
        /// every access.
        /// </summary>
        private static Dictionary<ProductInfoType, String> ProductInfoTypeCodes
        {
            get
            {
                return new Dictionary<ProductInfoType, String> {
                    { ProductInfoType.Text,             "Text" },
                    { ProductInfoType.Link,             "Link" },
                    { ProductInfoType.Date,             "Date" },
                    { ProductInfoType.Image,            "Image" },
                    { ProductInfoType.Video,            "Video" },
                    { ProductInfoType.CarouselImage,    "Carousel Image" },
                    { ProductInfoType.StandaloneImage,  "Standalone Image" },
                    { ProductInfoType.NutritionInfo,    "Nutrition Information" },
                    { ProductInfoType.Expert,           "Expert" },
                    { ProductInfoType.Certificate,      "Certificate" },
                    { ProductInfoType.ChainOfCustody,   "Chain of Custody" },
                    { ProductInfoType.Color,            "Color" },
                    { ProductInfoType.LongText,         "Long Text" },
                    { ProductInfoType.ShowBarcode,      "Show Barcode" },
                    { ProductInfoType.Tag,              "Tag" },
                    { ProductInfoType.Email,            "Email" },
                    { ProductInfoType.LinksAndImages,   "Links and Images" },
                    { ProductInfoType.TransparentPhoto, "Transparent Photo" }
                };
            }
        }

        /// <summary>
        /// Class texts are lowercase with underscores, which matches the normalized form that
        /// ClassCode compares against. Common maps to the empty string, so a whitespace-only class
        /// trims to empty and also lands on Common.
        /// </summary>
        private static Dictionary<ProductInfoClass, String> ProductInfoClassCodes
        {
            get
            {
                return new Dictionary<ProductInfoClass,string> {
                    { ProductInfoClass.Common,			String.Empty },
                    { ProductInfoClass.ProductInsight,	"product_insight" },
                    { ProductInfoClass.RecallInfo,		"recall_info" },
                    { ProductInfoClass.RecallStatus,	"recall_status" },
                    { ProductInfoClass.Expert,			"expert" },
                    { ProductInfoClass.RecallExpert,	"recall_expert" },
                    { ProductInfoClass.ScanDatabar,		"scan_databar" },
                    { ProductInfoClass.ChainOfCustody,	"chain_of_custody" },
                    { ProductInfoClass.RawMaterialInfo,	"raw_material" },
                    { ProductInfoClass.ProductDetails,	"product_details" },
                };
            }
        }

		/// <summary>
		/// Compares Name against fixed labels, ignoring case, and returns the first match. Any
		/// other name, or a null name, gives Common; for example, "product name" yields
		/// ProductName.
		/// </summary>
		[JsonIgnore]
		public ProductInfoName NameCode
		{
			get
			{
				if (String.Equals(Name, "SKU", StringComparison.OrdinalIgnoreCase))
					return ProductInfoName.SKU;

				if (String.Equals(Name, "Product Name", StringComparison.OrdinalIgnoreCase))
					return ProductInfoName.ProductName;

				if (String.Equals(Name, "Product Image", StringComparison.OrdinalIgnoreCase))
					return ProductInfoName.ProductImage;

				if (String.Equals(Name, "Brand", StringComparison.OrdinalIgnoreCase))
					return ProductInfoName.Brand;

				if (String.Equals(Name, "Product Description", StringComparison.OrdinalIgnoreCase))
					return ProductInfoName.ProductDescription;

                if (String.Equals(Name, "RGB", StringComparison.OrdinalIgnoreCase))
                    return ProductInfoName.RGB;

                if (String.Equals(Name, "Current Location", StringComparison.OrdinalIgnoreCase))
                    return ProductInfoName.Location;

                if (String.Equals(Name, "EE Erlaucht", StringComparison.OrdinalIgnoreCase))
                    return ProductInfoName.EeErlaucht;

                if (String.Equals(Name, "Serial Number", StringComparison.OrdinalIgnoreCase))
                    return ProductInfoName.SerialNumber;

                if (String.Equals(Name, "True False Status", StringComparison.OrdinalIgnoreCase))
                    return ProductInfoName.TrueFalseStatus;

                return ProductInfoName.Common;
			}
		}
    }
}
