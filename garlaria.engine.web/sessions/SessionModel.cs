/*
 * Gives a play session a fixed JSON shape that can be built from stored PlaySessionData or from a
 * live PlaySession. Both sources map to the same property names. Each property carries both Swan
 * and Newtonsoft attributes, so either serializer writes the same keys. The Game, IdleTime and
 * Screenshot classes are the nested shapes used by the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garlaria.engine.data.catalog;
using garlaria.engine.messaging;
using garlaria.engine.monitors.process;
using garlaria.engine.sessions;
using Newtonsoft.Json;
using garlaria.engine.data.sessions;

namespace garlaria.engine.web.sessions
{
    public class SessionModel
    {
        /// <summary>
        /// A model made without a source starts with empty screenshot and idle lists rather than
        /// null ones.
        /// </summary>
        public SessionModel()
        {
            IdleTime = new List<IdleTime>();
            Screenshots = new List<Screenshot>();
        }

        public SessionModel(PlaySessionData data)
        {
            // A session with no end time gets DateTime.MinValue, so an open session still
            // serializes a date instead of null.
            EndDate = data.EndDateTime ?? DateTime.MinValue;
            Id = data.Id.ToString();
            RemoteId = data.RemoteId;
            IsInvisible = data.IsInvisible;
            IsComplete = data.IsComplete;
            StartDate = data.StartDateTime;
            Duration = data.Duration;
            Comments = data.Comments;
            // Each stored screenshot path becomes a Screenshot whose Url calls the local
            // screenshots endpoint with the path escaped. For example, "C:\s\a b.png" becomes
            // file=C%3A%5Cs%5Ca%20b.png.
            Screenshots = data.Screenshots.Select(x => new Screenshot
            {
                Name = x,
                Url = $"http://localhost:{engine.config.Configuration.LocalPort}/api/screenshots?file={Uri.EscapeDataString(x)}"
            }).ToList();
            IdleTime =
                data.IdleTime.Select(x => new IdleTime {Duration = x.Duration, IsClosed = x.IsClosed, StartDate = x.StartDateTime}).ToList();
            IsSubmitted = data.IsSubmitted;
            Version = data.Version;
            // The stored status number is cast to SessionStatus and written as its member name. A
            // number with no named member comes out as its digits.
            Status = ((SessionStatus)data.Status).ToString();
            // Game stays null when the session has no game attached.
            if (data.Game != null)
            {
                Game = new Game
                {
                    BoxArt = data.Game.BoxArt,
                    Name = data.Game.Name,
                    Id = data.Game.Id
                };
            }
        }

        public SessionModel(PlaySession session)
        {
            EndDate = session.EndDateTime ?? DateTime.MinValue;
            Id = session.Id.ToString();
            RemoteId = session.RemoteId;
            IsInvisible = session.IsInvisible;
            IsComplete = session.IsComplete;
            StartDate = session.StartDateTime;
            // The live duration is a TimeSpan turned into total seconds, so 1 hour 30 minutes
            // becomes 5400. The stored form copies Duration as it is.
            Duration = session.Duration.TotalSeconds;
            Comments = session.Comments;
            // Live screenshots are file objects, so their absolute FullName is used both as the
            // name and in the escaped url query.
            Screenshots = session.Screenshots.Select(x => new Screenshot
            {
                Name = x.FullName,
                Url = $"http://localhost:{engine.config.Configuration.LocalPort}/api/screenshots?file={Uri.EscapeDataString(x.FullName)}"
            }).ToList();
            IdleTime = session.IdleTime.Select(x => new IdleTime { Duration = x.Duration, IsClosed = x.IsClosed, StartDate = x.StartDateTime}).ToList();
            if (session.Game != null)
            {
                // The live game's identifier comes from GameId, while the stored form uses the
                // game's Id.
                this.Game = new Game
                {
                    BoxArt = session.Game.BoxArt,
                    Name = session.Game.Name,
                    Id = session.Game.GameId
                };
            }
            IsSubmitted = session.IsSubmitted;
            Version = session.Version;
            Status = session.Status.ToString();
        }


        [Swan.Formatters.JsonProperty("id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        [Swan.Formatters.JsonProperty("isInvisible")]
        [JsonProperty("isInvisible")]
        public bool IsInvisible { get; set; }

        [Swan.Formatters.JsonProperty("startDate")]
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [Swan.Formatters.JsonProperty("endDate")]
        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Neither constructor sets Platform, so it stays null unless assigned elsewhere.
        /// </summary>
        [Swan.Formatters.JsonProperty("platform")]
        [JsonProperty("platform")]
        public string Platform { get; set; }

        [Swan.Formatters.JsonProperty("game")]
        [JsonProperty("game")]
        public Game Game { get; set; }

        [Swan.Formatters.JsonProperty("screenshots")]
        [JsonProperty("screenshots")]
        public List<Screenshot> Screenshots { get; set; }

        [Swan.Formatters.JsonProperty("idleTime")]
        [JsonProperty("idleTime")]
        public List<IdleTime> IdleTime { get; set; }

        [Swan.Formatters.JsonProperty("status")]
        [JsonProperty("status")]
        public string Status { get; set; }

        [Swan.Formatters.JsonProperty("isSubmitted")]
        [JsonProperty("isSubmitted")]
        public bool IsSubmitted { get; set; }

        /// <summary>
        /// The property is IsComplete, but its JSON key is "isCompleted".
        /// </summary>
        [Swan.Formatters.JsonProperty("isCompleted")]
        [JsonProperty("isCompleted")]
        public bool IsComplete { get; set; }

        [Swan.Formatters.JsonProperty("version")]
        [JsonProperty("version")]
        public string Version { get; set; }

        [Swan.Formatters.JsonProperty("duration")]
        [JsonProperty("duration")]
        public double Duration { get; set; }

        [Swan.Formatters.JsonProperty("remoteId")]
        [JsonProperty("remoteId")]
        public string RemoteId { get; set; }

        [Swan.Formatters.JsonProperty("comments")]
        [JsonProperty("comments")]
        public string Comments { get; set; }
    }

    /// <summary>
    /// A short game summary nested in a session model: id, name and box art.
    /// </summary>
    public class Game
    {
        [Swan.Formatters.JsonProperty("id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        [Swan.Formatters.JsonProperty("name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [Swan.Formatters.JsonProperty("boxart")]
        [JsonProperty("boxart")]
        public string BoxArt { get; set; }
    }

    /// <summary>
    /// One idle period inside a session, holding its start, its length and whether it has ended.
    /// </summary>
    public class IdleTime
    {
        [Swan.Formatters.JsonProperty("startDate")]
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [Swan.Formatters.JsonProperty("duration")]
        [JsonProperty("duration")]
        public double Duration { get; set; }

        [Swan.Formatters.JsonProperty("isClosed")]
        [JsonProperty("isClosed")]
        public bool IsClosed { get; set; }
    }

    /// <summary>
    /// A screenshot entry in a session model. The session constructors fill only Name and Url, so
    /// Id and ThumbUrl stay null.
    /// </summary>
    public class Screenshot
    {
        [Swan.Formatters.JsonProperty("id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        [Swan.Formatters.JsonProperty("name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [Swan.Formatters.JsonProperty("url")]
        [JsonProperty("url")]
        public string Url { get; set; }

        [Swan.Formatters.JsonProperty("thumb_url")]
        [JsonProperty("thumb_url")]
        public string ThumbUrl { get; set; }
    }
}
