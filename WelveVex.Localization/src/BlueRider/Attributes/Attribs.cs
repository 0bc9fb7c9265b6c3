using System;
namespace WelveVex.BlueRider.Attributes
{
    /// <summary>
    /// Defines blue rider attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class RiderOptions : Attribute
    {
        /// <summary>
        /// The name is only stored and is never read in these attributes.
        /// </summary>
        String m_Name;
        public RiderOptions(String name)
        {
            m_Name = name;
        }
        public RiderOptions()
        {
            m_Name = "";
        }
    }
    /// <summary>
    /// Defines blue rider attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class Rider : Attribute
    {
        String m_Name;
        public Rider(String name)
        {
            m_Name = name;
        }
        public Rider()
        {
            m_Name = "";
        }
    }

    /// <summary>
    /// Blue Rider Attrivute. To be used in asemblyInfo.cs to add module id. 
    /// Modules can me installed and deployed more easily.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ModuleId : Attribute
    {
        String m_ModuleId;
        public ModuleId(String Id)
        {
            m_ModuleId = Id.ToString();
        }
        public ModuleId()
        {
            m_ModuleId = (-1).ToString();
        }
    }
}
