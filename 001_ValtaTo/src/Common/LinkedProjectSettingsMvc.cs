/*
 * MVC linked-project settings: an identity-generation flag and an MVC version, kept as strings in
 * the base attribute dictionary.
 */
using System;

using ValtaTo.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.Common
{
    public sealed class LinkedProjectSettingsMvc : LinkedProjectSettingsBase
    {
        public LinkedProjectSettingsMvc(string projectRootFolder)
            : base(projectRootFolder, LinkedProjectType.Mvc)
        {
            Init();
        }

        /// <summary>
        /// Runs after the base constructor has created the empty dictionary; Add throws on an
        /// existing key.
        /// </summary>
        private void Init()
        {
            AdditionalAttributes.Add("genmvcidentity", false.ToString());
            AdditionalAttributes.Add("mvcversion", "");
        }

        public bool GenerateMVCIdentity
        {
            // Boolean.Parse accepts "True" or "False" in any case and throws on other text.
            get { return Boolean.Parse((string)(AdditionalAttributes["genmvcidentity"])); }
            set { AdditionalAttributes["genmvcidentity"] = value.ToString(); }
        }

        public string MvcVersion
        {
            get { return (string)AdditionalAttributes["mvcversion"]; }
            set
            {
                AdditionalAttributes["mvcversion"] = value;
                // "AspCore2" also sets DotNetVersion to "NetCore2"; other versions leave
                // DotNetVersion unchanged.
                if (value == "AspCore2")
                {
                    DotNetVersion = "NetCore2";
                }
            }
        }
    }
}
