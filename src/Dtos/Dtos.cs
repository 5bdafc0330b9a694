/*
 * Serializable JSON shapes for PvP rank and sessions, leaderboard urls, user id lists, social
 * sign-in and an echo test; the classes with no fields serialize to "{}".
 */
using System;
using System.Collections.Generic;

namespace SniperRemote.Dtos {
    [Serializable]
    public class PvPRankDto {
        public int tier;
        public int highestTier;
        /// <summary>
        /// Cached on connect as medals, and wageredTrophies as wageredMedals.
        /// </summary>
        public int trophies;
        public int wageredTrophies;
        public string userName;
    }

    [Serializable]
    public class LeaderboardUrlsDto {
        /// <summary>
        /// The three urls are cached as leaderboardUrlGetAround, leaderboardUrlGetopScore and
        /// leaderboardUrlGetScore.
        /// </summary>
        public string around;
        public string topScores;
        public string playerScore;
    }

    [Serializable]
    public class WageredTrophiesDto {
        public int wageredTrophies;
    }

    [Serializable]
    public class PvPSessionBeginDto {
        public int wageredTrophies;
    }

    [Serializable]
    public class PvPSubmitScoreRankDto {
        public int score;
        public int result;
    }

    [Serializable]
    public class UserIdListDto {
        public List<string> userIds;
    }

    [Serializable]
    public class SocialSignInRequestDto {
        public string userId;
    }

    /// <summary>
    /// The string to echo; in the response, the same string uppercased.
    /// </summary>
    [Serializable]
    public class ObjectTestRequest {
        public string text;
    }

    [Serializable]
    public class ObjectTestResponse {
        public string text;
    }

    /// <summary>
    /// An empty "{}" avatar item still leaves cache.MyAvatar set on connect.
    /// </summary>
    [Serializable]
    public class AvatarDto { }

    [Serializable]
    public class EquippedGunsDto { }

    [Serializable]
    public class UserProfilesDto { }

    [Serializable]
    public class SaveDataDto { }

    [Serializable]
    public class SocialSignInResponseDto { }
}
