/*
 * Maps a JSON object with the fields id, email, first_name and last_name onto properties through
 * Newtonsoft.Json's JsonProperty names.
 */
namespace TaltaTra.Common.Container
{
    using Newtonsoft.Json;

    public class FacebookAccount
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "first_name")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "last_name")]
        public string LastName { get; set; }
    }
}
