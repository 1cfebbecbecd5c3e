/*
 * Defines the JSON shapes exchanged with the API server for play sessions. PostSession is the body
 * sent to save a session, together with its idle periods, and AddSessionResponse wraps the
 * server's answer around the stored Session and its screenshots. Every property maps to a
 * camelCase JSON key through Newtonsoft attributes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using garlaria.engine.api.games;
using garlaria.engine.api.users;

namespace garlaria.engine.api.sessions
{
    /// <summary>
    /// One idle period of a session, sent in the IdleTime list of PostSession.
    /// </summary>
    public class IdleTime
    {
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("duration")]
        public double Duration { get; set; }

        [JsonProperty("isClosed")]
        public bool IsClosed { get; set; }
    }

    public class PostSession
    {
        [JsonProperty("gameId")]
        public string GameId { get; set; }

        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Duration and IdleDuration are plain doubles; this class fixes no unit for them, so the
        /// sender and the server must agree on one.
        /// </summary>
        [JsonProperty("duration")]
        public double Duration { get; set; }

        [JsonProperty("idleDuration")]
        public double IdleDuration { get; set; }

        [JsonProperty("isInvisible")]
        public bool IsInvisible { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("comments")]
        public string Comments { get; set; }

        [JsonProperty("idleTime")]
        public List<IdleTime> IdleTime { get; set; }
    }

    public class Screenshot
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("thumbUrl")]
        public string ThumbUrl { get; set; }
    }

    public class Session
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("game")]
        public Game Game { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }

        [JsonProperty("screenshots")]
        public List<Screenshot> Screenshots { get; set; } = new List<Screenshot>();
    }

    public class AddSessionResponse
    {
        // The HTTP status of the answer
        [JsonIgnore]
        public int Code { get; set; }

        /// <summary>
        /// Status and Data come from the server's body; both stay null when Server.SaveSession
        /// receives a body that is not JSON.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("data")]
        public Session Data { get; set; }
    }
}
