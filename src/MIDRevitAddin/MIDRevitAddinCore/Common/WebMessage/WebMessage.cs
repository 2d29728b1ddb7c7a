/*
 * JSON contracts for messages exchanged with the web pages: a generic envelope, and the payload of
 * a document-view-activated notification.
 */
using Autodesk.Revit.UI;

using Newtonsoft.Json;


namespace MIDRevitAddinCore.Common.WebMessage
{
    #region Document View Activated
    class DocumentViewActivatedEvent
    {
        [JsonProperty("isCloudModel")]
        public bool IsCloudModel { get; set; }

        [JsonProperty("documentPath")]
        public string DocumentPath { get; set; }

        [JsonProperty("isFamilyDocument")]
        public bool IsFamilyDocument { get; set; }
    }

    #endregion

    public class WebMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("command")]
        public string Command { get; set; }

        [JsonProperty("receiver")]
        public string Receiver { get; set; }

        /// <summary>
        /// Payload is declared as object, so Newtonsoft deserializes it into a JToken tree, which
        /// handlers must convert to a specific payload type.
        /// </summary>
        [JsonProperty("payload")]
        public object Payload { get; set; }
    }
}
