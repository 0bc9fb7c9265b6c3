/*
 * Declares an empty _Admin class that has no members.
 */
using WelveVex.HookingLibrary;
using Microsoft.Office.Project.Server;
using Microsoft.Office.Project.Server.PWA.ApplicationPages;

namespace WelveVex.Localization.ProjectServer
{
    public class _Admin
    {
    }
}
