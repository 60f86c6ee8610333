namespace Norvomex.Common.Type
{
    /// <summary>
    /// Kind of the local device, as discovery reports it.
    /// </summary>
    public enum DeviceType
    {
        DuoYun,
        Mobile,
        Desktop,
        Laptop,
        NotDefine,
    }
}
