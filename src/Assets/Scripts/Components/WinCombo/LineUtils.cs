namespace Assets.Scripts.Components.WinCombo
{
    /// <summary>
    /// Names a win line by its rows, one per reel, e.g. "1_1_1_1_1". The key is used both as a
    /// dictionary key and as an object name.
    /// </summary>
    public static class LineUtils
    {
        public static string GetLineKey(int[] rows)
        {
            return string.Join("_", rows);
        }
    }
}
