/*
 * Base reply that carries which optional modules are enabled, plus warranty settings. The module
 * flags test the modules array for exact lowercase names. The warranty limits fall back to 36 when
 * the server omits them.
 */
using Newtonsoft.Json;
using System.Linq;
using System;

namespace RalviDor.Core
{
    public class ModulesResponse : BaseResponse
    {
        [JsonProperty("modules")]
        public string[] Modules { get; set; }

        [JsonProperty("facebook_url")]
        public string FacebookUrl { get; set; }

        [JsonProperty("warranty_process_id")]
        public int WarrantyProcess { get; set; }

        public const int DefaultMaxWarranty = 36;

        [JsonProperty("warranty")]
        public int? MaxWarranty { get; set; }

        public const int DefaultMaxExtendedWarranty = 36;

        [JsonProperty("ext_warranty")]
        public int? MaxExtendedWarranty { get; set; }

        [JsonIgnore]
        public Boolean ChatModuleEnabled
        {
            get
            {
                // A missing modules array means no module is enabled. Matching is exact and
                // case-sensitive, so "Chat" would not count.
                if (Modules == null) return false;

                return Modules.Contains("chat");
            }
        }

        [JsonIgnore]
        public Boolean RatingModuleEnabled
        {
            get
            {
                if (Modules == null) return false;

                return Modules.Contains("rating");
            }
        }

		[JsonIgnore]
		public Boolean FacebookModuleEnabled
		{
			get
			{
				// Needs both the "facebook" module and a non-blank URL, so an enabled module
				// without a link reports false.
				return Modules != null &&
					Modules.Contains("facebook") &&
					!String.IsNullOrWhiteSpace(FacebookUrl);
			}
		}

        [JsonIgnore]
        public WarrantyProcess WarrantyProcessType {
            get {
                // Plain cast of the raw id; any integer passes through unchanged, including one
                // without a named enum member.
                return (WarrantyProcess)WarrantyProcess;
            }
        }

        [JsonIgnore]
        public Int32 MaxWarrantyValue {
            get {
                // Only a missing value falls back to the default: null gives 36, while an explicit
                // 0 stays 0.
                return MaxWarranty ?? DefaultMaxWarranty;
            }
        }

        [JsonIgnore]
        public Int32 MaxExtendedWarrantyValue {
            get {
                return MaxExtendedWarranty ?? DefaultMaxExtendedWarranty;
            }
        }
    }
}
