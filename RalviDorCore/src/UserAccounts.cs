/*
 * Deserializes two flags from the login reply's accounts object, one for phone and one for
 * Facebook.
 */
using Newtonsoft.Json;

namespace RalviDor.Core
{
    public class UserAccounts
    {
        #region Properties

        [ JsonProperty ("phone")]
        public bool PhoneNumber { get; set; }

        [ JsonProperty ("facebook")]
        public bool Facebook { get; set; }

        #endregion
    }
}
