namespace SportGamesCollection.GameLogic
{
    /// <summary>
    /// Values of PlayerDescription.Flag, the team a player plays for; Flag 0 is Team1, 1 is Team2,
    /// 2 is Team3, as the disciplines' team materials are chosen.
    /// </summary>
    public static class TeamFlag
    {
        public const int Team1 = 0;
        public const int Team2 = 1;
        public const int Team3 = 2;
    }
}
