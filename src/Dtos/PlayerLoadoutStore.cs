/*
 * Request for a player loadout by tier, and its empty reply.
 */
using System;

namespace SniperRemote.Dtos.PlayerLoadoutStore {
    [Serializable]
    public class PlayerLoadoutRequestDto {
        public int Tier;
    }

    [Serializable]
    public class PlayerLoadoutDto { }
}
