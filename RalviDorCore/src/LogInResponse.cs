/*
 * Deserializes the server's login reply: a session ticket, raw role and participant-type strings,
 * a participant id and account flags. Computed properties map the raw strings to enums through
 * lookup tables, and the Is... flags test membership in those mapped lists. The mapping is rebuilt
 * on every access, including the lookup dictionaries, so nothing is cached between reads.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalviDor.Core
{
    public class LogInResponse:BaseResponse
    {
        #region Properties

        [ JsonProperty ("ralvidor_mobile_ticket")]
        public string Token { get; set; }

        [ JsonProperty ("roles")]
        public List<string> Roles { get; set; }

        [ JsonProperty ("participant_types")]
        public List<string> ParticipantTypes { get; set; }

        [ JsonProperty ("participant_id")]
        public int ParticipantId { get;set; }

        [ JsonProperty ("accounts")]
        public UserAccounts Accounts { get; set; }

        [ JsonIgnore]
        public List<UserRole> UserRoles
        {
            get
            {
                // A missing or empty role list yields just Guest, so callers always get at least
                // one role.
                if (Roles == null || !Roles.Any ())
                    return new List<UserRole> { UserRole.Guest };

                return Roles.Select (r =>
                {
                    // Looks up by value; for an unknown string FirstOrDefault returns a default
                    // pair whose Value is null, which maps to Guest. Example: ["logistic", "foo",
                    // "foo"] becomes [Logistic, Guest] after Distinct.
                    var item = UserRolesDictionary.FirstOrDefault (i => String.Equals (i.Value, r));
                    return item.Value != null ? item.Key : UserRole.Guest;
                }).Distinct ().ToList ();
            }
        }

        [ JsonIgnore]
        public List <ParticipantType> UserParticipantTypes
        {
            get
            {
                // Follows the same rule as UserRoles, with Other as the fallback for a missing
                // list or an unmatched name.
                if (ParticipantTypes==null || !ParticipantTypes.Any()) 
                    return new List<ParticipantType> { ParticipantType.Other };

                return ParticipantTypes.Select (t =>
                {
                    var item = ParticipantTypesDictionary.FirstOrDefault (i => String.Equals (i.Value, t));
                    return item.Value != null ? item.Key : ParticipantType.Other;
                }).Distinct ().ToList ();
            }
        }

        [ JsonIgnore]
        public bool IsMobileLogisticUser
        {
            get { return UserRoles.Contains (UserRole.Logistic); }
        }

        [ JsonIgnore]
        public bool IsRetailerUser
        {
            get { return UserParticipantTypes.Contains(ParticipantType.Retailer);}
        }

        [ JsonIgnore]
        public bool IsOutsourceUser
        {
            get { return UserParticipantTypes.Contains(ParticipantType.Outsource);}
        }

        [ JsonIgnore]
        public bool IsDistributorUser
        {
            get { return UserParticipantTypes.Contains(ParticipantType.Distributor);}
        }

        /// <summary>
        /// A new dictionary is built on every read; its values are compared with String.Equals, so
        /// they must match the server's strings exactly, case included. An empty role string maps
        /// to Guest.
        /// </summary>
        private static Dictionary<UserRole, string> UserRolesDictionary {
            get { 
                return new Dictionary<UserRole, string> { 
                    { UserRole.Guest, "" },
                    { UserRole.Autorized, "autorized" },
                    { UserRole.Logistic, "logistic" },
                };
            }
        }

        /// <summary>
        /// Public, so other code can map participant types to server names; each read returns a
        /// fresh instance, so a caller's edits to it do not persist.
        /// </summary>
        public static Dictionary<ParticipantType, string> ParticipantTypesDictionary {
            get { 
                return new Dictionary<ParticipantType, string> {
                    { ParticipantType.System, "system" },
                    { ParticipantType.Manufacturer, "manufacturer" },
                    { ParticipantType.Outsource, "outsource" },
                    { ParticipantType.Distributor, "distributor" },
                    { ParticipantType.Retailer, "retailer" },
                    { ParticipantType.ProductInsight, "product_insight" },
                    { ParticipantType.Partner, "partner" },
                    { ParticipantType.Expert, "expert" }
                };
            }
        }
        #endregion
    }
}
