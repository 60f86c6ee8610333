namespace Norvomex.Foundation.Channels.SecureProtocol
{
    using System;

    /// <summary>
    /// Marks the properties that SecureMessageBase.Length counts when working out the full message
    /// length.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal class MessageMemberAttribute : Attribute
    {
    }
}
