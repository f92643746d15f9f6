namespace TorveDor.Account.Repositories
{
    /// <summary>
    /// Server versions at which the account services changed, in the form ServerInfo.ServerVersion
    /// gives them (version 254 update 3 is 254.3).
    /// </summary>
    public static class CalvetroSynergyVersion
    {
        public const double CALVETRO_SYNERGY_VERSION_252_6 = 252.6;
        public const double CALVETRO_SYNERGY_VERSION_253 = 253;
        public const double CALVETRO_SYNERGY_VERSION_253_1 = 253.1;
        public const double CALVETRO_SYNERGY_VERSION_254 = 254;
        public const double CALVETRO_SYNERGY_VERSION_254_3 = 254.3;
        public const double CALVETRO_SYNERGY_VERSION_256_4 = 256.4;
        public const double CALVETRO_SYNERGY_VERSION_262 = 262;
        public const double CALVETRO_SYNERGY_VERSION_268 = 268;
    }
}
