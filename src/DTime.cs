using System;
using System.Globalization;

/// <summary>
/// A point in time kept as a reference, so that a missing date is null.
/// </summary>
public class DTime
{
    private const string UIDFormat = "yyyyMMddHHmmssfff";
    private DateTime value_;

    public DTime(DateTime value)
    {
        value_ = value;
    }

    public DateTime Value { get { return value_; } }
    public DateTime Date { get { return value_.Date; } }

    public static DTime Now { get { return new DTime(DateTime.Now); } }
    public static DTime Today { get { return new DTime(DateTime.Today); } }

    /// <summary>
    /// A stamp such as 20261213171706123: digits only, so it sorts in time order and fits in
    /// file names and comma-separated values.
    /// </summary>
    public static string ToTimeUID(DTime date)
    {
        return date == null ? "" : date.Value.ToString(UIDFormat, CultureInfo.InvariantCulture);
    }

    public static DTime FromTimeUID(string uid)
    {
        DateTime d;
        return DateTime.TryParseExact(uid, UIDFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? new DTime(d) : null;
    }

    public static string ToMMddyyyy(DTime date, string separator)
    {
        return date == null ? "" : ToMMddyyyy(date.Value, separator);
    }

    public static string ToMMddyyyy(DateTime date, string separator)
    {
        return date.ToString("MM'" + separator + "'dd'" + separator + "'yyyy", CultureInfo.InvariantCulture);
    }

    public static string ToMMddyyyyHHmmSS(DTime date, string separator)
    {
        return date == null ? "" : ToMMddyyyy(date, separator) + date.Value.ToString(" HH:mm:ss", CultureInfo.InvariantCulture);
    }

    public override string ToString()
    {
        return value_.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
