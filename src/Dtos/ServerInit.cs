using System;

namespace SniperRemote.Dtos.ServerInit {
    [Serializable]
    public class ExperienceDto {
        public int xp;
    }

    /// <summary>
    /// The server time in DateTime ticks.
    /// </summary>
    [Serializable]
    public class ServerTimeDto {
        public long ServerTime;
    }
}
