namespace Norvomex.Common.Type
{
    /// <summary>
    /// The user's avatar. Sent to peers and stored as its integer value.
    /// </summary>
    public enum AvatarType
    {
        ANDY,
        EASON,
        JAMIE,
        KC,
        KOBE,
        KOBI,
        MJ,
        RONALD,
    }
}
