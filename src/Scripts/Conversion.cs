using System.Globalization;

/// <summary>
/// 金币显示单位：1000以下原样，以上保留一位小数加 K、M
/// </summary>
public static class Conversion
{
    public static string StringUnit(int count)
    {
        if (count < 1000)
        {
            return count.ToString();
        }
        if (count < 999950) // 从 999950 起一位小数的 K 会显示成 1000.0K，改用 M
        {
            return (count / 1000f).ToString("0.0", CultureInfo.InvariantCulture) + "K";
        }
        return (System.Math.Max(count, 1000000) / 100000 / 10f).ToString("0.0", CultureInfo.InvariantCulture) + "M"; // M 之后没有单位，截到一位小数，不显示 1000.0M
    }
}
