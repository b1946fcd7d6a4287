using System;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.Privacy
{
    /// <summary>
    /// The privacy mode an analytics event needs before it may be sent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredPrivacyAttribute : Attribute
    {
        public RequiredPrivacyAttribute(PrivacyMode i_Mode)
        {
            Mode = i_Mode;
        }

        public PrivacyMode Mode { get; private set; }
    }
}
