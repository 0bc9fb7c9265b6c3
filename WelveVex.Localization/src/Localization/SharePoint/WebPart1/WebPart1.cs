/*
 * Web part hidden from the toolbox whose CreateChildControls adds no controls, so it renders
 * nothing of its own.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace WelveVex.Localization.SharePoint.WebPart1
{
    [ToolboxItemAttribute(false)]
    public class WebPart1 : WebPart
    {
        protected override void CreateChildControls()
        {
        }
    }
}
