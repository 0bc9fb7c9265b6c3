/*
 * Marked with the Rider attribute, AccessSrv returns a new, culture-independent DateTimeFormatInfo
 * on every read of DateTimeFormat.
 */
using WelveVex.BlueRider.Attributes;

namespace WelveVex.BlueRider.SharePoint
{
    [Rider()]
    public class AccessSrv
    {
        public System.Globalization.DateTimeFormatInfo DateTimeFormat
        {
            get {
                return new System.Globalization.DateTimeFormatInfo();
            }
        }
    }

}
