/*
 * Newtonsoft.Json reads parts of the platform's user record into these classes: only the caller
 * id's internal number is mapped, and the memberless classes keep none of their JSON fields.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.DTO
{
    /// <summary>
    /// Only the internal caller-id number is read.
    /// </summary>
    public class CallerId
    {
        [JsonProperty("internal")]
        public CallerIdNumber Internal { get; set; }
    }

    public class CallerIdNumber
    {
        [JsonProperty("number")]
        public string Number { get; set; }
    }

    public class CallRestriction
    {
    }

    public class UiMetadata
    {
    }

    public class UiHelp
    {
    }

    public class UiFlags
    {
    }

    public class Hotdesk
    {
    }

    public class Ctu
    {
    }

    public class ReadOnly
    {
    }
}
