/*
 * Status-change payload sent on the message bus. Both Newtonsoft.Json and Swan serialize Status
 * under the key "status".
 */
using System;

using Newtonsoft.Json;
using Swan.Formatters;

namespace garlaria.engine.system
{
    public class StatusChangeEventArgs : EventArgs
    {
        [Newtonsoft.Json.JsonProperty("status")]
        [Swan.Formatters.JsonProperty("status")]
        public string Status { get; set; }

        public StatusChangeEventArgs(string status)
        {
            Status = status;
        }
    }
}
