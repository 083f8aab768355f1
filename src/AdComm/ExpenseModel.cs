namespace AdComm
{
    /// <summary>
    /// Named only by DataService.GetEmptySaveGameModel, in CreateSaveGameModel's prestige_tier slot:
    /// AND is that int field's empty value.
    /// </summary>
    public static class ExpenseModel
    {
        public const int AND = 0;
    }
}
