namespace WelveVex.BlueRider.SharePoint
{
}
