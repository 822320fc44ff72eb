/*
 * Turns the supplier entries attached to a ProductInfo into display text and country codes.
 * ParseRawMeterialFields joins each supplier's known fields into lines of text; GetCountryModel
 * reads the first supplier's role and country as a two-letter code; SortCountries takes a list of
 * those models and interleaves the fabricant and general codes into one comma-separated string.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace RalviDor.Core 
{
	public class RawMaterial
	{
		[JsonProperty ("Name")]
		public string sName { get; set; }

		[JsonProperty ("Address")]
		public string sAddress { get; set; }

		[JsonProperty ("City")]
		public string sCity { get; set; }

		[JsonProperty ("State")]
		public string sState { get; set; }

		[JsonProperty ("Country")]
		public string sCountry { get; set; }

		[JsonProperty ("Post Code")]
		public string sPostCode { get; set; }

		[JsonProperty ("Time Zone")]
		public string sTimeZone { get; set; }

		[JsonProperty ("Contact")]
		public string sContact { get; set; }

		[JsonProperty ("Phone")]
		public string sPhone { get; set; }

		[JsonProperty ("Email")]
		public string sEmail { get; set; }

		[JsonProperty ("Role")]
		public string sRole { get; set; }

		[JsonIgnore]
		public SupplierRole Role { get { return sRole == "general" ? SupplierRole.General : SupplierRole.Fabricant; } }
		
		/// <summary>
		/// Fields that are null or hold the literal text undefined are skipped; the name goes on
		/// its own line, the address parts are joined with commas up to the post code, and contact,
		/// phone and email each get their own line.
		/// </summary>
		public static string ParseRawMeterialFields(ProductInfo productInfo)
		{	
			StringBuilder sb = new StringBuilder ();

			foreach (RawMaterial r in productInfo.SupplierInfo)
			{
				if (r.sName != null && r.sName != "undefined") {
					sb.Append (r.sName + "\n");
				}

				if (r.sAddress != null && r.sAddress != "undefined") {
					sb.Append (r.sAddress + ", ");
				}

				if (r.sCity != null && r.sCity != "undefined") {
					sb.Append (r.sCity + ", ");
				}

				if (r.sState != null && r.sState != "undefined") {
					sb.Append (r.sState + ", ");
				}

				if (r.sCountry != null && r.sCountry != "undefined") {
					sb.Append (r.sCountry + ", ");
				}

				if (r.sPostCode != null && r.sPostCode != "undefined") {
					sb.Append (r.sPostCode + "\n");
				} else {
					// The newline is written even without a post code, so the address line always
					// ends before the contact fields start.
					sb.Append ("\n");
				}

				if (r.sContact != null && r.sContact != "undefined") {
					sb.Append (r.sContact + "\n");
				}

				if (r.sPhone != null && r.sPhone != "undefined") {
					sb.Append (r.sPhone + "\n");
				}

				if (r.sEmail != null && r.sEmail != "undefined") {
					sb.Append (r.sEmail + "\n");
				}
			}

			string raw = sb.ToString ();
			// Drops one trailing newline; for example a supplier with only the name Acme yields
			// Acme followed by two newlines, which is trimmed to Acme and one newline, while blank
			// output is returned unchanged.
			if (!string.IsNullOrWhiteSpace(raw) && raw.Substring (raw.Length - 1, 1).Equals ("\n")) {
				raw = raw.Substring (0, raw.Length - 1);
			}

			return raw;
		}
		/// <summary>
		/// Reads only the first supplier, so the list must hold at least one entry; when that
		/// supplier's country is blank the model keeps the enum's default role and a null
		/// countryIso.
		/// </summary>
		public static RawCountryModel GetCountryModel(ProductInfo productInfo) {
			RawCountryModel model = new RawCountryModel ();

			if (!string.IsNullOrWhiteSpace(productInfo.SupplierInfo [0].sCountry)) {
				model.role = productInfo.SupplierInfo [0].Role;
				model.countryIso = CountryIsoHelper.Alpha2ByName (productInfo.SupplierInfo [0].sCountry);
			}

			return model;
		}

		/// <summary>
		/// Pairs the two distinct lists by index, fabricant first, and stops at the shorter list;
		/// for example fabricant DE, FR and general IT give DE,IT. The Substring cuts the trailing
		/// comma, and if either list is empty the result is an empty string.
		/// </summary>
		public static string SortCountries(List<RawCountryModel> countries) 
		{
			StringBuilder sb = new StringBuilder ();

			List<string> allGeneralCountries = 
				countries.Where (c => c.role == SupplierRole.General).Select (c => c.countryIso).Distinct().ToList();

			List<string> allFabricantCountries =
				countries.Where (c => c.role == SupplierRole.Fabricant).Select (c => c.countryIso).Distinct().ToList();

			if (allGeneralCountries.Count != 0 && allFabricantCountries.Count != 0) 
			{
				for (int idx = 0; idx < allFabricantCountries.Count; idx++) 
				{
					if (idx < allGeneralCountries.Count) {
						sb.Append (allFabricantCountries [idx] + ",");
						sb.Append (allGeneralCountries [idx] + ",");
					} 
				}
				return sb.ToString ().Substring (0, sb.ToString ().Length - 1);
			} else
				return string.Empty;
		}
	}

	/// <summary>
	/// Pairs a supplier role with a country code, and countryIso stays null when GetCountryModel
	/// found no country.
	/// </summary>
	public class RawCountryModel {
		public SupplierRole role;
		public string countryIso;
	}
}
