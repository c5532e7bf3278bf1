namespace TELBELIA.DomainModel.Common
{
    /// <summary>
    /// Whether a form's date has run out (Expired) or is still ahead (Due).
    /// </summary>
    public enum ExpiredFormFieldType
    {
        Expired,
        Due,
    }
}
