/// <summary>
/// Ten achievement name constants. Each lowercase identifier maps to its own words in uppercase,
/// prefixed with ACHIEVEMENT_ID_. Being const, each value is copied into every referencing assembly
/// at compile time. After changing a value, rebuild the code that references it.
/// </summary>
public static class GPGSIds
{
    public const string achievement_dont_operate_heavy_machinery = "ACHIEVEMENT_ID_DONT_OPERATE_HEAVY_MACHINERY";
    public const string achievement_dont_mine_me = "ACHIEVEMENT_ID_DONT_MINE_ME";
    public const string achievement_communeity_service = "ACHIEVEMENT_ID_COMMUNEITY_SERVICE";
    public const string achievement_mystery_science_theater_10000 = "ACHIEVEMENT_ID_MYSTERY_SCIENCE_THEATER_10000";
    public const string achievement_from_a_land_downunda = "ACHIEVEMENT_ID_FROM_A_LAND_DOWNUNDA";
    public const string achievement_can_you_dig_it = "ACHIEVEMENT_ID_CAN_YOU_DIG_IT";
    public const string achievement_comm_down = "ACHIEVEMENT_ID_COMM_DOWN";
    public const string achievement_sweating_bullets = "ACHIEVEMENT_ID_SWEATING_BULLETS";
    public const string achievement_equality_control = "ACHIEVEMENT_ID_EQUALITY_CONTROL";
    public const string achievement_zug_zug = "ACHIEVEMENT_ID_ZUG_ZUG";
}
